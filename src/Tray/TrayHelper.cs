/*
 * Owns the application's notification-area icon and the actions reachable from it and from
 * PipeMessenger: opening or restoring the main window, creating a quick note, quitting and
 * restarting. A single lazily created instance holds the NotifyIcon. Initialize builds the icon
 * hidden and Show reveals it, so Initialize must run before Show, Hide, ShowContextMenu, Quit or
 * Restart can affect it. New notes are saved first, then handed to the one handler ResetHandler
 * installed, or opened in an EditorWindow when there is none.
 */
using AlvoLio.Common;
using AlvoLio.Debug;
using AlvoLio.Delegates;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Localization;
using AlvoLio.Manager;
using AlvoLio.Model;
using AlvoLio.Properties;
using AlvoLio.Storage;
using AlvoLio.Windows;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

namespace AlvoLio.Tray
{
    public class TrayHelper
    {
        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe creation, so concurrent first calls to GetInstance
        /// share one object.
        /// </summary>
        private static readonly Lazy<TrayHelper> Instance = new Lazy<TrayHelper>(() => new TrayHelper());

        #region Event Handler Region
        /// <summary>
        /// With no subscriber here, CreateNoteWithText opens its own EditorWindow instead.
        /// </summary>
        public event NoteEventHandler CreateQuickNote;
        #endregion Event Handler Region
        #region Field Region
        private WinForms.NotifyIcon notifyIcon;
        #endregion Field Region
        #region Constructor Region
        private TrayHelper() { }
        #endregion Constructor Region
        #region Method Region
        public void Initialize()
        {
            WinForms.ContextMenu menu = new WinForms.ContextMenu();

            WinForms.MenuItem menuItemOpen = menu.MenuItems.Add(Languages.Open);
            menuItemOpen.Click += (object sender, EventArgs args) => Open();
            WinForms.MenuItem menuItemCreateQuickNote = menu.MenuItems.Add(Languages.CreateQuickNote);
            menuItemCreateQuickNote.Click += (object sender, EventArgs args) => CreateNoteWithText(string.Empty);

            // A caption of "-" makes WinForms draw a separator rather than a clickable item.
            menu.MenuItems.Add("-");
            WinForms.MenuItem menuItemQuit = menu.MenuItems.Add(Languages.Quit);
            menuItemQuit.Click += (object sender, EventArgs args) => Quit();

            // Created hidden until Show is called; the icon is taken from this executable's own
            // file.
            notifyIcon = new WinForms.NotifyIcon
            {
                ContextMenu = menu,
                Text = Languages.ApplicationName,
                Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location),
                Visible = false
            };
            notifyIcon.MouseClick += (object sender, WinForms.MouseEventArgs args) =>
            {
                // A left click acts like the Open menu item; a right click is left to the icon's
                // own context menu.
                if (WinForms.MouseButtons.Left.Equals(args.Button))
                {
                    menuItemOpen.PerformClick();
                }
            };
        }
        public void CreateNoteWithText(string text)
        {
            FolderManager folderManager = FolderManager.GetInstance();

            // The folder comes from the last selected folder id through GetWithDefaultFolder. The
            // note is stored through NoteManager before any window or handler sees it.
            NoteEntity noteEntity = new NoteEntity(SerializableEntity.GenerateId())
            {
                FolderId = folderManager.GetWithDefaultFolder(Settings.Default.LastSelectedFolderId).Id,
                EditedDevice = DeviceHelper.GetMachineName(),
                Text = text
            };
            NoteManager.GetInstance().Add(noteEntity);

            if (CreateQuickNote == null)
            {
                EditorWindow editorWindow = new EditorWindow(NoteViewModel.Obtain(noteEntity))
                {
                    WindowStartupLocation = WindowStartupLocation.Manual
                };
                editorWindow.Show();
            }
            else
            {
                try
                {
                    // Exceptions from the handler are logged and swallowed; the note has already
                    // been added either way.
                    CreateQuickNote.Invoke(NoteViewModel.Obtain(noteEntity));
                }
                catch (Exception ex)
                {
                    Logs.Print(ex);
                }
            }
        }
        /// <summary>
        /// Leaves at most one subscriber: every existing handler is removed before handler is
        /// added. Passing null clears the event, so new notes open in an EditorWindow.
        /// </summary>
        public void ResetHandler(NoteEventHandler handler)
        {
            if (CreateQuickNote != null)
            {
                CreateQuickNote.GetInvocationList().ToList().ForEach(eventHandler => CreateQuickNote -= eventHandler as NoteEventHandler);
            }
            CreateQuickNote += handler;
        }
        public void ShowContextMenu()
        {
            // Invokes NotifyIcon's non-public, parameterless ShowContextMenu method by reflection
            // on the current icon.
            typeof(WinForms.NotifyIcon)
                .GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(notifyIcon, null);
        }
        public void Show()
        {
            // Does nothing before Initialize, and any exception from changing visibility is
            // discarded.
            if (notifyIcon != null)
            {
                try
                {
                    notifyIcon.Visible = true;
                }
                catch{}
            }
        }
        public void Hide()
        {
            if (notifyIcon != null)
            {
                try
                {
                    notifyIcon.Visible = false;
                }
                catch { }
            }
        }

