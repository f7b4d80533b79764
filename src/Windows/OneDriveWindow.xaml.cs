/*
 * Lists files from a drive accessor in a bindable collection. Load starts a background task that
 * initializes the accessor and adds each listed item under lockObject. Collection synchronization,
 * registered with that same lock, lets WPF bindings read the collection while the worker thread
 * adds to it.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Graph;

using AlvoLio.Debug;
using AlvoLio.Drive;
using AlvoLio.Helper;

namespace AlvoLio.Windows
{
    public partial class OneDriveWindow : Window
    {
        private readonly object lockObject = new object();
        private readonly ObservableCollection<DriveFileItem<DriveItem>> driveFileCollection = new ObservableCollection<DriveFileItem<DriveItem>>();

        public OneDriveWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
            // Must be registered before any background thread adds items, and it uses the same
            // lock as Load.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(driveFileCollection, lockObject);
        }

        public ObservableCollection<DriveFileItem<DriveItem>> DriveFileCollection
        {
            get { return driveFileCollection; }
        }

        public void Load(DriveAccessor<DriveItem> accessor)
        {
            // Returns at once. An exception is logged, and any items already added stay in the
            // list.
            Task.Run(() =>
            {
                try
                {
                    accessor.Initialize();

                    foreach (var driveFileItem in accessor.ListSynchronizedFolder())
                    {
                        lock (lockObject)
                        {
                            driveFileCollection.Add(driveFileItem);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
            });
        }

        private void Window_Loaded(object sender, RoutedEventArgs args)
        {
        }
    }
}
