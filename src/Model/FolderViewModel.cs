/*
 * Binds a FolderEntity and a selection flag for a folder list. Rename changes the held entity,
 * stores it through the FolderManager singleton and then refreshes every bound property.
 * IsSelected lives only in this object and is never written to the entity. EqualsId lets callers
 * find the view model for a stored folder by its Id.
 */
using System;
using AlvoLio.Base;
using AlvoLio.Entity;
using AlvoLio.Manager;

namespace AlvoLio.Model
{
    /// <summary>
    /// 笔记本视图层。
    /// </summary>
    public class FolderViewModel : BaseViewModel
    {
        private FolderEntity folderEntity;

        /// <summary>
        /// Per-view selection state; it starts false and is not saved with the folder.
        /// </summary>
        private bool isSelected;

        private FolderViewModel(FolderEntity folderEntity)
        {
            FolderEntity = folderEntity;
        }

        public FolderEntity FolderEntity
        {
            get => folderEntity;
            set
            {
                folderEntity = value;
                // An empty name refreshes all bindings, since swapping the entity changes every
                // displayed value.
                OnPropertyChanged(string.Empty);
            }
        }

        public void NotifyPropertyChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// 重命名。
        /// </summary>
        /// <param name="name"></param>
        public void Rename(string name)
        {
            folderEntity.Name = name;

            FolderManager.GetInstance().Update(folderEntity);

            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// 是否选中。
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool EqualsId(long id)
        {
            return FolderEntity.Id == id;
        }

        /// <summary>
        /// 获取。
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static FolderViewModel Obtain(FolderEntity entity)
        {
            if (entity is null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            return new FolderViewModel(entity);
        }
    }
}