        /// <summary>
        /// Restores a minimized main window and activates it even when it was not minimized.
        /// PipeMessenger's empty-message path instead searches all open windows and acts only on a
        /// minimized one.
        /// </summary>
        public void Open()
        {
            if (Application.Current.MainWindow is MainListWindow mainListWindow)
            {
                if (WindowState.Minimized.Equals(mainListWindow.WindowState))
                {
                    mainListWindow.WindowState = WindowState.Normal;
                }
                mainListWindow.Activate();
            }
            else if (Application.Current.MainWindow is MainGridWindow mainGridWindow)
            {
                if (WindowState.Minimized.Equals(mainGridWindow.WindowState))
                {
                    mainGridWindow.WindowState = WindowState.Normal;
                }
                mainGridWindow.Activate();
            }
            else if (Application.Current.MainWindow is MainMenuWindow mainMenuWindow)
            {
                if (WindowState.Minimized.Equals(mainMenuWindow.WindowState))
                {
                    mainMenuWindow.WindowState = WindowState.Normal;
                }
                mainMenuWindow.Activate();
            }
            else
            {
                OpenMainWindow();
            }
        }
        public void Quit()
        {
            // Queued on the dispatcher so it can be called from any thread. Settings are saved
            // before the icon is disposed, which removes it from the notification area, and then
            // the application shuts down.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                LocalSettings.SaveToApplicationData();
                try
                {
                    notifyIcon.Dispose();
                }
                catch { }
                Application.Current.Shutdown();
            }));
        }
        /// <summary>
        /// Same steps as Quit, then a fresh copy of this executable is launched from the same
        /// queued delegate after Shutdown is called.
        /// </summary>
        public void Restart()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                LocalSettings.SaveToApplicationData();
                try
                {
                    notifyIcon.Dispose();
                }
                catch { }
                Application.Current.Shutdown();
                // Starts the new process by the full path of this one's executable.
                _ = System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            }));
        }
        /// <summary>
        /// Always creates a new window of the saved layout without checking for an open one; Open
        /// and the pipe path do that check first.
        /// </summary>
        public void OpenMainWindow()
        {
            int windowLayoutStyle = Settings.Default.WindowLayoutStyle;
            // The setting is an int compared with the enum values converted to int. Any value
            // matching neither LIST nor GRID falls back to MainMenuWindow.
            if (Convert.ToInt32(WindowLayoutStyle.LIST).Equals(windowLayoutStyle))
            {
                MainListWindow mainListWindow = new MainListWindow();
                mainListWindow.Show();
            }
            else if (Convert.ToInt32(WindowLayoutStyle.GRID).Equals(windowLayoutStyle))
            {
                MainGridWindow mainGridWindow = new MainGridWindow();
                mainGridWindow.Show();
            }
            else
            {
                MainMenuWindow mainMenuWindow = new MainMenuWindow();
                mainMenuWindow.Show();
            }
        }
        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static TrayHelper GetInstance()
        {
            return Instance.Value;
        }
        #endregion Method Region
    }
}
