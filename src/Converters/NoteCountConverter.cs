/*
 * Shows how many notes a folder holds by calling InformationAccessor.GetNoteCount each time the
 * binding evaluates; any non-folder value gives UnsetValue.
 */
using AlvoLio.Accessor;
using AlvoLio.Entity;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    public class NoteCountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is FolderEntity folder)
            {
                return InformationAccessor.GetNoteCount(folder);
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// The count is display-only, so nothing is converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
