/*
 * Wraps an ActivationCodeEntity so it can be bound through BaseViewModel's change notification;
 * instances come only from Obtain, which checks the entity before building one.
 */
using System;
using AlvoLio.Base;
using AlvoLio.Entity;

namespace AlvoLio.Model
{
    /// <summary>
    /// 激活码视图层。
    /// </summary>
    public class ActivationCodeViewModel : BaseViewModel
    {
        private ActivationCodeEntity activationCodeEntity;

        /// <summary>
        /// Kept private so every instance passes the null check in Obtain; the public setter can
        /// still replace the entity later.
        /// </summary>
        private ActivationCodeViewModel(ActivationCodeEntity entity)
        {
            activationCodeEntity = entity;
        }

        public ActivationCodeEntity ActivationCodeEntity
        {
            get => activationCodeEntity;
            set
            {
                activationCodeEntity = value;
                OnPropertyChanged(nameof(activationCodeEntity));
            }
        }

        /// <summary>
        /// 获取。
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static ActivationCodeViewModel Obtain(ActivationCodeEntity entity)
        {
            if (entity is null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            return new ActivationCodeViewModel(entity);
        }
    }
}
