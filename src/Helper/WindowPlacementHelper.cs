/*
 * Places a window beside an anchor element according to an AnchorLocation value. The element's
 * top-left on screen comes from PointFromScreen of the screen origin, made positive with Math.Abs.
 * Each branch then offsets the window's Left and Top by the element's or the window's actual size.
 * Each name gives a window edge, then the element edge it lines up with: LEFT_TO_RIGHT puts the
 * window's left edge at the element's right edge, and BOTTOM_TO_TOP puts the window's bottom at
 * the element's top.
 */
using AlvoLio.Common;
using System;
using System.Windows;

namespace AlvoLio.Helper
{
    public class WindowPlacementHelper
    {
        /// <summary>
        /// Updates the location.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="element">The element.</param>
        /// <param name="location">The location.</param>
        public static void UpdateLocation(Window window,FrameworkElement element, AnchorLocation location)
        {
            // Manual startup location is set first, so the Left and Top assigned below are used
            // instead of a computed startup position.
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            // Converting the screen origin into element coordinates gives minus the element's
            // screen position. An element at screen (300, 200) yields (-300, -200), and Math.Abs
            // recovers 300 and 200.
            Point position = element.PointFromScreen(new Point(0, 0));
            if (AnchorLocation.LEFT_TO_LEFT_TOP_TO_TOP == location)
            {
                window.Left = Math.Abs(position.X);
                window.Top = Math.Abs(position.Y);
            }
            else if (AnchorLocation.LEFT_TO_LEFT_TOP_TO_BOTTOM == location)
            {
                window.Left = Math.Abs(position.X);
                window.Top = Math.Abs(position.Y) + element.ActualHeight;
            }
            else if (AnchorLocation.LEFT_TO_LEFT_BOTTOM_TO_TOP == location)
            {
                window.Left = Math.Abs(position.X);
                // Branches that subtract the window's ActualHeight or ActualWidth need the window
                // already laid out. Before that, those sizes are 0 and the window lands on the
                // element's edge instead.
                window.Top = Math.Abs(position.Y) - window.ActualHeight;
            }
            else if (AnchorLocation.LEFT_TO_LEFT_BOTTOM_TO_BOTTOM == location)
            {
                window.Left = Math.Abs(position.X);
                window.Top = Math.Abs(position.Y) - window.ActualHeight + element.ActualHeight;
            }
            else if (AnchorLocation.LEFT_TO_RIGHT_TOP_TO_TOP == location)
            {
                window.Left = Math.Abs(position.X) + element.ActualWidth;
                window.Top = Math.Abs(position.Y);
            }
            else if (AnchorLocation.LEFT_TO_RIGHT_TOP_TO_BOTTOM == location)
            {
                window.Left = Math.Abs(position.X) + element.ActualWidth;
                window.Top = Math.Abs(position.Y) + element.ActualHeight;
            }
            else if (AnchorLocation.LEFT_TO_RIGHT_BOTTOM_TO_TOP == location)
            {
                window.Left = Math.Abs(position.X) + element.ActualWidth;
                window.Top = Math.Abs(position.Y) - window.ActualHeight;
            }
            else if (AnchorLocation.LEFT_TO_RIGHT_BOTTOM_TO_BOTTOM == location)
            {
                window.Left = Math.Abs(position.X) + element.ActualWidth;
                window.Top = Math.Abs(position.Y) - window.ActualHeight + element.ActualHeight;
            }
            else if (AnchorLocation.RIGHT_TO_LEFT_TOP_TO_TOP == location)
            {
                window.Left = Math.Abs(position.X) - window.ActualWidth;
                window.Top = Math.Abs(position.Y);
            }
            else if (AnchorLocation.RIGHT_TO_LEFT_TOP_TO_BOTTOM == location)
            {
                window.Left = Math.Abs(position.X) - window.ActualWidth;
                window.Top = Math.Abs(position.Y) + element.ActualHeight;
            }
            else if (AnchorLocation.RIGHT_TO_RIGHT_TOP_TO_BOTTOM == location)
            {
                // Example: an element at x 300 that is 120 wide, with a window 200 wide, gives
                // Left = 300 - 200 + 120 = 220, so both right edges sit at 420.
                window.Left = Math.Abs(position.X) - window.ActualWidth + element.ActualWidth;
                window.Top = Math.Abs(position.Y) + element.ActualHeight;
            }
            else if (AnchorLocation.RIGHT_TO_RIGHT_BOTTOM_TO_TOP == location)
            {
                window.Left = Math.Abs(position.X) - window.ActualWidth + element.ActualWidth;
                window.Top = Math.Abs(position.Y) - window.ActualHeight;
            }
            else if (AnchorLocation.CENTER_TO_BOTTOM == location)
            {
                // Centers the window horizontally on the element: with x 300, an element 120 wide
                // and a window 200 wide, Left = 300 + (120 - 200) / 2 = 260. Top lines up the
                // bottoms. A location matched by no branch leaves Left and Top unchanged.
                window.Left = Math.Abs(position.X) + (element.ActualWidth - window.ActualWidth) / 2;
                window.Top = Math.Abs(position.Y) - window.ActualHeight + element.ActualHeight;
            }
        }
    }
}
