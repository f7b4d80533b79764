/*
 * Shows a note's folder name, looked up by FolderId in the FolderManager singleton. Trashed or
 * deleted notes get the localized Trash label instead. A note with an unknown folder id, or any
 * non-note value, gives DependencyProperty.UnsetValue.
 */
using AlvoLio.Entity;
using AlvoLio.Localization;
using AlvoLio.Manager;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    public class FolderNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is NoteEntity note)
            {
                if (note.Trashed || note.Deleted)
                {
                    return Languages.Trash;
                }
                FolderManager manager = FolderManager.GetInstance();
                if (manager.Contains(note.FolderId))
                {
                    return manager.Get(note.FolderId).Name;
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
