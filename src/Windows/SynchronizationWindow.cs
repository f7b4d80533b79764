using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;

namespace AlvoLio.Windows;

public class SynchronizationWindow : Window, IComponentConnector, IStyleConnector
{
	internal ToggleButton ToggleButtonAutomaticallySynchronize;

	internal TextBlock TextBlockLastSynchronized;

	internal ListView ListViewDrives;

	internal Button ButtonAdd;

	internal Button ButtonSynchronize;

	internal Button ButtonDone;

	private bool _contentLoaded;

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
	}

	private void ButtonAdd_Click(object sender, RoutedEventArgs args)
	{
		AddServerWindow window = new AddServerWindow
		{
			Owner = GetWindow(sender as DependencyObject)
		};
		window.Loaded += delegate
		{
			Helper.WindowPlacementHelper.UpdateLoaction(window, sender as FrameworkElement, Common.AnchorLocation.LEFT_TO_LEFT_BOTTOM_TO_TOP);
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
				service.Start();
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
			Type = 1,
			Url = Common.Constants.GoogleDrive,
			Icon = "GoogleDrive.svg",
			Deletable = false
		}));
		driveModelCollection.Add(Model.DriveViewModel.Obtain(new AlvoLio.Entity.DriveEntity
		{
			Id = AlvoLio.Entity.SerializableEntity.GenerateId(),
			Type = 2,
			Url = Common.Constants.Dropbox,
			Icon = "Dropbox.svg",
			Deletable = false
		}));
		driveModelCollection.Add(Model.DriveViewModel.Obtain(new AlvoLio.Entity.DriveEntity
		{
			Id = AlvoLio.Entity.SerializableEntity.GenerateId(),
			Type = 3,
			Url = Common.Constants.OneDrive,
			Icon = "OneDrive.svg",
			Deletable = false
		}));
		foreach (AlvoLio.Entity.DriveEntity drive in Manager.DriveManager.GetInstance().List())
		{
			drive.Type = 0;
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
				Helper.WindowPlacementHelper.UpdateLoaction(window, selectedViewItem, Common.AnchorLocation.LEFT_TO_LEFT_BOTTOM_TO_TOP);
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
			Helper.WindowPlacementHelper.UpdateLoaction(window, toggleButton, Common.AnchorLocation.RIGHT_TO_RIGHT_BOTTOM_TO_TOP);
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

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public void InitializeComponent()
	{
		if (!_contentLoaded)
		{
			_contentLoaded = true;
			Uri resourceLocator = new Uri("/AlvoLio;component/windows/synchronizationwindow.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 1:
			((SynchronizationWindow)target).Loaded += Window_Loaded;
			break;
		case 2:
			ToggleButtonAutomaticallySynchronize = (ToggleButton)target;
			ToggleButtonAutomaticallySynchronize.Checked += ToggleButtonAutomaticallySynchronize_Checked;
			break;
		case 3:
			TextBlockLastSynchronized = (TextBlock)target;
			break;
		case 4:
			ListViewDrives = (ListView)target;
			break;
		case 6:
			((MenuItem)target).Click += MenuItemEdit_Click;
			break;
		case 7:
			((MenuItem)target).Click += MenuItemDelete_Click;
			break;
		case 8:
			ButtonAdd = (Button)target;
			ButtonAdd.Click += ButtonAdd_Click;
			break;
		case 9:
			ButtonSynchronize = (Button)target;
			ButtonSynchronize.Click += ButtonSynchronizeNow_Click;
			break;
		case 10:
			ButtonDone = (Button)target;
			ButtonDone.Click += ButtonDone_Click;
			break;
		default:
			_contentLoaded = true;
			break;
		}
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
	{
		if (connectionId == 5)
		{
			((ToggleButton)target).Checked += ToggleButtonDrive_Checked;
			((ToggleButton)target).Unchecked += ToggleButtonDrive_Unchecked;
		}
	}
}
