/*
 * Resolves the color of the category that a note, folder or category belongs to, for WPF bindings.
 * A note is followed through FolderManager to its folder, and the folder through CategoryManager
 * to its category, whose color comes from CategoryManager.GetColor. Every lookup along the way is
 * guarded by Contains, so a dangling folder or category id gives DependencyProperty.UnsetValue and
 * the binding uses its fallback value.
 */
using AlvoLio.Entity;
using AlvoLio.Manager;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    public class CategoryColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is NoteEntity note)
            {
                FolderManager manager = FolderManager.GetInstance();
                // A note whose FolderId is unknown to FolderManager falls through to UnsetValue
                // instead of throwing.
                if (manager.Contains(note.FolderId))
                {
                    FolderEntity folder = manager.Get(note.FolderId);
                    CategoryManager categoryManager = CategoryManager.GetInstance();
                    if (categoryManager.Contains(folder.CategoryId))
                    {
                        CategoryEntity category = categoryManager.Get(folder.CategoryId);
                        return categoryManager.GetColor(category);
                    }
                }
            }
            else if (value is FolderEntity folder)
            {
                CategoryManager categoryManager = CategoryManager.GetInstance();
                if (categoryManager.Contains(folder.CategoryId))
                {
                    CategoryEntity category = categoryManager.Get(folder.CategoryId);
                    return categoryManager.GetColor(category);
                }
            }
            else if (value is CategoryEntity category)
            {
                // A category given directly goes to GetColor without a Contains check.
                return CategoryManager.GetInstance().GetColor(category);
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Conversion runs one way only; UnsetValue leaves the source untouched.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
