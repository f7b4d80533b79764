/*
 * Lists every category with its folders expanded so the user can pick a folder, and reports the
 * pick through ChooseFolder before closing. Context menus on the lists open modal dialogs to
 * create a folder, edit a category or rename a folder. Each dialog's result first updates the
 * shown view models and is then re-raised through this window's matching event, so the owner can
 * mirror the change. A category made with the create button is inserted at the top and forwarded
 * through CreateCategory. SelectedFolderModel, set by the caller, marks the current folder after
 * rendering and keeps a click on that folder from closing the window.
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
    public partial class ChooseFolderWindow : Window
    {
        /// <summary>
        /// These events forward child dialog results to the owner. A handler that throws is logged
        /// and does not stop the update of the lists.
        /// </summary>
        public event CategoryEventHandler CreateCategory;

        public event CategoryEventHandler EditCategory;

        public event FolderEventHandler CreateFolder;

        public event FolderEventHandler RenameFolder;

        /// <summary>
        /// Raised only when the clicked folder's id differs from SelectedFolderModel's. The window
        /// then closes even if a handler throws.
        /// </summary>
        public event FolderEventHandler ChooseFolder;

        /// <summary>
        /// Current folder from the caller. Its CategoryId decides which category's folders are
        /// searched when marking it selected.
        /// </summary>
        private FolderViewModel selectedFolderModel;

        public ChooseFolderWindow()
        {
            InitializeComponent();

            WindowHelper.ApplyStyle(this);

            foreach (CategoryEntity entity in CategoryManager.GetInstance().List())
            {
                // Expanded is set on each entity before it is wrapped, so the view starts with
                // every category's folders shown.
                entity.Expanded = true;
                categoryModelCollection.Add(CategoryViewModel.Obtain(entity));
            }
        }

        private readonly ObservableCollection<CategoryViewModel> categoryModelCollection = new ObservableCollection<CategoryViewModel>();

        public ObservableCollection<CategoryViewModel> CategoryModelCollection
        {
            get
            {
                return categoryModelCollection;
            }
        }

        public FolderViewModel SelectedFolderModel
        {
            get
            {
                return selectedFolderModel;
            }
            set
            {
                selectedFolderModel = value;
            }
        }

        /// <summary>
        /// Only the category whose id equals the selected folder's CategoryId is searched, and the
        /// folder with the same id inside it is marked. If no category matches, nothing is marked.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs args)
        {
            if (selectedFolderModel != null)
            {
                foreach (CategoryViewModel categoryModel in categoryModelCollection)
                {
                    if (categoryModel.EqualsId(selectedFolderModel.FolderEntity.CategoryId))
                    {
                        foreach (FolderViewModel folderModel in categoryModel.FolderModelCollection)
                        {
                            if (folderModel.EqualsId(selectedFolderModel.FolderEntity.Id))
                            {
                                folderModel.IsSelected = true;
                            }
                        }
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
            // The new category is inserted at index 0 of this list first, then forwarded to this
            // window's own listeners.
            window.CreateCategory += delegate (CategoryViewModel categoryModel)
            {
                categoryModelCollection.Insert(0, categoryModel);
                try
                {
                    CreateCategory?.Invoke(categoryModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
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

        /// <summary>
        /// Toggles expand or collapse for the category bound to the header button's Tag. The expand
        /// and collapse menu items reach this same handler by raising a click on that button.
        /// </summary>
        private void ButtonCategory_Click(object sender, RoutedEventArgs args)
        {
            CategoryViewModel categoryModel = (sender as Control).Tag as CategoryViewModel;
            categoryModel.ToggleCategory(sender as DependencyObject, false);
        }

        private void RadioButtonFolder_Click(object sender, RoutedEventArgs args)
        {
            FolderViewModel folderModel = (sender as Control).Tag as FolderViewModel;
            // With no current folder, the clicked folder is compared against id 0. Clicking the
            // current folder keeps the window open and raises nothing.
            if (!folderModel.EqualsId((selectedFolderModel == null) ? 0 : selectedFolderModel.FolderEntity.Id))
            {
                try
                {
                    ChooseFolder?.Invoke(folderModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
                Close();
            }
        }

        private void MenuItemCreateFolder_Click(object sender, RoutedEventArgs args)
        {
            CategoryViewModel categoryModel;
            CreateFolderWindow window;
            Button button;

            // The menu item's logical parent is the context menu, and its placement target is the
            // category list it was opened on. That list's selected index picks the category.
            ListView listView = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedIndex = listView.SelectedIndex;
            // If no category is selected when the menu is used, no dialog opens.
            if (selectedIndex >= 0)
            {
                categoryModel = listView.Items[selectedIndex] as CategoryViewModel;

                // The category's header button is found by name inside the item's data template so
                // the dialog can be placed against it. FindName needs the ContentPresenter that
                // applied the template, which is why it is looked up first.
                ListViewItem selectedViewItem = listView.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListViewItem;
                button = (selectedViewItem.ContentTemplate.FindName("ButtonCategory", ControlHelper.FindVisualChild<ContentPresenter>(selectedViewItem)) as Button);

                window = new CreateFolderWindow()
                {
                    CategoryModel = categoryModel
                };

                window.CreateFolder += delegate (FolderViewModel folderModel)
                {
                    // AddFolder puts the new folder into this category's view model so it appears
                    // in the list before listeners are told.
                    categoryModel.AddFolder(folderModel);
                    try
                    {
                        CreateFolder?.Invoke(folderModel);
                    }
                    catch (Exception exception)
                    {
                        Debug.Logs.Print(exception);
                    }
                };
                window.Loaded += delegate (object eventSender, RoutedEventArgs eventArgs)
                {
                    // Placement is queued on the dispatcher, so it runs after the Loaded handlers
                    // return rather than inside them.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                        WindowPlacementHelper.UpdateLocation(window, button, Common.AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM);
                    }));
                };
                window.ShowDialog();
            }
        }

        private void MenuItemEditCategory_Click(object sender, RoutedEventArgs args)
        {
            CategoryViewModel currentCategoryModel;
            EditCategoryWindow window;
            Button button;

            // Same lookup as for creating a folder: the context menu's placement target is the
            // category list, and its selection picks the category to edit.
            ListView listView = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedIndex = listView.SelectedIndex;
            if (selectedIndex >= 0)
            {
                currentCategoryModel = listView.Items[selectedIndex] as CategoryViewModel;

                ListViewItem selectedViewItem = listView.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListViewItem;
                button = (selectedViewItem.ContentTemplate.FindName("ButtonCategory", ControlHelper.FindVisualChild<ContentPresenter>(selectedViewItem)) as Button);

                window = new EditCategoryWindow()
                {
                    CategoryModel = currentCategoryModel
                };

                window.EditCategory += delegate (CategoryViewModel categoryModel)
                {
                    // A property change is raised on the returned model so bindings such as the
                    // category header refresh with the edited values before listeners are told.
                    categoryModel.NotifyPropertyChanged();
                    try
                    {
                        EditCategory?.Invoke(categoryModel);
                    }
                    catch (Exception exception)
                    {
                        Debug.Logs.Print(exception);
                    }
                };
                window.Loaded += delegate (object eventSender, RoutedEventArgs eventArgs)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                        WindowPlacementHelper.UpdateLocation(window, button, Common.AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM);
                    }));
                };
                // Modal, so edits are applied and forwarded before this handler returns.
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Expand is done by simulating a click on the category header button, which toggles the
        /// state, so it clicks only if the category is currently collapsed.
        /// </summary>
        private void MenuItemExpandCategory_Click(object sender, RoutedEventArgs args)
        {
            ListView listView = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            if (listView.SelectedIndex >= 0 && !(listView.SelectedItem as CategoryViewModel).CategoryEntity.Expanded)
            {
                ListViewItem selectedViewItem = listView.ItemContainerGenerator.ContainerFromIndex(ListViewCategory.SelectedIndex) as ListViewItem;
                Button buttonCategory = selectedViewItem.ContentTemplate.FindName("ButtonCategory", ControlHelper.FindVisualChild<ContentPresenter>(selectedViewItem)) as Button;
                // Raising Click runs ButtonCategory_Click, which flips the expanded state. The
                // null-conditional skips the raise when the template has no such button.
                buttonCategory?.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        /// <summary>
        /// Uses the same toggle as expand, so it clicks only if the category is currently
        /// expanded.
        /// </summary>
        private void MenuItemCollapseCategory_Click(object sender, RoutedEventArgs args)
        {
            ListView listView = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedIndex = listView.SelectedIndex;
            if (selectedIndex >= 0 && (listView.SelectedItem as CategoryViewModel).CategoryEntity.Expanded)
            {
                ListViewItem selectedViewItem = listView.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListViewItem;
                Button buttonCategory = selectedViewItem.ContentTemplate.FindName("ButtonCategory", ControlHelper.FindVisualChild<ContentPresenter>(selectedViewItem)) as Button;
                // The click toggles the category, and the Expanded check above makes the toggle
                // act as a collapse.
                buttonCategory?.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void MenuItemRenameFolder_Click(object sender, RoutedEventArgs args)
        {
            FolderViewModel currentFolderModel;
            RenameFolderWindow window;

            // Here the placement target is a folder list, so the selected item is read as a folder
            // view model.
            ListView listView = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedIndex = listView.SelectedIndex;
            if (selectedIndex >= 0)
            {
                currentFolderModel = listView.Items[selectedIndex] as FolderViewModel;

                // The folder's item container, not a button, is used as the anchor for placing the
                // rename dialog.
                ListViewItem selectedViewItem = listView.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListViewItem;

                window = new RenameFolderWindow()
                {
                    FolderModel = currentFolderModel
                };

                window.RenameFolder += delegate (FolderViewModel folderModel)
                {
                    // A property change is raised so bindings on the renamed folder refresh before
                    // RenameFolder listeners see it.
                    folderModel.NotifyPropertyChanged();
                    try
                    {
                        RenameFolder?.Invoke(folderModel);
                    }
                    catch (Exception exception)
                    {
                        Debug.Logs.Print(exception);
                    }
                };
                window.Loaded += delegate (object eventSender, RoutedEventArgs eventArgs)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                        WindowPlacementHelper.UpdateLocation(window, selectedViewItem, Common.AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM);
                    }));
                };
                // Modal, so the rename is applied and forwarded before this handler returns.
                window.ShowDialog();
            }
        }
    }
}
