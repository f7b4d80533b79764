/*
 * Hosts a single note's EditorPanel in its own window and passes the panel's category, folder and
 * note events on to this window's subscribers. Each forwarded call sits in a try/catch that logs
 * the exception instead of letting it reach the panel. The close, trash and delete requests also
 * close the window. The window's size and position are restored from application settings when it
 * loads and written back when it closes. Most formatting menu items call a same-named non-public
 * handler on the panel through reflection.
 */
using System;
using System.Globalization;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using AlvoLio.Common;
using AlvoLio.Delegates;
using AlvoLio.Helper;
using AlvoLio.Model;
using AlvoLio.Tray;

namespace AlvoLio.Windows
{
    /// <summary>
    /// Interaction logic for EditorWindow.xaml
    /// </summary>
    public partial class EditorWindow : Window
    {
        /// <summary>
        /// Subscribers receive the same view model the panel raised. Because each is invoked with
        /// ?.Invoke, raising one that has no subscriber does nothing.
        /// </summary>
        public event CategoryEventHandler CreateCategory;
        public event CategoryEventHandler EditCategory;
        public event FolderEventHandler CreateFolder;
        public event FolderEventHandler RenameFolder;
        public event NoteEventHandler EditNote;
        public event NoteEventHandler MoveNote;
        public event NoteEventHandler CloseNote;
        public event NoteEventHandler TrashNote;
        public event NoteEventHandler DeleteNote;

