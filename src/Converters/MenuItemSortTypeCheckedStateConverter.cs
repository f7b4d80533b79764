/*
 * Tells a sort menu item whether it is checked by comparing the bound int sort type with
 * SortType.CREATION or SortType.MODIFICATION. Which one is chosen depends on matching the
 * ConverterParameter case-insensitively against the localized CreationDate or ModificationDate
 * label, and any other label or value type gives UnsetValue.
 */
using AlvoLio.Common;
using AlvoLio.Localization;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    public class MenuItemSortTypeCheckedStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is int sortingType)
            {
                if (parameter is string label)
                {
                    if (Languages.CreationDate.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        // For example, a bound value equal to (int)SortType.CREATION returns true
                        // for the creation-date item and false for the modification-date item.
                        return sortingType == (int)SortType.CREATION;
                    }
                    else if (Languages.ModificationDate.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        return sortingType == (int)SortType.MODIFICATION;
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
