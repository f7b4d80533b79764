/*
 * Produces the category name shown for a note or a folder, walking from note to folder to category
 * through the two manager singletons. Trashed or deleted notes show "?" before any lookup. An
 * unknown folder or category id, or any other value type, gives DependencyProperty.UnsetValue.
 */
using AlvoLio.Entity;
using AlvoLio.Manager;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    public class CategoryNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is NoteEntity note)
            {
                // Checked first, so a note in the trash shows "?" even when its folder and
                // category still exist.
                if (note.Trashed || note.Deleted)
                {
                    return "?";
                }
                FolderManager manager = FolderManager.GetInstance();
                if (manager.Contains(note.FolderId))
                {
                    FolderEntity folder = manager.Get(note.FolderId);
                    CategoryManager categoryManager = CategoryManager.GetInstance();
                    if (categoryManager.Contains(folder.CategoryId))
                    {
                        return categoryManager.Get(folder.CategoryId).Name;
                    }
                }
            }
            else if (value is FolderEntity folder)
            {
                // A folder skips the note step and reads its own CategoryId directly.
                CategoryManager categoryManager = CategoryManager.GetInstance();
                if (categoryManager.Contains(folder.CategoryId))
                {
                    return categoryManager.Get(folder.CategoryId).Name;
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
