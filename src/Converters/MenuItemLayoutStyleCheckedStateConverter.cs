/*
 * Tells a layout menu item whether it is checked. The bound value is the current layout style as
 * an int, and the ConverterParameter is the item's label. The label is compared case-insensitively
 * with the localized List, Timeline and TimelineList texts, so it must be given in the current
 * language; an unmatched label or a non-int value gives UnsetValue.
 */
using AlvoLio.Common;
using AlvoLio.Localization;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    public class MenuItemLayoutStyleCheckedStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is int layoutStyle)
            {
                if (parameter is string label)
                {
                    if (Languages.List.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        // System is spelled out because, inside this class, the bare name Convert
                        // would resolve to the Convert method.
                        return layoutStyle == System.Convert.ToInt32(ItemLayoutStyle.LIST);
                    }
                    else if (Languages.Timeline.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        return layoutStyle == System.Convert.ToInt32(ItemLayoutStyle.TIMELINE);
                    }
                    else if (Languages.TimelineList.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        return layoutStyle == System.Convert.ToInt32(ItemLayoutStyle.TIMELINE_LIST);
                    }
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