        /// <summary>
        /// InitializeComponent must run first, because EditorPanel is created by it and every
        /// subscription below needs it. The forwarding handlers are attached before OpenNote, so
        /// any panel event raised while the note opens is already routed.
        /// </summary>
        public EditorWindow(NoteViewModel noteViewModel)
        {
            InitializeComponent();

            WindowHelper.BindSystemCommand(this);
            WindowHelper.ApplyStyle(this);

            // Bubble up events

            EditorPanel.CreateCategory += delegate (CategoryViewModel categoryModel)
            {
                // An exception thrown by a subscriber is logged here rather than propagating back
                // into EditorPanel's raising code.
                try
                {
                    CreateCategory?.Invoke(categoryModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
            };

            EditorPanel.EditCategory += delegate (CategoryViewModel categoryModel)
            {
                try
                {
                    EditCategory?.Invoke(categoryModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
            };

            EditorPanel.CreateFolder += delegate (FolderViewModel folderModel)
            {
                try
                {
                    CreateFolder?.Invoke(folderModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
            };

            EditorPanel.RenameFolder += delegate (FolderViewModel folderModel)
            {
                try
                {
                    RenameFolder?.Invoke(folderModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
            };

            EditorPanel.EditNote += delegate (NoteViewModel noteModel)
            {
                try
                {
                    EditNote?.Invoke(noteModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
            };

            EditorPanel.MoveNote += delegate (NoteViewModel noteModel)
            {
                try
                {
                    MoveNote?.Invoke(noteModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
            };

            EditorPanel.CloseNote += delegate (NoteViewModel noteModel)
            {
                try
                {
                    CloseNote?.Invoke(noteModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
                // Close sits outside the try/catch, so the window closes even when a CloseNote
                // subscriber throws. The same pattern is used for trash and delete.
                Close();
            };

            EditorPanel.TrashNote += delegate (NoteViewModel noteModel)
            {
                try
                {
                    TrashNote?.Invoke(noteModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
                Close();
            };

            EditorPanel.DeleteNote += delegate (NoteViewModel noteModel)
            {
                try
                {
                    DeleteNote?.Invoke(noteModel);
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
                Close();
            };

            // Open note
            EditorPanel.OpenNote(noteViewModel);
        }

        /// <summary>
        /// Chains to the main constructor, so events are wired and the note is opened before the
        /// binding is added. The action bar's height then follows the given element's ActualHeight
        /// one way, with no delay.
        /// </summary>
        public EditorWindow(NoteViewModel noteViewModel, DependencyObject dependencyObject) : this(noteViewModel)
        {
            Binding binding = new Binding("ActualHeight")
            {
                Source = dependencyObject,
                Mode = BindingMode.OneWay,
                Delay = 0
            };

            // HeightProperty here is FrameworkElement's Height property, inherited by Window. It
            // is applied to the panel's action bar, not to the window.
            BindingOperations.SetBinding(EditorPanel.DockPanelActionBar, HeightProperty, binding);
        }

        public void ApplyFontFamily(FontFamily fontFamily)
        {
            MainMenu.FontFamily = fontFamily;
        }

        /// <summary>
        /// Restores the bounds saved by Window_Closed. If nothing has been saved yet, the XAML
        /// defaults are left untouched.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs args)
        {
            // Apply last remembered bounds
            string lastBounds = Properties.Settings.Default.EditorWindowBounds;

            if (!string.IsNullOrWhiteSpace(lastBounds))
            {
                try
                {
                    // The stored text was written with the invariant culture, for example
                    // "100,50,800,600", so it parses back into Left, Top, Width and Height in that
                    // order.
                    Rect bounds = Rect.Parse(lastBounds);

                    // Only positive sizes are applied. A saved Rect.Empty has negative-infinity
                    // width and height, so neither is copied and the XAML size is kept.
                    if (bounds.Width > 0)
                        Width = bounds.Width;

                    if (bounds.Height > 0)
                        Height = bounds.Height;

                    // Position is restored only when the top-left corner lies strictly between 0
                    // and the virtual screen's width and height. A saved Left of -1200 (a monitor
                    // left of the primary) or of exactly 0 falls back to centering.
                    if (bounds.Left > 0 && bounds.Left < SystemParameters.VirtualScreenWidth &&
                        bounds.Top > 0 && bounds.Top < SystemParameters.VirtualScreenHeight)
                    {
                        Left = bounds.Left;
                        Top = bounds.Top;
                    }
                    else
                    {
                        WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch
                {
                    // Any parse failure of a corrupted setting falls back to centering instead of
                    // failing the load.
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
        }

        /// <summary>
        /// Persists the window's current bounds. Save is in the finally block, so the settings file
        /// is written even if building the string throws.
        /// </summary>
        private void Window_Closed(object sender, EventArgs args)
        {
            try
            {
                // Save window bounds
                Rect bounds = new Rect()
                {
                    Location = new Point(Left, Top),
                    Size = new Size(Width, Height)
                };

                // Rect is formatted with the invariant culture so that the separators and decimal
                // points match what Rect.Parse reads back, regardless of the user's locale.
                Properties.Settings.Default.EditorWindowBounds = Convert.ToString(bounds, CultureInfo.InvariantCulture);
            }
            catch (Exception exception)
            {
                Debug.Logs.Print(exception);
            }
            finally
            {
                Properties.Settings.Default.Save();
            }
        }

        private void ButtonPremium_Click(object sender, RoutedEventArgs args)
        {
            // The owner is the window that contains the clicked button, which keeps the dialog
            // above it.
            PremiumWindow window = new PremiumWindow
            {
                Owner = System.Windows.Window.GetWindow(sender as DependencyObject)
            };

            // Repositioning waits for Loaded, after the dialog has been laid out, and anchors it
            // to the clicked button.
            window.Loaded += delegate (object eventSender, RoutedEventArgs eventArgs)
            {
                // Reposition window
                WindowPlacementHelper.UpdateLocation(window, sender as FrameworkElement, AnchorLocation.RIGHT_TO_RIGHT_TOP_TO_BOTTOM);
            };

            // ShowDialog blocks until the premium window is closed.
            window.ShowDialog();
        }

        #region Menu Handling

        private void MenuItemOpen_Click(object sender, RoutedEventArgs args)
        {
            // Delegates opening text to the panel with the flag it expects.
            EditorPanel.OpenText(false);
        }

        private void MenuItemNewWindow_Click(object sender, RoutedEventArgs args)
        {
            // Asks the tray singleton for a new note with empty text. This window is not involved
            // in the new note.
            TrayHelper.GetInstance().CreateNoteWithText(string.Empty);
        }

        private void MenuItemClose_Click(object sender, RoutedEventArgs args)
        {
            Close();
        }

        /// <summary>
        /// Finds a non-public instance method with the given name on the panel's runtime type and
        /// calls it with the menu item's sender and args. Nothing happens while the panel is
        /// disabled. If the name matches no method, GetMethod returns null and the
        /// NullReferenceException is caught and logged, so a renamed panel handler only shows up in
        /// the log. An exception thrown inside the handler arrives wrapped in
        /// TargetInvocationException and is logged the same way.
        /// </summary>
        private void RaiseMenuItemEvent(string name, object sender, RoutedEventArgs args)
        {
            if (EditorPanel.IsEnabled)
            {
                try
                {
                    EditorPanel.GetType().GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(EditorPanel, new object[] { sender, args });
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
            }
        }

        private void MenuItemInsertDateTime_Click(object sender, RoutedEventArgs args)
        {
            // Each string below must match the panel's handler name exactly. The compiler cannot
            // check it.
            RaiseMenuItemEvent("MenuItemInsertDateTime_Click", sender, args);
        }

        private void MenuItemInsertDate_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemInsertDate_Click", sender, args);
        }

        private void MenuItemInsertTime_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemInsertTime_Click", sender, args);
        }

        private void MenuItemInsertWeek_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemInsertWeek_Click", sender, args);
        }

        private void MenuItemInsertSymbols_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemInsertSymbols_Click", sender, args);
        }

        private void MenuItemInsertEmojis_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemInsertEmojis_Click", sender, args);
        }

        private void MenuItemHeader1_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemHeader1_Click", sender, args);
        }

        private void MenuItemHeader2_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemHeader2_Click", sender, args);
        }

        private void MenuItemHeader3_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemHeader3_Click", sender, args);
        }

        private void MenuItemLink_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemLink_Click", sender, args);
        }

        private void MenuItemAttachments_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemAttachments_Click", sender, args);
        }

        private void MenuItemHorizontalRule_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemHorizontalRule_Click", sender, args);
        }

        private void MenuItemBulletedList_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemBulletedList_Click", sender, args);
        }

        private void MenuItemNumberedList_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemNumberedList_Click", sender, args);
        }

        private void MenuItemChecklist_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemChecklist_Click", sender, args);
        }

        private void MenuItemBlockQuote_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemBlockQuote_Click", sender, args);
        }

        private void MenuItemInlineCode_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemInlineCode_Click", sender, args);
        }

        private void MenuItemCodeBlock_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemCodeBlock_Click", sender, args);
        }

        private void MenuItemBold_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemBold_Click", sender, args);
        }

        private void MenuItemItalic_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemItalic_Click", sender, args);
        }

        private void MenuItemUnderline_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemUnderline_Click", sender, args);
        }

        private void MenuItemStrikethrough_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemStrikethrough_Click", sender, args);
        }

        private void MenuItemClearFormats_Click(object sender, RoutedEventArgs args)
        {
            RaiseMenuItemEvent("MenuItemClearFormats_Click", sender, args);
        }

        private void MenuItemAbout_Click(object sender, RoutedEventArgs args)
        {
            // The About dialog is modal and centered over the window that owns the clicked menu
            // item.
            AboutWindow window = new AboutWindow
            {
                Owner = System.Windows.Window.GetWindow(sender as DependencyObject),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            window.ShowDialog();
        }

        private void MenuItemPremium_Click(object sender, RoutedEventArgs args)
        {
            // Shows the same premium dialog as the button handler, but centered on its owner
            // instead of anchored to the button.
            PremiumWindow window = new PremiumWindow
            {
                Owner = System.Windows.Window.GetWindow(sender as DependencyObject),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            window.ShowDialog();
        }

        private void MenuItemPrivacyPolicy_Click(object sender, RoutedEventArgs args)
        {
            // Opens a fixed address through ProcessHelper. The remaining help items do the same.
            ProcessHelper.Open("https://notesapp.example/privacy.html");
        }

        private void MenuItemTermsOfUse_Click(object sender, RoutedEventArgs args)
        {
            ProcessHelper.Open("https://notesapp.example/terms_of_use.html");
        }

        private void MenuItemVisitWebsite_Click(object sender, RoutedEventArgs args)
        {
            ProcessHelper.Open("https://notesapp.example");
        }

        private void MenuItemSendFeedback_Click(object sender, RoutedEventArgs args)
        {
            ProcessHelper.Open("mailto:feedback@notesapp.example");
        }

        private void MenuItemContactUs_Click(object sender, RoutedEventArgs args)
        {
            // Contact Us opens the same mail address as Send Feedback.
            ProcessHelper.Open("mailto:feedback@notesapp.example");
        }

        #endregion
    }
}
