/*
 * Wraps a category entity for binding and holds an observable list of folder view models for it.
 * Obtain builds the model and starts LoadFolders, which fills the list on a thread-pool task.
 * Every change to the list goes through lockObject, which is also registered with WPF, so bindings
 * read the list under the same lock. Edits and expand-state changes are saved through
 * CategoryManager. NotifyPropertyChanged refreshes the category's bindings together with those of
 * all its folders.
 */
using AlvoLio.Base;
using AlvoLio.Entity;
using AlvoLio.Manager;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AlvoLio.Model
{
    public class CategoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared with WPF through EnableCollectionSynchronization, so any code touching
        /// folderModelCollection must hold it.
        /// </summary>
        private readonly object lockObject = new object();

        private CategoryEntity categoryEntity;
        private readonly ObservableCollection<FolderViewModel> folderModelCollection = new ObservableCollection<FolderViewModel>();
        private bool isSelected;

        private CategoryViewModel(CategoryEntity entity)
        {
            this.categoryEntity = entity;
            // Lets the background LoadFolders add items while the view is bound, without
            // cross-thread collection errors.
            BindingOperations.EnableCollectionSynchronization(folderModelCollection, lockObject);
        }

        public CategoryEntity CategoryEntity
        {
            get
            {
                return categoryEntity;
            }
            set
            {
                categoryEntity = value;
                NotifyPropertyChanged();
            }
        }

        public ObservableCollection<FolderViewModel> FolderModelCollection
        {
            get
            {
                return folderModelCollection;
            }
        }

        /// <summary>
        /// An empty property name tells WPF that every property changed. The folder loop runs under
        /// the lock so it cannot race a background add.
        /// </summary>
        public void NotifyPropertyChanged()
        {
            OnPropertyChanged(string.Empty);
            lock (lockObject)
            {
                foreach (FolderViewModel model in folderModelCollection)
                {
                    model.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Returns at once, and folders appear one by one in FolderManager's sorted order. The lock
        /// is taken per item, so the UI can read between additions.
        /// </summary>
        public void LoadFolders()
        {
            Task task = Task.Run(() =>
            {
                foreach (FolderEntity entity in FolderManager.GetInstance().List(categoryEntity))
                {
                    lock (lockObject)
                    {
                        folderModelCollection.Add(FolderViewModel.Obtain(entity));
                    }
                }
            });

            task.ContinueWith((t) => { }, 
                TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnFaulted);
        }

        /// <summary>
        /// New folders go to the top rather than to their sorted position.
        /// </summary>
        public void AddFolder(FolderViewModel folderModel)
        {
            lock (lockObject)
            {
                folderModelCollection.Insert(0, folderModel);
            }
        }

        public void DeleteFolder(FolderViewModel folderModel)
        {
            lock (lockObject)
            {
                folderModelCollection.Remove(folderModel);
            }
        }

        /// <summary>
        /// A null color keeps the current one, so a name-only edit is possible. Only
        /// "CategoryEntity" is raised, not Expanded or Collapsed.
        /// </summary>
        public void EditCategory(string name, Int32? color)
        {
            categoryEntity.Name = name;
            categoryEntity.Color = color ?? categoryEntity.Color;
            CategoryManager.GetInstance().Update(categoryEntity);
            OnPropertyChanged("CategoryEntity");
        }

        /// <summary>
        /// The folder list is found by name on the visual parent of the passed object, so that
        /// parent must define ListViewFolders and the list must reach both storyboards as
        /// resources. A missing element or resource makes this throw.
        /// </summary>
        public void ToggleCategory(DependencyObject dependencyObject, bool saveState)
        {
            FrameworkElement element = VisualTreeHelper.GetParent(dependencyObject) as FrameworkElement;
            ListView listView = element.FindName("ListViewFolders") as ListView;
            if (categoryEntity.Expanded)
            {
                categoryEntity.Expanded = false;
                listView.Visibility = Visibility.Visible;
                Storyboard storyboard = (Storyboard)listView.FindResource("StoryboardCollapse");
                storyboard.Begin();
            }
            else
            {
                categoryEntity.Expanded = true;
                listView.Visibility = Visibility.Visible;
                Storyboard storyboard = (Storyboard)listView.FindResource("StoryboardExpand");
                storyboard.Begin();
            }

            // Without saveState the new state lives only in the entity until something else saves
            // it.
            if (saveState)
            {
                CategoryManager.GetInstance().Update(categoryEntity);
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Expanded and Collapsed are mirror images, so one element can show while the other hides.
        /// </summary>
        public Visibility Expanded
        {
            get
            {
                if (categoryEntity.Expanded)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility Collapsed
        {
            get
            {
                if (categoryEntity.Expanded)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
        public bool EqualsId(long id)
        {
            return CategoryEntity.Id == id;
        }

        /// <summary>
        /// A null entity throws at once. The folder list may still be empty when this returns.
        /// </summary>
        public static CategoryViewModel Obtain(CategoryEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            CategoryViewModel model = new CategoryViewModel(entity);
            model.LoadFolders();

            return model;
        }
    }
}
