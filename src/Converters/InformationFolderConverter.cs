using AlvoLio.Entity;
using AlvoLio.Helper;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    /// <summary>
    /// Shows the "category ‧ folder" label, or Trash, for a note.
    /// </summary>
    public class InformationFolderConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is NoteEntity entity)
            {
                // Throws if the folder or category lookup inside GetFolder finds nothing.
                return InformationHelper.GetFolder(entity);
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            // One-way only; writing back is ignored.
            return DependencyProperty.UnsetValue;
        }
    }
}
