using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Media;

namespace AlvoLio.Helper
{
    /// <summary>
    /// Static helpers for walking the visual tree and for locating and clicking controls.
    /// </summary>
    public class ControlHelper
    {
        /// <summary>
        /// Finds the visual child.
        /// </summary>
        /// <typeparam name="ChildItem">The type of the child item.</typeparam>
        /// <param name="dependencyObject">The dependencyObject.</param>
        /// <returns></returns>
        public static ChildItem FindVisualChild<ChildItem>(DependencyObject dependencyObject) where ChildItem : DependencyObject
        {
            // Follows only the first child at each level. It throws when a node has no children
            // before a match is found, so the result must exist somewhere along that first-child
            // chain.
            DependencyObject child = VisualTreeHelper.GetChild(dependencyObject, 0);
            ChildItem item = child as ChildItem;
            if (null != item)
            {
                return item;
            }

            return FindVisualChild<ChildItem>(child);
        }

        /// <summary>
        /// Gets the children count.
        /// </summary>
        /// <param name="dependency">The dependency.</param>
        /// <returns></returns>
        public static int GetChildrenCount(DependencyObject dependency)
        {
            return VisualTreeHelper.GetChildrenCount(dependency);
        }

        /// <summary>
        /// Gets the absolute placement.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="relativeToScreen">if set to <c>true</c> [relative to screen].</param>
        /// <returns></returns>
        public static Rect GetAbsolutePlacement(FrameworkElement element, bool relativeToScreen = false)
        {
            var absolutePos = element.PointToScreen(new Point(0, 0));
            if (relativeToScreen)
            {
                return new Rect(absolutePos.X, absolutePos.Y, element.ActualWidth, element.ActualHeight);
            }
            // Without relativeToScreen the rectangle is relative to the main window's client
            // origin. This requires Application.Current.MainWindow to be set.
            var posMW = Application.Current.MainWindow.PointToScreen(new Point(0, 0));
            absolutePos = new Point(absolutePos.X - posMW.X, absolutePos.Y - posMW.Y);
            return new Rect(absolutePos.X, absolutePos.Y, element.ActualWidth, element.ActualHeight);
        }

        /// <summary>
        /// Performs the click.
        /// </summary>
        /// <param name="button">The button.</param>
        public static void PerformClick(Button button)
        {
            var peer = new ButtonAutomationPeer(button);
            var invokeProvider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            // Invokes the button through UI Automation, so its Click handler and Command run as if
            // the user had pressed it.
            invokeProvider.Invoke();
        }
    }
}
