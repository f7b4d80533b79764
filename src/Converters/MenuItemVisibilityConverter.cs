/*
 * Shows or hides each entry of a note's context menu. The ConverterParameter names the entry and
 * is matched case-insensitively against localized labels, so it must carry the current language's
 * text; an unmatched label or a non-note value gives UnsetValue. Visibility depends only on the
 * note's Trashed flag, and for pinning also on Pinned, while Deleted plays no part. A trashed note
 * therefore offers only Move and Delete, and an untrashed one offers everything except Delete.
 */
using AlvoLio.Entity;
using AlvoLio.Localization;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    public class MenuItemVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is NoteEntity note)
            {
                if (parameter is string label)
                {
                    if (Languages.Pin.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        // Pin and Unpin exclude each other: an untrashed unpinned note shows Pin,
                        // an untrashed pinned note shows Unpin, and a trashed note shows neither.
                        return note.Trashed ? Visibility.Collapsed : note.Pinned ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (Languages.Unpin.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        return note.Trashed ? Visibility.Collapsed : note.Pinned ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else if (Languages.Duplicate.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        return note.Trashed ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (Languages.Copy.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        return note.Trashed ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (Languages.Move.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        // Move is the only entry visible in every state, so a trashed note can
                        // still be moved out.
                        return Visibility.Visible;
                    }
                    else if (Languages.Print.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        return note.Trashed ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (Languages.Import.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        return note.Trashed ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (Languages.Export.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        return note.Trashed ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (Languages.MoveToTrash.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        return note.Trashed ? Visibility.Collapsed : Visibility.Visible;
                    }
                    else if (Languages.Delete.Equals(label, StringComparison.OrdinalIgnoreCase))
                    {
                        // Delete is the reverse of the others: it is visible only for trashed
                        // notes, so permanent deletion is offered only from the trash.
                        return note.Trashed ? Visibility.Visible : Visibility.Collapsed;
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
