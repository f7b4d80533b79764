/*
 * Shows every category from the category manager as a selectable list and reports the one the user
 * picks through the ChooseCategory event. The caller can set SelectedCategoryModel before showing
 * the window, and once content is rendered the matching entry is marked selected. Picking a
 * different category raises the event and closes the window, while picking the current one does
 * nothing. A category created from here is inserted at the top of the list but is not chosen.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AlvoLio.Delegates;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Manager;
using AlvoLio.Model;

namespace AlvoLio.Windows
{
    public partial class ChooseCategoryWindow : Window
    {
        /// <summary>
        /// Raised with the clicked category only when its id differs from SelectedCategoryModel's.
        /// If a handler throws, the exception is logged and the window still closes.
        /// </summary>
        public event CategoryEventHandler ChooseCategory;

        /// <summary>
        /// Category the caller treats as current. When it is null, a click on any category raises
        /// ChooseCategory.
        /// </summary>
        private CategoryViewModel selectedCategoryModel;

        public ChooseCategoryWindow()
        {
            InitializeComponent();

            WindowHelper.ApplyStyle(this);

            // Each entity is wrapped through CategoryViewModel.Obtain in the order the manager
            // lists them.
            foreach (CategoryEntity entity in CategoryManager.GetInstance().List())
            {
                categoryModelCollection.Add(CategoryViewModel.Obtain(entity));
            }
        }

        /// <summary>
        /// The view binds to this collection, and because it is observable, an insert from the
        /// create dialog shows up without a reload.
        /// </summary>
        private readonly ObservableCollection<CategoryViewModel> categoryModelCollection = new ObservableCollection<CategoryViewModel>();

        public ObservableCollection<CategoryViewModel> CategoryModelCollection
        {
            get
            {
                return categoryModelCollection;
            }
        }

        public CategoryViewModel SelectedCategoryModel
        {
            get
            {
                return selectedCategoryModel;
            }
            set
            {
                selectedCategoryModel = value;
            }
        }

        /// <summary>
        /// Selection is applied here rather than in the constructor because the caller can only set
        /// SelectedCategoryModel after construction. Matching is by entity id, so a different view
        /// model for the same category is still marked.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs args)
        {
            if (selectedCategoryModel != null)
            {
                foreach (CategoryViewModel categoryModel in categoryModelCollection)
                {
                    if (categoryModel.EqualsId(SelectedCategoryModel.CategoryEntity.Id))
                    {
                        categoryModel.IsSelected = true;
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs args)
        {

        }

        private void ButtonCreateCategory_Click(object sender, RoutedEventArgs args)
        {
            CreateCategoryWindow window = new CreateCategoryWindow()
            {
                Owner = Window.GetWindow(sender as DependencyObject)
            };
            // The new category goes to index 0 so it appears first. It is not chosen and
            // ChooseCategory is not raised.
            window.CreateCategory += delegate (CategoryViewModel categoryModel)
            {
                categoryModelCollection.Insert(0, categoryModel);
            };
            window.Loaded += delegate (object eventSender, RoutedEventArgs eventArgs)
            {
                WindowPlacementHelper.UpdateLocation(window, sender as FrameworkElement, Common.AnchorLocation.LEFT_TO_LEFT_BOTTOM_TO_TOP);
            };
            // Modal, so this handler does not return until the create dialog closes.
            window.ShowDialog();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs args)
        {
            Close();
        }

        private void RadioButtonCategory_Click(object sender, RoutedEventArgs args)
        {
            CategoryViewModel categoryModel = (sender as Control).Tag as CategoryViewModel;
            // With no current selection, the clicked category is compared against id 0. Clicking
            // the already current category leaves the window open and raises nothing.
            if (!categoryModel.EqualsId((selectedCategoryModel == null) ? 0 : selectedCategoryModel.CategoryEntity.Id))
            {
                try
                {
                    ChooseCategory?.Invoke(categoryModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
                Close();
            }
        }
    }
}
