/*
 * WPF window utilities. They close a popup-style window when the user clicks outside it, remove
 * focus rectangles, and apply font settings from Settings to one window or to every open window.
 * They also wire the standard caption commands and show a mask on an owner menu window while a
 * child window is loaded. The focus-style handlers are registered per class for all
 * FrameworkElements, so they affect the whole application and each call adds another handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AlvoLio.Debug;
using AlvoLio.Properties;
using AlvoLio.Windows;

namespace AlvoLio.Helper
{
    public class WindowHelper
    {
        private WindowHelper()
        {
        }

        /// <summary>
        /// Capturing the mouse when the pointer leaves keeps mouse events going to the window, so a
        /// release outside its bounds still reaches the handler below and closes the window. That
        /// handler is added with handledEventsToo set to true, so it runs even if a child marked
        /// the event handled.
        /// </summary>
        public static void ListenOutside(Window window)
        {
            Mouse.AddMouseLeaveHandler(window, (sender, args) => { Mouse.Capture(window, CaptureMode.Element); });
            window.AddHandler(UIElement.PreviewMouseUpEvent,
                new MouseButtonEventHandler((sender, args) =>
                {
                    var point = args.GetPosition(window);
                    // The position is relative to the window, so anything outside 0..ActualWidth
                    // by 0..ActualHeight counts as outside.
                    if (point.X < 0 || point.X > window.ActualWidth || point.Y < 0 || point.Y > window.ActualHeight)
                        window.Close();
                }), true);
        }

        /// <summary>
        /// Clears FocusVisualStyle on every FrameworkElement in the application when it gets focus.
        /// </summary>
        public static void RemoveFocusVisualStyle()
        {
            EventManager.RegisterClassHandler(typeof(FrameworkElement), UIElement.GotFocusEvent,
                new RoutedEventHandler((sender, args) =>
                {
                    (sender as FrameworkElement).FocusVisualStyle = null;
                }), true);
        }

        /// <summary>
        /// The window argument is used only for fonts; the focus handler is application-wide, as in
        /// RemoveFocusVisualStyle.
        /// </summary>
        public static void ApplyStyle(Window window)
        {
            EventManager.RegisterClassHandler(typeof(FrameworkElement), UIElement.GotFocusEvent,
                new RoutedEventHandler((sender, args) =>
                {
                    (sender as FrameworkElement).FocusVisualStyle = null;
                }), true);
            ApplyFontFamily(window);
            ApplyFontSize(window);
        }

        /// <summary>
        /// Uses the saved family, or the system caption font when none is set or applying the saved
        /// one throws.
        /// </summary>
        public static void ApplyFontFamily(Window window)
        {
            var fontFamily = Settings.Default.FontFamily;
            try
            {
                window.FontFamily = string.IsNullOrWhiteSpace(fontFamily)
                    ? SystemFonts.CaptionFontFamily
                    : new FontFamily(fontFamily);
            }
            catch
            {
                window.FontFamily = SystemFonts.CaptionFontFamily;
            }
        }

        /// <summary>
        /// Applies to every window currently open in the application. A failure on one window is
        /// ignored so the remaining windows still get the font.
        /// </summary>
        public static void ApplyFontFamily(FontFamily fontFamily)
        {
            foreach (Window window in Application.Current.Windows)
                try
                {
                    window.FontFamily = fontFamily;
                }
                catch
                {
                    // ignored
                }
        }

        /// <summary>
        /// A stored size of zero or less counts as unset and leaves the window's size alone.
        /// </summary>
        public static void ApplyFontSize(Window window)
        {
            var fontSize = Settings.Default.FontSize;
            if (fontSize > 0)
                try
                {
                    window.FontSize = fontSize;
                }
                catch
                {
                    // ignored
                }
        }

        public static void ApplyFontSize(double fontSize)
        {
            if (fontSize > 0)
                foreach (Window window in Application.Current.Windows)
                    try
                    {
                        window.FontSize = fontSize;
                    }
                    catch
                    {
                        // ignored
                    }
        }

        /// <summary>
        /// Binds the system caption commands so that controls inside this window which raise them
        /// act on it.
        /// </summary>
        public static void BindSystemCommand(Window window)
        {
            window.CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand,
                (_, __) => { SystemCommands.CloseWindow(window); }));
            window.CommandBindings.Add(new CommandBinding(SystemCommands.MinimizeWindowCommand,
                (_, __) => { SystemCommands.MinimizeWindow(window); }));
            window.CommandBindings.Add(new CommandBinding(SystemCommands.MaximizeWindowCommand,
                (_, __) => { SystemCommands.MaximizeWindow(window); }));
            window.CommandBindings.Add(new CommandBinding(SystemCommands.RestoreWindowCommand,
                (_, __) => { SystemCommands.RestoreWindow(window); }));
            window.CommandBindings.Add(new CommandBinding(SystemCommands.ShowSystemMenuCommand,
                (sender, args) =>
                {
                    // Only a FrameworkElement source opens the menu. The point starts at the
                    // element's bottom edge and, when the window is not maximized, is offset by
                    // the window's position and border. It is then transformed from element to
                    // window coordinates and passed to ShowSystemMenu.
                    if (args.OriginalSource is FrameworkElement element)
                    {
                        var point = window.WindowState == WindowState.Maximized
                            ? new Point(0, element.ActualHeight)
                            : new Point(window.Left + window.BorderThickness.Left,
                                element.ActualHeight + window.Top + window.BorderThickness.Top);
                        point = element.TransformToAncestor(window).Transform(point);
                        SystemCommands.ShowSystemMenu(window, point);
                    }
                }));
        }

        /// <summary>
        /// Ties the owner's mask to this window's lifetime: it is shown on Loaded and hidden on
        /// Unloaded. Owner is read when each event fires, so it must be set before Loaded.
        /// </summary>
        public static void UseMask(Window window)
        {
            window.Loaded += (sender, args) => { ShowMask(window.Owner); };
            window.Unloaded += (sender, args) => { HideMask(window.Owner); };
        }

        /// <summary>
        /// Acts only when the window is a MainMenuWindow whose first visual child is a Border with
        /// an element named Mask in its name scope. Any other window, including null, is left
        /// alone.
        /// </summary>
        public static void ShowMask(Window window)
        {
            if (window is MainMenuWindow menu && VisualTreeHelper.GetChild(menu, 0) is Border border &&
                border.FindName("Mask") is FrameworkElement element)
                element.Visibility = Visibility.Visible;
        }

        public static void HideMask(Window window)
        {
            if (window is MainMenuWindow menu && VisualTreeHelper.GetChild(menu, 0) is Border border &&
                border.FindName("Mask") is FrameworkElement element)
                element.Visibility = Visibility.Collapsed;
        }
    }
}
