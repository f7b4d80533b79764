using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace AlvoLio.Windows;

public partial class SynchronizationWindow : Window
{
	private readonly System.Collections.ObjectModel.ObservableCollection<AlvoLio.Model.DriveViewModel> driveModelCollection = new System.Collections.ObjectModel.ObservableCollection<AlvoLio.Model.DriveViewModel>();

	public System.Collections.ObjectModel.ObservableCollection<AlvoLio.Model.DriveViewModel> DriveModelCollection => driveModelCollection;

	public SynchronizationWindow()
	{
		InitializeComponent();
		Helper.WindowHelper.ApplyStyle(this);
	}

	private void Window_Loaded(object sender, RoutedEventArgs args)
	{
		Refresh();
		ShowLastSynchronized();
	}

	/// <summary>
	/// Keeps the automatic-sync toggle, which is bound to the settings.
	/// </summary>
	private void Window_Closed(object sender, EventArgs args)
	{
		Properties.Settings.Default.Save();
	}

	/// <summary>
	/// Shows when the last synchronization completed; blank before the first.
	/// </summary>
	private void ShowLastSynchronized()
	{
		long lastSynchronized = Properties.Settings.Default.LastSynchronized;
		TextBlockLastSynchronized.Text = lastSynchronized > 0 ? Helper.DateTimeHelper.Format(lastSynchronized, "F") : string.Empty;
	}

	private void ButtonAdd_Click(object sender, RoutedEventArgs args)
	{
		AddServerWindow window = new AddServerWindow
		{
			Owner = GetWindow(sender as DependencyObject)
		};
		window.Loaded += delegate
		{
			Helper.WindowPlacementHelper.UpdateLocation(window, sender as FrameworkElement, Common.AnchorLocation.LEFT_TO_LEFT_BOTTOM_TO_TOP);
		};
		window.Unloaded += delegate
		{
			Refresh();
		};
		window.Show();
	}

	private void ButtonSynchronizeNow_Click(object sender, RoutedEventArgs args)
	{
		if (!Purchase.Premium.IsActivated() && !Purchase.Premium.IsPurchased())
		{
			Purchase.Premium.Show(sender as DependencyObject);
		}
		else
		{
			AlvoLio.Service.SynchronizationService service = AlvoLio.Service.SynchronizationService.GetService();
			if (!service.IsSynchronizing && NetworkInterface.GetIsNetworkAvailable())
			{
				// Made before the start, so that it hears the end of even a short synchronization.
				SynchronizationTaskWindow window = new SynchronizationTaskWindow
				{
					Owner = this
				};
				window.Closed += delegate
				{
					ShowLastSynchronized();
				};
				service.Start();
				window.Show();
			}
		}
	}

	private void ButtonDone_Click(object sender, RoutedEventArgs args)
	{
		Close();
	}

	public void Refresh()
	{
		driveModelCollection.Clear();
		driveModelCollection.Add(Model.DriveViewModel.Obtain(new AlvoLio.Entity.DriveEntity
		{
			Id = AlvoLio.Entity.SerializableEntity.GenerateId(),
			Type = AlvoLio.Entity.SerializableEntity.DRIVE_TYPE_GOOGLE_DRIVE,
			Url = Common.Constants.GoogleDrive,
			Icon = "GoogleDrive.svg",
			Deletable = false
		}));
		driveModelCollection.Add(Model.DriveViewModel.Obtain(new AlvoLio.Entity.DriveEntity
		{
			Id = AlvoLio.Entity.SerializableEntity.GenerateId(),
			Type = AlvoLio.Entity.SerializableEntity.DRIVE_TYPE_DROPBOX,
			Url = Common.Constants.Dropbox,
			Icon = "Dropbox.svg",
			Deletable = false
		}));
		driveModelCollection.Add(Model.DriveViewModel.Obtain(new AlvoLio.Entity.DriveEntity
		{
			Id = AlvoLio.Entity.SerializableEntity.GenerateId(),
			Type = AlvoLio.Entity.SerializableEntity.DRIVE_TYPE_ONEDRIVE,
			Url = Common.Constants.OneDrive,
			Icon = "OneDrive.svg",
			Deletable = false
		}));
		foreach (AlvoLio.Entity.DriveEntity drive in Manager.DriveManager.GetInstance().List())
		{
			drive.Type = AlvoLio.Entity.SerializableEntity.DRIVE_TYPE_WEBDAV;
			drive.Icon = "Server.svg";
			driveModelCollection.Add(Model.DriveViewModel.Obtain(drive));
		}
	}

	public List<AlvoLio.Entity.DriveEntity> ListDrives()
	{
		List<AlvoLio.Entity.DriveEntity> list = new List<AlvoLio.Entity.DriveEntity>();
		foreach (AlvoLio.Model.DriveViewModel driveModel in driveModelCollection)
		{
			list.Add(driveModel.DriveEntity);
		}
		return list;
	}

