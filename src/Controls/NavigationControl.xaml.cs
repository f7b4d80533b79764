/*
 * Shows the side panel of a WPF notes window: a list of categories, each holding its folders, plus
 * fixed entries such as today, attachments, trash, notes and settings. User actions leave the
 * panel as events for the host to act on. The category list is an observable collection shared
 * with the binding system under lockObject, so Reload can rebuild it on a pool thread. The
 * constructor loads it and reloads it after every synchronization. selectedFolderModel remembers
 * the open folder so a rebuild can mark it again. Context-menu handlers find the clicked row, show
 * an anchored dialog, update the lists and raise the matching event, logging any handler
 * exception.
 */
using AlvoLio.Accessor;
using AlvoLio.Common;
using AlvoLio.Debug;
using AlvoLio.Delegates;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Localization;
using AlvoLio.Manager;
using AlvoLio.Model;
using AlvoLio.Service;
using AlvoLio.Windows;
using AlvoLio.Purchase;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AlvoLio.Controls
{
    public partial class NavigationControl : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// The folder last opened by Open, a folder radio click or the open menu item. The
        /// fixed-entry buttons other than settings reset it to null. Reload reads only its Id, so
        /// it still works after the rebuild has replaced every view model instance.
        /// </summary>
        private FolderViewModel selectedFolderModel;

        /// <summary>
        /// Given to EnableCollectionSynchronization, so WPF takes this same lock whenever it reads
        /// categoryModelCollection for binding. Code that changes the list, above all on a pool
        /// thread as Reload does, must hold it too.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Readonly, so the object exposed through CategoryModelCollection stays the same one for
        /// the life of the control. Reload only replaces its contents.
        /// </summary>
        private readonly ObservableCollection<CategoryViewModel> categoryModelCollection = new ObservableCollection<CategoryViewModel>();

        /// <summary>
        /// Raised from the fixed-entry click handlers with the original sender and args, after the
        /// panel has reset its own folder selection.
        /// </summary>
        public event RoutedEventHandler OpenToday;
        public event RoutedEventHandler OpenAttachments;
        public event RoutedEventHandler OpenTrash;
        public event RoutedEventHandler EmptyTrash;
        public event RoutedEventHandler OpenNotes;
        public event RoutedEventHandler OpenSettings;

        /// <summary>
        /// Raised after the panel has already changed its own list, so handlers see the new state.
        /// An exception thrown by a handler is caught and logged by the caller.
        /// </summary>
        public event CategoryEventHandler CreateCategory;
        public event CategoryEventHandler EditCategory;
        public event CategoryEventHandler DeleteCategory;

        /// <summary>
        /// Each of these carries the FolderViewModel that was affected. OpenFolder is raised by
        /// Open, by a folder radio click and by the open menu item.
        /// </summary>
        public event FolderEventHandler OpenFolder;
        public event FolderEventHandler CreateFolder;
        public event FolderEventHandler RenameFolder;
        public event FolderEventHandler MoveFolder;
        public event FolderEventHandler DeleteFolder;

        public NavigationControl()
        {
            InitializeComponent();

            // This must run before the first Reload. Without it, WPF throws when a collection
            // bound to an ItemsControl is changed from a thread other than the dispatcher's, and
            // Reload changes it from a pool thread.
            BindingOperations.EnableCollectionSynchronization(categoryModelCollection, lockObject);

            Reload();
            // The completion callback may arrive on any thread, so it queues Reload on the
            // dispatcher rather than calling it directly.
            SynchronizationService.GetService().SynchronizationCompleted += d =>
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    Reload();
                }));
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An exception thrown by a subscriber is logged and swallowed, so a faulty listener cannot
        /// break the code that raised the notification.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception t)
            {
                Logs.Print(t);
            }
        }

        public void Reload()
        {
            // The list is rebuilt off the UI thread: Clear and each Add happen on a pool thread
            // under lockObject, so the view and another Reload see the list whole.
            Task.Run(new System.Action(() =>
            {
                lock (lockObject)
                {
                    categoryModelCollection.Clear();
                    // The categories come back in the order CategoryManager lists them. That order
                    // replaces the top-first placement that AddCategory and the create dialog give
                    // new categories.
                    foreach (CategoryEntity categoryEntity in CategoryManager.GetInstance().List())
                    {
                        CategoryViewModel categoryViewModel = CategoryViewModel.Obtain(categoryEntity);
                        categoryModelCollection.Add(categoryViewModel);
                    }
                }
            })).ContinueWith(task =>
            {
                // The continuation runs on a pool thread, and the work after it touches the
                // TextBlock and bound IsSelected flags, so it is marshalled to the UI thread.
                // NotOnFaulted means that if listing throws, neither the note count nor the
                // selection is refreshed.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    RefreshNoteCount();
                    // Matches by Id because the old instance is no longer in the list. For
                    // example, if folder 7 was open, the new view model with Id 7 gets IsSelected
                    // true after the rebuild.
                    if (selectedFolderModel != null)
                    {
                        // ToArray takes a snapshot. Enumerating an ObservableCollection while
                        // another thread changes it would throw InvalidOperationException. The
                        // other loops in this control use the same pattern.
                        foreach (CategoryViewModel categoryModel in categoryModelCollection.ToArray())
                        {
                            foreach (FolderViewModel folderModel in categoryModel.FolderModelCollection.ToArray())
                            {
                                if (folderModel.EqualsId(selectedFolderModel.FolderEntity.Id))
                                {
                                    folderModel.IsSelected = true;
                                }
                            }
                        }
                    }
                }));
            }, TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled);
        }

        /// <summary>
        /// Asks each category view model to raise its change notification so bound text is read
        /// again, then refreshes the note count, without rebuilding the list.
        /// </summary>
        public void Refresh()
        {
            foreach (CategoryViewModel categoryModel in categoryModelCollection.ToArray())
            {
                categoryModel.NotifyPropertyChanged();
            }
            RefreshNoteCount();
        }

        public void RefreshNoteCount()
        {
            // NoteCount raises no PropertyChanged, so the Text binding is pushed by hand.
            // UpdateTarget makes it read NoteCount again, which calls InformationAccessor each
            // time.
            TextBlockNoteCount.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
        }

        /// <summary>
        /// The argument may be a different instance from the one in the list, so the folder is
        /// looked up by Id. The previous selection is cleared, the match is selected and OpenFolder
        /// is raised. If nothing matches, the selection stays as it was. If the Id appears twice,
        /// each match is opened in turn and the last one stays selected. Unlike a click, this does
        /// not store LastOpenedFolderId.
        /// </summary>
        public void Open(FolderViewModel folderModel)
        {
            foreach (CategoryViewModel categoryModel in categoryModelCollection.ToArray())
            {
                foreach (FolderViewModel currentFolderModel in categoryModel.FolderModelCollection.ToArray())
                {
                    if (currentFolderModel.EqualsId(folderModel.FolderEntity.Id))
                    {
                        if (selectedFolderModel != null)
                        {
                            selectedFolderModel.IsSelected = false;
                        }
                        selectedFolderModel = currentFolderModel;
                        selectedFolderModel.IsSelected = true;
                        try
                        {
                            // A handler exception is logged, so the loop and the selection change
                            // still complete.
                            OpenFolder?.Invoke(selectedFolderModel);
                        }
                        catch (Exception t)
                        {
                            Logs.Print(t);
                        }
                    }
                }
            }
        }

        public ObservableCollection<CategoryViewModel> CategoryModelCollection => categoryModelCollection;

        /// <summary>
        /// Computed on every read. Nothing caches it; RefreshNoteCount is what pulls a new value
        /// into the view.
        /// </summary>
        public string NoteCount => InformationAccessor.GetNoteCount();

        /// <summary>
        /// Inserted at index 0 under the lock, so the new category shows first until the next
        /// Reload reorders the list.
        /// </summary>
        public void AddCategory(CategoryViewModel categoryModel)
        {
            lock (lockObject)
            {
                categoryModelCollection.Insert(0, categoryModel);
            }
        }

        /// <summary>
        /// Only the entity is copied onto the matching view model already in the list; the passed
        /// instance itself is not inserted. If no Id matches, nothing changes.
        /// </summary>
        public void UpdateCategory(CategoryViewModel categoryModel)
        {
            foreach (CategoryViewModel currentCategoryModel in categoryModelCollection.ToArray())
            {
                if (currentCategoryModel.EqualsId(categoryModel.CategoryEntity.Id))
                {
                    currentCategoryModel.CategoryEntity = categoryModel.CategoryEntity;
                }
            }
        }

        /// <summary>
        /// The folder goes to the category whose Id equals the folder's CategoryId. If no category
        /// matches, the folder is not shown.
        /// </summary>
        public void AddFolder(FolderViewModel folderModel)
        {
            foreach (CategoryViewModel categoryModel in categoryModelCollection.ToArray())
            {
                if (categoryModel.EqualsId(folderModel.FolderEntity.CategoryId))
                {
                    categoryModel.AddFolder(folderModel);
                }
            }
        }

        /// <summary>
        /// Swaps the entity on each view model with a matching Id. It then refreshes the category
        /// ListView's items once per match, so the rows read the new values again.
        /// </summary>
        public void UpdateFolder(FolderViewModel folderModel)
        {
            foreach (CategoryViewModel categoryModel in categoryModelCollection.ToArray())
            {
                foreach (FolderViewModel currentFolderModel in categoryModel.FolderModelCollection.ToArray())
                {
                    if (currentFolderModel.EqualsId(folderModel.FolderEntity.Id))
                    {
                        currentFolderModel.FolderEntity = folderModel.FolderEntity;
                        ListViewCategory.Items.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Only sets the flag. selectedFolderModel is left alone and OpenFolder is not raised, so a
        /// later Reload does not restore this mark.
        /// </summary>
        public void SelectFolder(FolderViewModel folderModel)
        {
            foreach (CategoryViewModel categoryModel in categoryModelCollection.ToArray())
            {
                foreach (FolderViewModel currentFolderModel in categoryModel.FolderModelCollection.ToArray())
                {
                    if (currentFolderModel.EqualsId(folderModel.FolderEntity.Id))
                    {
                        currentFolderModel.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks before emptying the trash. The dialog is owned by the window that contains element.
        /// ShowDialog returns a nullable bool, and null counts as no. The trash is emptied before
        /// EmptyTrash is raised, so handlers see it already empty.
        /// </summary>
        public void ConfirmEmptyTrash(FrameworkElement element, AnchorLocation location)
        {
            ConfirmWindow window = new ConfirmWindow
            {
                Owner = Window.GetWindow(element),
                Message = $"{Languages.AreYouSureYouWantToEmptyTrash}?"
            };
            window.Loaded += (eventSender, eventArgs) =>
            {
                // Placed in Loaded, once the dialog exists and can be measured, and anchored to
                // element according to location.
                WindowPlacementHelper.UpdateLocation(window, element, location);
            };
            if (window.ShowDialog() ?? false)
            {
                NoteManager.GetInstance().EmptyTrash();
                try
                {
                    EmptyTrash?.Invoke(element, new RoutedEventArgs());
                }
                catch (Exception t)
                {
                    Logs.Print(t);
                }
            }
        }

        private void ButtonCreateCategory_Click(object sender, RoutedEventArgs args)
        {
            // Marking the click handled stops it from bubbling to containers that might also
            // react.
            args.Handled = true;
            CreateCategoryWindow window = new CreateCategoryWindow
            {
                Owner = Window.GetWindow(sender as DependencyObject),
            };
            // Runs when the dialog reports a new category. The category is inserted at the top
            // under the lock, as AddCategory does, and then CreateCategory is raised.
            window.CreateCategory += categoryModel =>
            {
                lock (lockObject)
                {
                    categoryModelCollection.Insert(0, categoryModel);
                }
                try
                {
                    CreateCategory?.Invoke(categoryModel);
                }
                catch (Exception t)
                {
                    Logs.Print(t);
                }
            };
            window.Loaded += (eventSender, eventArgs) =>
            {
                // sender is ButtonCreateCategory both for a direct click and for the menu item,
                // which raises the click on that button. Either way the dialog is anchored to the
                // button.
                WindowPlacementHelper.UpdateLocation(window, sender as FrameworkElement, AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM);
            };
            window.ShowDialog();
        }

        private void ButtonToday_Click(object sender, RoutedEventArgs args)
        {
            // Clearing the remembered folder stops a later Reload from marking a folder while a
            // different view is shown.
            selectedFolderModel = null;
            OpenToday?.Invoke(sender, args);
        }

        private void ButtonAttachments_Click(object sender, RoutedEventArgs args)
        {
            selectedFolderModel = null;
            OpenAttachments?.Invoke(sender, args);
        }

        private void ButtonTrash_Click(object sender, RoutedEventArgs args)
        {
            selectedFolderModel = null;
            OpenTrash?.Invoke(sender, args);
        }

        private void ButtonNotes_Click(object sender, RoutedEventArgs args)
        {
            selectedFolderModel = null;
            OpenNotes?.Invoke(sender, args);
        }

        /// <summary>
        /// Unlike the other fixed entries, this keeps selectedFolderModel, so a Reload still marks
        /// the open folder again.
        /// </summary>
        private void ButtonSettings_Click(object sender, RoutedEventArgs args)
        {
            OpenSettings?.Invoke(sender, args);
        }

        /// <summary>
        /// Tag carries the row's CategoryViewModel. The expand and collapse menu items both reach
        /// this handler by raising Click on the same button.
        /// </summary>
        private void ButtonCategory_Click(object sender, RoutedEventArgs args)
        {
            if (sender is FrameworkElement control)
            {
                (control.Tag as CategoryViewModel).ToggleCategory(sender as DependencyObject, true);
            }
        }

        /// <summary>
        /// Tag carries the folder's view model. The Id is written to the user settings before
        /// OpenFolder is raised. A null Tag makes the Id read throw; that exception is logged, and
        /// selectedFolderModel stays null.
        /// </summary>
        private void RadioButtonFolder_Click(object sender, RoutedEventArgs args)
        {
            if (sender is Control control)
            {
                selectedFolderModel = control.Tag as FolderViewModel;
                try
                {
                    AlvoLio.Properties.Settings.Default.LastOpenedFolderId = selectedFolderModel.FolderEntity.Id;
                    OpenFolder?.Invoke(selectedFolderModel);
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            }
        }

        /// <summary>
        /// Enter activates the focused control. The exact type comparison skips subclasses. For a
        /// RadioButton, IsChecked is set first so its group updates, and then ClickEvent is raised.
        /// ButtonBase defines ClickEvent, so this reaches RadioButtonFolder_Click.
        /// </summary>
        private void ControlKeyDown(object sender, System.Windows.Input.KeyEventArgs args)
        {
            if (System.Windows.Input.Key.Return == args.Key)
            {
                if (typeof(Button) == sender.GetType())
                {
                    (sender as Button).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else if (typeof(RadioButton) == sender.GetType())
                {
                    (sender as RadioButton).IsChecked = true;
                    (sender as RadioButton).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
        }

        /// <summary>
        /// Export goes to whichever of the three main window types contains the menu. In any other
        /// window nothing happens.
        /// </summary>
        private void MenuItemExportAttachments_Click(object sender, RoutedEventArgs args)
        {
            if (Window.GetWindow(sender as DependencyObject) is MainListWindow mainWindow)
            {
                mainWindow.ExportAttachments();
            }
            else if (Window.GetWindow(sender as DependencyObject) is MainGridWindow gridWindow)
            {
                gridWindow.ExportAttachments();
            }
            else if (Window.GetWindow(sender as DependencyObject) is MainMenuWindow menuWindow)
            {
                menuWindow.ExportAttachments();
            }
        }

        private void MenuItemEmptyTrash_Click(object sender, RoutedEventArgs args)
        {
            // The confirmation is always anchored to RadioButtonTrash, wherever the menu was
            // opened.
            ConfirmEmptyTrash(RadioButtonTrash, AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM);
        }

        private void MenuItemCreateCategory_Click(object sender, RoutedEventArgs args)
        {
            // Reuses the button's path, so the dialog is anchored to the button and the click is
            // marked handled.
            ButtonCreateCategory.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        private void MenuItemReload_Click(object sender, RoutedEventArgs args)
        {
            Reload();
        }

        private void MenuItemExportNotes_Click(object sender, RoutedEventArgs args)
        {
            if (Window.GetWindow(sender as DependencyObject) is MainListWindow mainWindow)
            {
                mainWindow.ExportNotes();
            }
            else if (Window.GetWindow(sender as DependencyObject) is MainGridWindow gridWindow)
            {
                gridWindow.ExportNotes();
            }
            else if (Window.GetWindow(sender as DependencyObject) is MainMenuWindow menuWindow)
            {
                menuWindow.ExportNotes();
            }
        }

        private void MenuItemCreateFolder_Click(object sender, RoutedEventArgs args)
        {
            // The MenuItem's logical parent is its ContextMenu, whose placement target is the
            // category ListView it opened on. A SelectedIndex of -1, meaning no row is selected,
            // makes the handler do nothing.
            ListView category = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedCategoryIndex = category.SelectedIndex;
            if (selectedCategoryIndex >= 0)
            {
                CategoryViewModel selectedCategoryModel = category.Items[selectedCategoryIndex] as CategoryViewModel;

                // Gets the row's generated ListViewItem, finds its ContentPresenter and looks up
                // the template part named ButtonCategory. That button is only used to anchor the
                // dialog.
                Button button = ((category.ItemContainerGenerator.ContainerFromIndex(selectedCategoryIndex) as ListViewItem)).ContentTemplate.FindName("ButtonCategory", ControlHelper.FindVisualChild<ContentPresenter>((category.ItemContainerGenerator.ContainerFromIndex(selectedCategoryIndex) as ListViewItem))) as Button;
                CreateFolderWindow window = new CreateFolderWindow
                {
                    Owner = Window.GetWindow(sender as DependencyObject),
                    CategoryModel = selectedCategoryModel
                };
                window.CreateFolder += folderModel =>
                {
                    // The new folder is added only to the category that was selected when the menu
                    // opened, and then CreateFolder is raised.
                    selectedCategoryModel.AddFolder(folderModel);
                    try
                    {
                        CreateFolder?.Invoke(folderModel);
                    }
                    catch (Exception t)
                    {
                        Logs.Print(t);
                    }
                };
                window.Loaded += (eventSender, eventArgs) =>
                {
                    WindowPlacementHelper.UpdateLocation(window, button, AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM);
                };
                window.ShowDialog();
            }
        }

        private void MenuItemEditCategory_Click(object sender, RoutedEventArgs args)
        {
            ListView category = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedCategoryIndex = category.SelectedIndex;
            if (selectedCategoryIndex >= 0)
            {
                CategoryViewModel selectedCategoryModel = category.Items[selectedCategoryIndex] as CategoryViewModel;

                Button button = ((category.ItemContainerGenerator.ContainerFromIndex(selectedCategoryIndex) as ListViewItem)).ContentTemplate.FindName("ButtonCategory", ControlHelper.FindVisualChild<ContentPresenter>((category.ItemContainerGenerator.ContainerFromIndex(selectedCategoryIndex) as ListViewItem))) as Button;
                EditCategoryWindow window = new EditCategoryWindow
                {
                    CategoryModel = selectedCategoryModel
                };
                window.EditCategory += categoryModel =>
                {
                    // Refreshing the items regenerates the category rows so the edited values
                    // appear.
                    ListViewCategory.Items.Refresh();
                    try
                    {
                        EditCategory?.Invoke(categoryModel);
                    }
                    catch (Exception t)
                    {
                        Logs.Print(t);
                    }
                };
                window.Loaded += (eventSender, eventArgs) =>
                {
                    WindowPlacementHelper.UpdateLocation(window, button, AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM);
                };
                window.ShowDialog();
            }
        }

        private void MenuItemExpandCategory_Click(object sender, RoutedEventArgs args)
        {
            ListView category = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedCategoryIndex = category.SelectedIndex;
            if (selectedCategoryIndex >= 0)
            {
                // Clicking the template's ButtonCategory runs ButtonCategory_Click. If the button
                // is not found, the null-conditional call does nothing.
                Button button = ((category.ItemContainerGenerator.ContainerFromIndex(selectedCategoryIndex) as ListViewItem)).ContentTemplate.FindName("ButtonCategory", ControlHelper.FindVisualChild<ContentPresenter>((category.ItemContainerGenerator.ContainerFromIndex(selectedCategoryIndex) as ListViewItem))) as Button;
                button?.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void MenuItemCollapseCategory_Click(object sender, RoutedEventArgs args)
        {
            ListView category = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedCategoryIndex = category.SelectedIndex;
            if (selectedCategoryIndex >= 0)
            {
                Button button = ((category.ItemContainerGenerator.ContainerFromIndex(selectedCategoryIndex) as ListViewItem)).ContentTemplate.FindName("ButtonCategory", ControlHelper.FindVisualChild<ContentPresenter>((category.ItemContainerGenerator.ContainerFromIndex(selectedCategoryIndex) as ListViewItem))) as Button;
                button?.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void MenuItemDeleteCategory_Click(object sender, RoutedEventArgs args)
        {
            ListView category = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedCategoryIndex = category.SelectedIndex;
            if (selectedCategoryIndex >= 0)
            {
                CategoryViewModel selectedCategoryModel = category.Items[selectedCategoryIndex] as CategoryViewModel;

                Button button = ((category.ItemContainerGenerator.ContainerFromIndex(selectedCategoryIndex) as ListViewItem)).ContentTemplate.FindName("ButtonCategory", ControlHelper.FindVisualChild<ContentPresenter>((category.ItemContainerGenerator.ContainerFromIndex(selectedCategoryIndex) as ListViewItem))) as Button;
                ConfirmWindow window = new ConfirmWindow
                {
                    Message = $"{Languages.AreYouSureYouWantToDelete}?"
                };
                window.Loaded += (eventSender, eventArgs) =>
                {
                    WindowPlacementHelper.UpdateLocation(window, button, AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM);
                };
                // The deletion goes ahead only if the user confirms and the instance is still in
                // the list. If a Reload has replaced the instances in the meantime, Remove returns
                // false and nothing is deleted. The manager deletes only after the view has
                // dropped the category.
                if ((window.ShowDialog() ?? false) && (category.ItemsSource as ObservableCollection<CategoryViewModel>).Remove(selectedCategoryModel))
                {
                    CategoryManager.GetInstance().Delete(selectedCategoryModel.CategoryEntity);
                    try
                    {
                        DeleteCategory?.Invoke(selectedCategoryModel);
                    }
                    catch (Exception t)
                    {
                        Logs.Print(t);
                    }
                    finally
                    {
                        // In finally, so the note count is read again even when a DeleteCategory
                        // handler throws, because the deletion may have changed the count.
                        RefreshNoteCount();
                    }
                }
            }
        }

        private void MenuItemOpenFolder_Click(object sender, RoutedEventArgs args)
        {
            ListView folder = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedFolderIndex = folder.SelectedIndex;
            if (selectedFolderIndex >= 0)
            {
                // As a click on the folder does, this sets selectedFolderModel; the radio group
                // clears the previous IsSelected.
                selectedFolderModel = folder.Items[selectedFolderIndex] as FolderViewModel;
                selectedFolderModel.IsSelected = true;
                try
                {
                    // Stores the Id and raises OpenFolder just as RadioButtonFolder_Click does, so
                    // both ways of opening a folder behave alike.
                    AlvoLio.Properties.Settings.Default.LastOpenedFolderId = selectedFolderModel.FolderEntity.Id;
                    OpenFolder?.Invoke(selectedFolderModel);
                }
                catch (Exception t)
                {
                    Logs.Print(t);
                }
            }
        }

        private void MenuItemRenameFolder_Click(object sender, RoutedEventArgs args)
        {
            ListView folder = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedFolderIndex = folder.SelectedIndex;
            if (selectedFolderIndex >= 0)
            {
                // This local hides the field, so renaming does not change which folder counts as
                // open.
                FolderViewModel selectedFolderModel = folder.Items[selectedFolderIndex] as FolderViewModel;

                ListViewItem selectedViewItem = folder.ItemContainerGenerator.ContainerFromIndex(selectedFolderIndex) as ListViewItem;
                RenameFolderWindow window = new RenameFolderWindow
                {
                    FolderModel = selectedFolderModel
                };
                window.RenameFolder += folderModel =>
                {
                    // Refreshes the category list, not only this folder list, so the renamed
                    // folder's row is regenerated.
                    ListViewCategory.Items.Refresh();
                    try
                    {
                        RenameFolder?.Invoke(folderModel);
                    }
                    catch (Exception t)
                    {
                        Logs.Print(t);
                    }
                };
                window.Loaded += (eventSender, eventArgs) =>
                {
                    WindowPlacementHelper.UpdateLocation(window, selectedViewItem, AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM);
                };
                window.ShowDialog();
            }
        }

        private void MenuItemMoveFolder_Click(object sender, RoutedEventArgs args)
        {
            ListView folder = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedFolderIndex = folder.SelectedIndex;
            if (selectedFolderIndex >= 0)
            {
                // The folder ListView's Tag holds the category it belongs to, and the chooser
                // opens with that category preselected.
                CategoryViewModel sourceCategoryModel = folder.Tag as CategoryViewModel;
                FolderViewModel selectedFolderModel = folder.Items[selectedFolderIndex] as FolderViewModel;

                ListViewItem selectedViewItem = folder.ItemContainerGenerator.ContainerFromIndex(selectedFolderIndex) as ListViewItem;
                ChooseCategoryWindow window = new ChooseCategoryWindow
                {
                    Title = Languages.Move,
                    SelectedCategoryModel = sourceCategoryModel
                };
                window.ChooseCategory += categoryModel =>
                {
                    // The folder leaves the source list first, and only if it is still there,
                    // before the manager moves it. It is then added to the chosen category's view
                    // model. If the user picks the source category, the folder is removed and
                    // added back and the manager is still called. MoveFolder is raised once for
                    // each matching category.
                    if ((folder.ItemsSource as ObservableCollection<FolderViewModel>).Remove(selectedFolderModel))
                    {
                        FolderManager.GetInstance().Move(selectedFolderModel.FolderEntity, categoryModel.CategoryEntity);
                        foreach (CategoryViewModel currentCategoryModel in categoryModelCollection.ToArray())
                        {
                            if (currentCategoryModel.EqualsId(categoryModel.CategoryEntity.Id))
                            {
                                currentCategoryModel.AddFolder(selectedFolderModel);
                                try
                                {
                                    MoveFolder?.Invoke(selectedFolderModel);
                                }
                                catch (Exception t)
                                {
                                    Logs.Print(t);
                                }
                            }
                        }
                    }
                };
                window.Loaded += (eventSender, eventArgs) =>
                {
                    WindowPlacementHelper.UpdateLocation(window, selectedViewItem, AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM);
                };
                window.ShowDialog();
            }
        }

        private void MenuItemPrintFolder_Click(object sender, RoutedEventArgs args)
        {
            ListView folder = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedFolderIndex = folder.SelectedIndex;
            if (selectedFolderIndex >= 0)
            {
                FolderViewModel selectedFolderModel = folder.Items[selectedFolderIndex] as FolderViewModel;
                // Printing needs an activated or purchased premium licence. Otherwise the premium
                // prompt is shown from this menu item.
                if (Premium.IsActivated() || Premium.IsPurchased())
                {
                    new PrintPreviewWindow(selectedFolderModel) { Owner = Window.GetWindow(sender as DependencyObject) }.ShowDialog();
                }
                else
                {
                    Premium.Show(sender as DependencyObject);
                }
            }
        }

        private void MenuItemExportFolder_Click(object sender, RoutedEventArgs args)
        {
            ListView folder = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedFolderIndex = folder.SelectedIndex;
            if (selectedFolderIndex >= 0)
            {
                FolderViewModel selectedFolderModel = folder.Items[selectedFolderIndex] as FolderViewModel;
                // The folder's notes are exported by whichever main window type contains the menu.
                // Other windows ignore the command.
                if (Window.GetWindow(sender as DependencyObject) is MainListWindow mainWindow)
                {
                    mainWindow.ExportNotes(selectedFolderModel.FolderEntity);
                }
                else if (Window.GetWindow(sender as DependencyObject) is MainGridWindow gridWindow)
                {
                    gridWindow.ExportNotes(selectedFolderModel.FolderEntity);
                }
                else if (Window.GetWindow(sender as DependencyObject) is MainMenuWindow menuWindow)
                {
                    menuWindow.ExportNotes(selectedFolderModel.FolderEntity);
                }
            }
        }

        private void MenuItemDeleteFolder_Click(object sender, RoutedEventArgs args)
        {
            ListView folder = ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) as ListView;
            int selectedFolderIndex = folder.SelectedIndex;
            if (selectedFolderIndex >= 0)
            {
                FolderViewModel selectedFolderModel = folder.Items[selectedFolderIndex] as FolderViewModel;

                ListViewItem selectedViewItem = folder.ItemContainerGenerator.ContainerFromIndex(selectedFolderIndex) as ListViewItem;
                ConfirmWindow window = new ConfirmWindow
                {
                    Message = $"{Languages.AreYouSureYouWantToDelete}?"
                };
                window.Loaded += (eventSender, eventArgs) =>
                {
                    WindowPlacementHelper.UpdateLocation(window, selectedViewItem, AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM);
                };
                // The same guard as category deletion applies: the user must confirm and the
                // instance must still be in the folder list before FolderManager deletes it. The
                // note count is refreshed in finally.
                if ((window.ShowDialog() ?? false) && (folder.ItemsSource as ObservableCollection<FolderViewModel>).Remove(selectedFolderModel))
                {
                    FolderManager.GetInstance().Delete(selectedFolderModel.FolderEntity);
                    try
                    {
                        DeleteFolder?.Invoke(selectedFolderModel);
                    }
                    catch (Exception t)
                    {
                        Logs.Print(t);
                    }
                    finally
                    {
                        RefreshNoteCount();
                    }
                }
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            // This is how far the view still is from the end of the content. For example, an
            // extent of 900, a viewport of 300 and an offset of 600 give 0. Requiring an offset
            // above 0 skips content that fits without scrolling, where the distance is also 0. The
            // comparison is exact.
            double distanceToBottom = scrollViewer.ExtentHeight - scrollViewer.VerticalOffset - scrollViewer.ViewportHeight;
            if (scrollViewer.VerticalOffset > 0 && distanceToBottom == 0d)
            {
                Logs.Print("bottom...");
            }
        }
    }
}
