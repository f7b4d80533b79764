/*
 * Starts the WPF program as a single instance per Windows user name, logs unhandled exceptions,
 * and runs the startup sequence in OnStartup. Main builds the application and loads its XAML
 * resources before Run, so Initialize can find the implicit Window style. A later launch finds the
 * named mutex held, passes its arguments through PipeMessenger and exits. The first instance loads
 * settings, theme, culture, workspace and database, and shows the tray. It then turns file
 * arguments into notes, or opens the lock window or a main window. OnExit saves the local
 * settings.
 */
using AlvoLio.Common;
using AlvoLio.Database;
using AlvoLio.Debug;
using AlvoLio.Export;
using AlvoLio.Localization;
using AlvoLio.Manager;
using AlvoLio.Properties;
using AlvoLio.Purchase;
using AlvoLio.Storage;
using AlvoLio.Tray;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace AlvoLio
{
    public partial class CustomApplication : Application
    {
        /// <summary>
        /// Named only by the user name, so one instance is allowed per user name. initiallyOwned
        /// asks for ownership when the static field is built, and Initialize checks the result with
        /// a zero-timeout WaitOne.
        /// </summary>
        private static readonly Mutex mutex = new Mutex(true, Environment.UserName);

        public CustomApplication()
        {
            // Handled is left false, so after logging, the dispatcher exception still ends the
            // program as WPF does by default.
            Current.DispatcherUnhandledException += delegate (object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
            {
                Logs.Save(args.Exception);
            };
            AppDomain.CurrentDomain.UnhandledException += delegate (object sender, UnhandledExceptionEventArgs args)
            {
                // ExceptionObject is typed as object and need not derive from Exception; such
                // objects are not logged.
                if (args.ExceptionObject is Exception exception)
                {
                    Logs.Save(exception);
                }
            };
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += delegate
            {
            };
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += delegate
            {
            };
        }

        public void SetNetwork()
        {
            NetworkChange.NetworkAvailabilityChanged += delegate (object sender, NetworkAvailabilityEventArgs args)
            {
            };
        }

        public void SetFontFamily()
        {
            string fontFamily = Settings.Default.FontFamily;
            // An empty setting falls back to the system caption font. OverrideMetadata may be
            // applied only once per property and type, so calling this method a second time in one
            // process throws.
            FontFamily family = (string.IsNullOrEmpty(fontFamily) ? SystemFonts.CaptionFontFamily : new FontFamily(fontFamily));
            TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(family));
            TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(family));
            // Controls are neither TextElement nor TextBlock subclasses, so the overrides above do
            // not reach them; only TextBoxBase, and for size also ButtonBase, are covered here.
            Control.FontFamilyProperty.OverrideMetadata(typeof(TextBoxBase), new FrameworkPropertyMetadata(family));
            double fontSize = Settings.Default.FontSize;
            // A size of zero or less keeps the WPF defaults: 0 leaves all four sizes untouched,
            // while 14 sets each of them to 14.
            if (fontSize > 0.0)
            {
                TextElement.FontSizeProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(fontSize));
                TextBlock.FontSizeProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(fontSize));
                Control.FontSizeProperty.OverrideMetadata(typeof(TextBoxBase), new FrameworkPropertyMetadata(fontSize));
                Control.FontSizeProperty.OverrideMetadata(typeof(ButtonBase), new FrameworkPropertyMetadata(fontSize));
            }
        }

        private void IsAdministrator()
        {
            // The result is only logged, as one of two fixed messages.
            if (new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
            {
                Logs.Print("IsAdministrator");
            }
            else
            {
                Logs.Print("NotAdministrator");
            }
        }

        protected override void OnExit(ExitEventArgs args)
        {
            // Any end of the program keeps the settings, as the tray's Quit does.
            LocalSettings.SaveToApplicationData();
        }

        protected override void OnLoadCompleted(System.Windows.Navigation.NavigationEventArgs args)
        {
        }

        protected override void OnNavigated(System.Windows.Navigation.NavigationEventArgs args)
        {
        }

        protected override void OnFragmentNavigation(System.Windows.Navigation.FragmentNavigationEventArgs args)
        {
        }

        private void Application_Activated(object sender, EventArgs args)
        {
        }

        private void Application_Deactivated(object sender, EventArgs args)
        {
        }

        private void Application_Exit(object sender, ExitEventArgs args)
        {
        }

        private void InitializeDatabase()
        {
            // A failing Initialize is logged and startup goes on; the three managers are reset
            // either way.
            DatabaseHelper instance = DatabaseHelper.GetInstance();
            try
            {
                instance.Initialize();
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
            CategoryManager.GetInstance().Reset();
            FolderManager.GetInstance().Reset();
            DriveManager.GetInstance().Reset();
        }

        public void SetCulture()
        {
            void Culture(System.Globalization.CultureInfo cultureInfo)
            {
                // The defaults cover threads created afterwards, while the two lines below change
                // the startup thread that is already running.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = cultureInfo;
            }
            try
            {
                string currentLanguage = Settings.Default.CurrentLanguage;
                // An empty or blank setting leaves the system culture as it is.
                if (string.IsNullOrWhiteSpace(currentLanguage))
                {
                    return;
                }
                // Parsing ignores case, so "deutsch" matches DEUTSCH. A parsed value not handled
                // by the branches below sets no culture.
                if (!Enum.TryParse<LanguageName>(currentLanguage, ignoreCase: true, out var result))
                {
                    // A value that names no LanguageName is replaced by the system-default marker,
                    // and the culture stays unchanged for this run.
                    Settings.Default.CurrentLanguage = Languages.SystemDefault;
                }
                else if (LanguageName.DEUTSCH == result)
                {
                    Culture(new System.Globalization.CultureInfo("de-DE"));
                }
                else if (LanguageName.ESPAÑOL == result)
                {
                    Culture(new System.Globalization.CultureInfo("es-ES"));
                }
                else if (LanguageName.ENGLISH == result)
                {
                    Culture(new System.Globalization.CultureInfo("en-US"));
                }
                else if (LanguageName.日本語 == result)
                {
                    Culture(new System.Globalization.CultureInfo("ja-JP"));
                }
                else if (LanguageName.中文 == result)
                {
                    Culture(new System.Globalization.CultureInfo("zh-CN"));
                }
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
        }

        private void Initialize(StartupEventArgs args)
        {
            // With a zero timeout WaitOne returns at once. It is true when this process got the
            // mutex at construction and false when another process with the same user name holds
            // it.
            if (!mutex.WaitOne(TimeSpan.Zero, exitContext: true))
            {
                string[] arguments = args.Args;
                if (arguments != null && arguments.Length != 0)
                {
                    // The running instance gets the arguments, or a newline when there are none.
                    // Environment.Exit ends the process, so the return below is never reached.
                    PipeMessenger.Send(arguments);
                }
                else
                {
                    PipeMessenger.Send(Environment.NewLine);
                }
                Environment.Exit(Environment.ExitCode);
                return;
            }
            // Implicit styles match only the exact type, so derived window classes would not pick
            // up the Window style from the resources; making it Window's default Style applies it
            // to every window. FindResource throws if the resource is absent, and OnStartup's
            // catch turns that into an exit.
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata
            {
                DefaultValue = FindResource(typeof(Window))
            });
            // Window style, settings, theme and culture are all in place before any window is
            // opened through StartupUri.
            LocalSettings.LoadFromApplicationData();
            Manager.ThemeManager.Apply();
            SetCulture();
            DirectoryHelper.ResetWorkspace();
            InitializeDatabase();
            // With the automatic-sync setting on, a synchronization starts with the program.
            if (Settings.Default.AutomaticallySynchronize && (Premium.IsActivated() || Premium.IsPurchased()) && NetworkInterface.GetIsNetworkAvailable())
            {
                // Besides the setting, this needs a premium activation or purchase and an
                // available network; if any is missing, no sync starts here.
                Service.SynchronizationService.GetService().Start();
            }
            TrayHelper trayHelper = TrayHelper.GetInstance();
            // The tray is initialized and shown on every path of a first instance, including the
            // lock and file-argument cases.
            trayHelper.Initialize();
            trayHelper.Show();
            // When arguments are present no StartupUri is set, so no main window opens and only
            // the notes created below appear.
            string[] paths = args.Args;
            if (paths != null && paths.Length != 0)
            {
                foreach (string path in paths)
                {
                    if (File.Exists(path))
                    {
                        // Files are read off the UI thread. The continuation runs only after a
                        // successful read, so task.Result does not throw there, and BeginInvoke
                        // moves note creation back to the dispatcher. A failed read yields no
                        // note.
                        _ = Task.Run(() => TextGenerator.GetWithCharsetDetector(path)).ContinueWith(delegate (Task<string> task)
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)delegate
                            {
                                trayHelper.CreateNoteWithText(task.Result);
                            });
                        }, TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled);
                    }
                    else if (path.Equals(Languages.CreateQuickNote, StringComparison.OrdinalIgnoreCase))
                    {
                        // An argument equal to Languages.CreateQuickNote, ignoring case, opens an
                        // empty note; any other argument that is not an existing file is ignored.
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)delegate
                        {
                            trayHelper.CreateNoteWithText(string.Empty);
                        });
                    }
                }
            }
            else if (string.IsNullOrWhiteSpace(Settings.Default.Password))
            {
                // With autoClose the splash closes itself once the application has loaded.
                SplashScreen splashScreen = new SplashScreen("Resources/Icons/Splash.png");
                splashScreen.Show(autoClose: true);
                int windowLayoutStyle = Settings.Default.WindowLayoutStyle;
                // The stored int is compared with the enum values; any number other than LIST or
                // GRID opens the menu window.
                if (Convert.ToInt32(WindowLayoutStyle.LIST) == windowLayoutStyle)
                {
                    StartupUri = new Uri("Windows/MainListWindow.xaml", UriKind.Relative);
                }
                else if (Convert.ToInt32(WindowLayoutStyle.GRID) == windowLayoutStyle)
                {
                    StartupUri = new Uri("Windows/MainGridWindow.xaml", UriKind.Relative);
                }
                else
                {
                    StartupUri = new Uri("Windows/MainMenuWindow.xaml", UriKind.Relative);
                }
            }
            else
            {
                // A non-blank password opens the lock window instead of any main window.
                StartupUri = new Uri("Windows/LockWindow.xaml", UriKind.Relative);
            }
            // Only the first instance reaches this; it pairs with the Send calls that a later
            // launch makes.
            PipeMessenger.Wait();
        }

        protected override void OnStartup(StartupEventArgs args)
        {
            try
            {
                // Any exception during startup is logged and ends the process, so no
                // half-initialized instance stays running.
                Initialize(args);
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
                Environment.Exit(Environment.ExitCode);
            }
            // Preload runs on the thread pool after Initialize returns, so it does not delay
            // startup. A later instance never gets here because Initialize exits the process.
            Task.Run(delegate
            {
                MicrosoftStoreHelper.GetInstance().Preload();
            });
        }

        /// <summary>
        /// WPF requires its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            CustomApplication customApplication = new CustomApplication();
            // Loads the App.xaml resources before Run raises startup; the FindResource call in
            // Initialize depends on them.
            customApplication.InitializeComponent();
            customApplication.Run();
        }
    }
}