	private void MenuItemEdit_Click(object sender, RoutedEventArgs args)
	{
		if (ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) is ListView { SelectedIndex: var selectedIndex } listView && selectedIndex >= 0)
		{
			Model.DriveViewModel driveModel = listView.Items[selectedIndex] as Model.DriveViewModel;
			ListViewItem selectedViewItem = listView.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListViewItem;
			EditDavServerWindow window = new EditDavServerWindow
			{
				Owner = GetWindow(sender as DependencyObject),
				DriveModel = driveModel
			};
			window.Loaded += delegate
			{
				Helper.WindowPlacementHelper.UpdateLocation(window, selectedViewItem, Common.AnchorLocation.LEFT_TO_LEFT_BOTTOM_TO_TOP);
			};
			window.ShowDialog();
		}
	}

	private void MenuItemDelete_Click(object sender, RoutedEventArgs args)
	{
		if (ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem)) is ListView { SelectedIndex: var selectedIndex } listView && selectedIndex >= 0)
		{
			Model.DriveViewModel driveModel = listView.Items[selectedIndex] as Model.DriveViewModel;
			if (driveModelCollection.Remove(driveModel))
			{
				Manager.DriveManager.GetInstance().Delete(driveModel.DriveEntity);
			}
		}
	}

	private void ToggleButtonAutomaticallySynchronize_Checked(object sender, RoutedEventArgs args)
	{
		if (!(sender is ToggleButton toggleButton) || !toggleButton.IsChecked.HasValue || !toggleButton.IsChecked.Value)
		{
			return;
		}
		Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
		{
			if (!Purchase.Premium.IsActivated() && !Purchase.Premium.IsPurchased())
			{
				Purchase.Premium.Show(sender as DependencyObject);
				toggleButton.IsChecked = false;
			}
		});
	}

	private void ToggleButtonDrive_Checked(object sender, RoutedEventArgs args)
	{
		if (!(sender is ToggleButton toggleButton))
		{
			return;
		}
		Model.DriveViewModel driveModel = toggleButton.Tag as Model.DriveViewModel;
		AlvoLio.Entity.DriveEntity driveEntity = driveModel.DriveEntity;
		if (!toggleButton.IsChecked.HasValue || !toggleButton.IsChecked.Value)
		{
			return;
		}
		if (Common.Constants.GoogleDrive.Equals(driveEntity.Url, StringComparison.OrdinalIgnoreCase))
		{
			if (!Drive.Authorization.GoogleDriveAuthenticator.IsValid())
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				{
					if (Purchase.Premium.IsActivated() || Purchase.Premium.IsPurchased())
					{
						Drive.Authorization.GoogleDriveAuthenticator authenticator = new Drive.Authorization.GoogleDriveAuthenticator();
						ConfirmToAuthorization(toggleButton, Localization.Languages.AuthorizationPrompt, authenticator);
					}
					else
					{
						Purchase.Premium.Show(sender as DependencyObject);
						toggleButton.IsChecked = false;
					}
				});
			}
		}
		else if (Common.Constants.Dropbox.Equals(driveEntity.Url, StringComparison.OrdinalIgnoreCase))
		{
			if (!Drive.Authorization.DropboxAuthenticator.IsValid())
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				{
					if (Purchase.Premium.IsActivated() || Purchase.Premium.IsPurchased())
					{
						Drive.Authorization.DropboxAuthenticator authenticator = new Drive.Authorization.DropboxAuthenticator();
						ConfirmToAuthorization(toggleButton, Localization.Languages.AuthorizationPrompt, authenticator);
					}
					else
					{
						Purchase.Premium.Show(sender as DependencyObject);
						toggleButton.IsChecked = false;
					}
				});
			}
		}
		else if (Common.Constants.OneDrive.Equals(driveEntity.Url, StringComparison.OrdinalIgnoreCase))
		{
			if (!Drive.Authorization.OneDriveAuthenticator.IsValid())
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
				{
					if (Purchase.Premium.IsActivated() || Purchase.Premium.IsPurchased())
					{
						Drive.Authorization.OneDriveAuthenticator authenticator = new Drive.Authorization.OneDriveAuthenticator();
						ConfirmToAuthorization(toggleButton, Localization.Languages.AuthorizationPrompt, authenticator);
					}
					else
					{
						Purchase.Premium.Show(sender as DependencyObject);
						toggleButton.IsChecked = false;
					}
				});
			}
		}
		else
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
			{
				if (Purchase.Premium.IsActivated() || Purchase.Premium.IsPurchased())
				{
					driveModel.SetEnabled(enabled: true);
				}
				else
				{
					Purchase.Premium.Show(sender as DependencyObject);
					toggleButton.IsChecked = false;
				}
			});
		}
	}

	private void ToggleButtonDrive_Unchecked(object sender, RoutedEventArgs args)
	{
		if (sender is ToggleButton toggleButton)
		{
			Model.DriveViewModel driveModel = toggleButton.Tag as Model.DriveViewModel;
			AlvoLio.Entity.DriveEntity driveEntity = driveModel.DriveEntity;
			if (Common.Constants.GoogleDrive.Equals(driveEntity.Url, StringComparison.OrdinalIgnoreCase))
			{
				Drive.Authorization.GoogleDriveAuthenticator.Clear();
			}
			else if (Common.Constants.Dropbox.Equals(driveEntity.Url, StringComparison.OrdinalIgnoreCase))
			{
				Drive.Authorization.DropboxAuthenticator.Clear();
			}
			else if (Common.Constants.OneDrive.Equals(driveEntity.Url, StringComparison.OrdinalIgnoreCase))
			{
				Drive.Authorization.OneDriveAuthenticator.Clear();
			}
			else
			{
				driveModel.SetEnabled(enabled: false);
			}
		}
	}

	private void ConfirmToAuthorization(ToggleButton toggleButton, string message, AlvoLio.Network.DriveAuthenticator authenticator)
	{
		ConfirmWindow window = new ConfirmWindow
		{
			Owner = GetWindow(toggleButton),
			Message = message
		};
		window.Loaded += delegate
		{
			Helper.WindowPlacementHelper.UpdateLocation(window, toggleButton, Common.AnchorLocation.RIGHT_TO_RIGHT_BOTTOM_TO_TOP);
		};
		if (window.ShowDialog() == true)
		{
			authenticator.Start();
		}
		else
		{
			toggleButton.IsChecked = false;
		}
	}
}
