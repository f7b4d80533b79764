/*
 * Picks a note's cover image path: the first of its attachments whose file exists on disk. It
 * returns UnsetValue when the note has no attachments, when none of them resolves to an existing
 * file, or when the value is not a note.
 */
using AlvoLio.Common;
using AlvoLio.Entity;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    public class NoteCoverToPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is NoteEntity note)
            {
                string attachments = note.Attachments;
                if (!string.IsNullOrWhiteSpace(attachments))
                {
                    // char.Parse requires Constants.Separator to be exactly one character; each
                    // piece is then resolved against the note by AttachmentHelper.GetAttachment.
                    string[] split = attachments.Split(char.Parse(Constants.Separator));
                    foreach (string attachment in split)
                    {
                        string path = AttachmentHelper.GetAttachment(note, attachment);
                        if (File.Exists(path))
                        {
                            return path;
                        }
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
