/*
 * Holds a DriveEntity for binding and writes edits back through the DriveManager singleton. Both
 * edit methods change the held entity in place and then hand it to DriveManager.Update.
 * UpdateDrive also raises a change notice, while SetEnabled does not, so a view showing Enabled is
 * refreshed only through NotifyPropertyChanged or a later notice.
 */
using System;
using AlvoLio.Base;
using AlvoLio.Entity;
using AlvoLio.Manager;

namespace AlvoLio.Model
{
    /// <summary>
    /// 磁盘视图模型。
    /// </summary>
    public class DriveViewModel : BaseViewModel
    {
        private DriveEntity driveEntity;

        private DriveViewModel(DriveEntity driveEntity)
        {
            DriveEntity = driveEntity;
        }

        public DriveEntity DriveEntity
        {
            get => driveEntity;
            set
            {
                driveEntity = value;
                OnPropertyChanged(nameof(DriveEntity));
            }
        }

        /// <summary>
        /// An empty property name tells listeners, by the INotifyPropertyChanged convention, to
        /// refresh every property; it serves after the entity was changed from outside.
        /// </summary>
        public void NotifyPropertyChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        public void SetEnabled(bool enabled)
        {
            driveEntity.Enabled = enabled;

            DriveManager.GetInstance().Update(driveEntity);
        }

        public void UpdateDrive(string url, string account, string password)
        {
            driveEntity.Url = url;
            driveEntity.Account = account;
            driveEntity.Password = password;

            DriveManager.GetInstance().Update(driveEntity);

            OnPropertyChanged(nameof(DriveEntity));
        }

        /// <summary>
        /// 获取。
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static DriveViewModel Obtain(DriveEntity entity)
        {
            if (entity is null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            return new DriveViewModel(entity);
        }
    }
}
