/*
 * Code-behind for a settings window that edits Settings.Default. Font family and size changes are
 * applied right away through WindowHelper. Language and layout-style changes ask for a restart in
 * a modal MessageWindow and are saved explicitly only when confirmed. Backup, restore and export
 * clicks are forwarded to whichever of three main window types is Application.Current.MainWindow.
 * Theme buttons apply a theme only when Premium reports activation or purchase. Settings.Default
 * is saved again when the window closes, so every in-memory change made by the handlers is
 * persisted then.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AlvoLio.Common;
using AlvoLio.Debug;
using AlvoLio.Helper;
using AlvoLio.Localization;
using AlvoLio.Manager;
using AlvoLio.Properties;
using AlvoLio.Purchase;
using AlvoLio.Storage;

namespace AlvoLio.Windows
{
    public partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        public SettingsWindow()
        {
            // InitializeComponent must run first, since it creates the named controls that the
            // lines below assign.
            this.InitializeComponent();
            WindowHelper.BindSystemCommand(this);
            WindowHelper.ApplyStyle(this);
            // Starts with the stored choices; the selection handlers find each of them unchanged.
            this.ComboBoxLanguage.SelectedValue = Settings.Default.CurrentLanguage;
            this.ComboBoxWindowLayoutStyle.SelectedIndex = Settings.Default.WindowLayoutStyle;
            this.ComboBoxFontFamily.SelectedValue = Settings.Default.FontFamily;
            this.ComboBoxFontSize.SelectedValue = Settings.Default.FontSize.ToString();
            // The lock toggle shows only whether a non-blank password is stored; null, empty and
            // whitespace-only passwords all leave it unchecked.
            this.ToggleButtonPasswordLock.IsChecked = !string.IsNullOrWhiteSpace(Settings.Default.Password);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exceptions thrown by subscribers are logged and swallowed, so a failing handler does not
        /// propagate to the caller that raised the change.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            try
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception exception)
            {
                Logs.Print(exception);
            }
        }

        /// <summary>
        /// True only when the current culture's LCID is one of the five listed identifiers; every
        /// other culture, including the invariant one, yields false.
        /// </summary>
        public bool IsChineseSystem
        {
            get
            {
                int lcId = System.Globalization.CultureInfo.CurrentCulture.LCID;
                switch (lcId)
                {
                    case 2052:
                    case 3076:
                    case 5124:
                    case 1028:
                    case 4100:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public string Version => Constants.Version;

        /// <summary>
        /// An expression-bodied property, so every read, including each binding refresh, calls
        /// DeviceHelper.GetId again.
        /// </summary>
        public string ApplicationIdentifier => DeviceHelper.GetId();

        public string Workspace => DirectoryHelper.GetWorkspace();

        /// <summary>
        /// Builds a display path from the localized Languages.Workspace text rather than from
        /// GetWorkspace; for example, "Workspace" and a logs name of "Logs" give "Workspace\Logs"
        /// on Windows.
        /// </summary>
        public string LogDirectory => $"{Languages.Workspace}{System.IO.Path.DirectorySeparatorChar}{DirectoryHelper.NameLogs}";

        private void Window_Loaded(object sender, RoutedEventArgs args)
        {
            // Pins the list to its laid-out width so that making items visible does not widen it;
            // ActualWidth is only measured by the time Loaded fires.
            this.ListViewThemes.MaxWidth = this.ListViewThemes.ActualWidth;
            for (int index = 0; index < this.ListViewThemes.Items.Count; ++index)
            {
                // ContainerFromIndex returns null for items with no generated container, so those
                // items are skipped instead of failing.
                if (this.ListViewThemes.ItemContainerGenerator.ContainerFromIndex(index) is ListViewItem listViewItem)
                    listViewItem.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Persists every Settings.Default change made while the window was open, including values
        /// assigned before a restart prompt that was declined.
        /// </summary>
        private void Window_Closed(object sender, EventArgs args) => Settings.Default.Save();

        private void ComboBoxFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // SelectedItem must be a FontFamily; for anything else, including null, nothing is
            // applied or stored.
            if (!(this.ComboBoxFontFamily.SelectedItem is System.Windows.Media.FontFamily selectedItem))
                return;
            WindowHelper.ApplyFontFamily(selectedItem);
            // Stores the Source string, which is the same form the constructor feeds back into
            // SelectedValue.
            Settings.Default.FontFamily = selectedItem.Source;
        }

        private void ComboBoxFontSize_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Items are ComboBoxItems whose string Content is the size; for example, Content "14"
            // parses to 14.0, which is then applied and stored.
            if (!(this.ComboBoxFontSize.SelectedItem is ComboBoxItem selectedItem) || !(selectedItem.Content is string content))
                return;
            // NumberStyles.Float accepts surrounding whitespace, a sign, a decimal point and an
            // exponent, but not thousands separators.
            double fontSize = double.Parse(content, System.Globalization.NumberStyles.Float);
            WindowHelper.ApplyFontSize(fontSize);
            Settings.Default.FontSize = fontSize;
        }

        private void ComboBoxLanguage_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (!(this.ComboBoxLanguage.SelectedItem is ComboBoxItem selectedItem))
                return;
            // Returning when the content matches the stored language stops the constructor's
            // initial selection from opening the restart prompt.
            if (!(selectedItem.Content is string content) || Settings.Default.CurrentLanguage == content)
                return;
            // The new language is written before the prompt, so the in-memory setting changes even
            // if the user declines.
            Settings.Default.CurrentLanguage = content;
            MessageWindow confirmWindow = new MessageWindow
            {
                Message = Languages.NeedRestartNow
            };
            // Positioning waits for Loaded because the dialog's size is only known once it has
            // been laid out.
            confirmWindow.Loaded += (eventSender, eventArgs) => WindowPlacementHelper.UpdateLocation(confirmWindow, this.ComboBoxLanguage, AnchorLocation.RIGHT_TO_RIGHT_BOTTOM_TO_TOP);
            bool? confirmed = confirmWindow.ShowDialog();
            // ShowDialog returns false or null when the dialog closes without a true result;
            // either one skips the culture switch and the explicit save.
            if (!confirmed.HasValue || !confirmed.Value)
                return;
            // The item text is parsed case-insensitively, and a matching name maps to a fixed
            // culture. A parsed LanguageName outside these five branches changes no culture. Text
            // that does not parse falls back to the installed UI culture and stores
            // Languages.SystemDefault instead.
            if (Enum.TryParse(content, true, out LanguageName result))
            {
                if (result == LanguageName.DEUTSCH)
                    Set(new System.Globalization.CultureInfo("de-DE", true));
                else if (LanguageName.ESPAÑOL == result)
                    Set(new System.Globalization.CultureInfo("es-ES", true));
                else if (LanguageName.ENGLISH == result)
                    Set(new System.Globalization.CultureInfo("en-US", true));
                else if (LanguageName.日本語 == result)
                    Set(new System.Globalization.CultureInfo("ja-JP", true));
                else if (LanguageName.中文 == result)
                    Set(new System.Globalization.CultureInfo("zh-CN", true));
            }
            else
            {
                Set(System.Globalization.CultureInfo.InstalledUICulture);
                Settings.Default.CurrentLanguage = Languages.SystemDefault;
            }
            Settings.Default.Save();

            // Sets both the current thread and the process-wide defaults, so this thread and
            // threads created later use the new culture; failures are logged rather than thrown.
            void Set(System.Globalization.CultureInfo cultureInfo)
            {
                try
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
                    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                    System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                }
                catch (Exception exception)
                {
                    Logs.Print(exception);
                }
            }
        }

        private void ComboBoxWindowLayoutStyle_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (!(this.ComboBoxWindowLayoutStyle.SelectedItem is ComboBoxItem selectedItem))
                return;
            // The Tag, not the displayed caption, names the WindowLayoutStyle member, so localized
            // captions do not affect parsing.
            if (!(selectedItem.Tag is string tag) || !Enum.TryParse(tag, true, out WindowLayoutStyle result))
                return;
            // Stored as the enum's integer, which the constructor uses directly as SelectedIndex;
            // this requires the item order to match the enum values.
            int layoutStyle = Convert.ToInt32(result);
            // Like the language handler, this returns early for the constructor's initial
            // selection, which matches the stored value and so opens no prompt.
            if (Settings.Default.WindowLayoutStyle == layoutStyle)
                return;
            Settings.Default.WindowLayoutStyle = layoutStyle;
            MessageWindow confirmWindow = new MessageWindow
            {
                Message = Languages.NeedRestartNow
            };
            confirmWindow.Loaded += (eventSender, eventArgs) => WindowPlacementHelper.UpdateLocation(confirmWindow, this.ComboBoxWindowLayoutStyle, AnchorLocation.RIGHT_TO_RIGHT_BOTTOM_TO_TOP);
            bool? confirmed = confirmWindow.ShowDialog();
            if (!confirmed.HasValue || !confirmed.Value)
                return;
            Settings.Default.Save();
        }

        private void ToggleButtonPasswordLock_Click(object sender, RoutedEventArgs args)
        {
            if (!(sender is ToggleButton toggleButton))
                return;
            bool? isChecked = toggleButton.IsChecked;
            // A three-state toggle can report null; that state is ignored.
            if (!isChecked.HasValue)
                return;
            // Checking the toggle opens the password dialog; unchecking it clears the stored
            // password at once, with no prompt.
            if (isChecked.Value)
            {
                SetPasswordLockWindow window = new SetPasswordLockWindow()
                {
                    Owner = GetWindow(sender as DependencyObject)
                };
                window.Loaded += (eventSender, eventArgs) => WindowPlacementHelper.UpdateLocation(window, toggleButton, AnchorLocation.RIGHT_TO_RIGHT_BOTTOM_TO_TOP);
                window.Closed += (eventSender, eventArgs) =>
                {
                    // After the dialog closes, the toggle is reset from the stored password, so
                    // cancelling without saving a password leaves it unchecked.
                    toggleButton.IsChecked = !string.IsNullOrWhiteSpace(Settings.Default.Password);
                };
                window.ShowDialog();
            }
            else
                Settings.Default.Password = string.Empty;
        }

        private void ButtonWorkspaceMore_Click(object sender, RoutedEventArgs args)
        {
            // The menu is attached to a separate rectangle, so it is fetched from there and then
            // opened centred on the clicked button.
            System.Windows.Controls.ContextMenu contextMenu = ContextMenuService.GetContextMenu(this.RectangleWorkspaceMenuMore);
            contextMenu.Placement = PlacementMode.Center;
            contextMenu.PlacementTarget = sender as UIElement;
            contextMenu.IsOpen = true;
        }

        private void ButtonOpenWorkspaceFolder_Click(object sender, RoutedEventArgs args) => ProcessHelper.Start(DirectoryHelper.GetWorkspace());

        private void ButtonOpenLogsFolder_Click(object sender, RoutedEventArgs args) => ProcessHelper.Start(DirectoryHelper.GetDirectory(DirectoryHelper.NameLogs));

        private void ButtonLogsMore_Click(object sender, RoutedEventArgs args)
        {
            // Same pattern as the workspace menu, using the logs rectangle's menu.
            System.Windows.Controls.ContextMenu contextMenu = ContextMenuService.GetContextMenu(this.RectangleLogsMenuMore);
            contextMenu.Placement = PlacementMode.Center;
            contextMenu.PlacementTarget = sender as UIElement;
            contextMenu.IsOpen = true;
        }

        private void ButtonBackupNow_Click(object sender, RoutedEventArgs args)
        {
            // Only the three listed main window types handle this; any other main window, or none,
            // makes the click do nothing.
            switch (Application.Current.MainWindow)
            {
                case MainListWindow listWindow:
                    listWindow.BackupNotes();
                    break;
                case MainGridWindow gridWindow:
                    gridWindow.BackupNotes();
                    break;
                case MainMenuWindow menuWindow:
                    menuWindow.BackupNotes();
                    break;
            }
        }

        private void ButtonRestoreBackup_Click(object sender, RoutedEventArgs args)
        {
            switch (Application.Current.MainWindow)
            {
                case MainListWindow listWindow:
                    listWindow.RestoreBackup();
                    break;
                case MainGridWindow gridWindow:
                    gridWindow.RestoreBackup();
                    break;
                case MainMenuWindow menuWindow:
                    menuWindow.RestoreBackup();
                    break;
            }
        }

        private void ButtonOpen_Click(object sender, RoutedEventArgs args)
        {
            if (!(sender is Button button))
                return;
            // The Tag holds the target passed to ProcessHelper.Open; a blank or non-string Tag is
            // ignored.
            if (!(button.Tag is string tag) || string.IsNullOrWhiteSpace(tag))
                return;
            ProcessHelper.Open(tag);
        }

        private void ButtonCopyIdentifier_Click(object sender, RoutedEventArgs args) => Clipboard.SetText(DeviceHelper.GetId());

        private void ButtonTheme_Click(object sender, RoutedEventArgs args)
        {
            if (!(sender is Button button))
                return;
            if (!(button.Tag is string tag) || string.IsNullOrWhiteSpace(tag))
                return;
            // Either check unlocks themes; otherwise Premium.Show receives the clicked button and
            // the theme tag.
            if (Premium.IsActivated() || Premium.IsPurchased())
                ThemeManager.ApplyTheme(tag);
            else
                Premium.Show(button, tag);
        }

        private void ListViewThemes_PreviewMouseWheel(object sender, MouseWheelEventArgs args)
        {
            // Reaches the ScrollViewer through the list's template: the first visual child must be
            // a Decorator whose first child is the ScrollViewer. Otherwise the wheel keeps its
            // default handling.
            if (!(System.Windows.Media.VisualTreeHelper.GetChild(sender as System.Windows.Controls.ListView, 0) is Decorator decorator) || !(System.Windows.Media.VisualTreeHelper.GetChild(decorator, 0) is ScrollViewer scrollViewer))
                return;
            // Turns vertical wheel motion into horizontal scrolling: a positive Delta moves one
            // line left, and any other value, including zero, moves one line right.
            if (args.Delta > 0)
                scrollViewer.LineLeft();
            else
                scrollViewer.LineRight();
            // Marking the event handled stops the default vertical scroll and keeps the bubbling
            // MouseWheel event from being raised.
            args.Handled = true;
        }

        private void TextBlockTitle_MouseRightButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (!(sender is TextBlock textBlock))
                return;
            // A right-click toggles the title between the localized Settings caption and the entry
            // assembly's folder; the comparison ignores case.
            if (Languages.Settings.Equals(textBlock.Text, StringComparison.OrdinalIgnoreCase))
                textBlock.Text = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            else
                textBlock.Text = Languages.Settings;
        }

        private void MenuItemExportWorkspace_Click(object sender, RoutedEventArgs args)
        {
            switch (Application.Current.MainWindow)
            {
                case MainListWindow listWindow:
                    listWindow.ExportWorkspace();
                    break;
                case MainGridWindow gridWindow:
                    gridWindow.ExportWorkspace();
                    break;
                case MainMenuWindow menuWindow:
                    menuWindow.ExportWorkspace();
                    break;
            }
        }

        /// <summary>
        /// Opens a mail link whose subject is the localized SendFeedback text, with an empty body.
        /// </summary>
        private void MenuItemSendFeedback_Click(object sender, RoutedEventArgs args) => ProcessHelper.Open($"mailto:{"feedback@mail.example"}?subject={Languages.SendFeedback}&body={string.Empty}");

        private void MenuItemClear_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(DirectoryHelper.GetDirectory(DirectoryHelper.NameLogs));
                // Deletes the logs folder and its contents recursively; any failure is logged
                // instead of thrown.
                directoryInfo.Delete(true);
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
        }
    }
}
