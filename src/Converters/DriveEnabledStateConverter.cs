/*
 * Decides whether a drive entry shows as enabled. For Google Drive, Dropbox and OneDrive the
 * answer is whether that service's authenticator reports a valid authorization, and the stored
 * flag is ignored. Any other drive type uses its own Enabled property, and non-drive values give
 * UnsetValue.
 */
using AlvoLio.Drive.Authorization;
using AlvoLio.Entity;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AlvoLio.Converters
{
    public class DriveEnabledStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            if (value is DriveEntity drive)
            {
                if (SerializableEntity.DRIVE_TYPE_GOOGLE_DRIVE == drive.Type)
                {
                    return GoogleDriveAuthenticator.IsValid();
                }
                else if (SerializableEntity.DRIVE_TYPE_DROPBOX == drive.Type)
                {
                    return DropboxAuthenticator.IsValid();
                }
                else if (SerializableEntity.DRIVE_TYPE_ONEDRIVE == drive.Type)
                {
                    return OneDriveAuthenticator.IsValid();
                }
                // Reached only for drive types that match none of the three constants.
                return drive.Enabled;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo cultureInfo)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
