using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using AlvoLio.Model;

namespace AlvoLio.Windows;

public partial class SynchronizationTaskWindow : Window
{
	private readonly ObservableCollection<SynchronizationTaskViewModel> itemCollection = new ObservableCollection<SynchronizationTaskViewModel>();

	public ObservableCollection<SynchronizationTaskViewModel> ItemCollection => itemCollection;

	public SynchronizationTaskWindow()
	{
		InitializeComponent();
		Helper.WindowHelper.ApplyStyle(this);
		Service.SynchronizationService service = Service.SynchronizationService.GetService();
		service.SynchronizationStarted += delegate
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
			{
				ButtonRetry.Visibility = Visibility.Hidden;
			});
		};
		service.SynchronizationCompleted += delegate
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
			{
				int failed = 0;
				foreach (SynchronizationTaskViewModel item in itemCollection)
				{
					if (Drive.SynchronizationTask.STATE_FAILED == item.SynchronizationTask.State)
					{
						failed++;
					}
				}
				if (failed > 0)
				{
					ButtonRetry.Visibility = Visibility.Visible;
					ListViewTasks.Items.Refresh();
				}
				else
				{
					Close();
				}
			});
		};
		service.SynchronizationTaskItemBegin += delegate(Drive.SynchronizationTask task)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
			{
				if (itemCollection.Count == 0)
				{
					foreach (Drive.SynchronizationTask listedTask in service.GetTaskList())
					{
						itemCollection.Add(SynchronizationTaskViewModel.Obtain(listedTask));
					}
				}
				foreach (SynchronizationTaskViewModel item in itemCollection)
				{
					if (item.SynchronizationTask == task)
					{
						item.Refresh();
					}
				}
			});
		};
		service.SynchronizationTaskItemEnd += delegate(Drive.SynchronizationTask task)
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
			{
				if (itemCollection.Count == 0)
				{
					foreach (Drive.SynchronizationTask listedTask in service.GetTaskList())
					{
						itemCollection.Add(SynchronizationTaskViewModel.Obtain(listedTask));
					}
				}
				foreach (SynchronizationTaskViewModel item in itemCollection)
				{
					if (item.SynchronizationTask == task)
					{
						item.Refresh();
					}
				}
			});
		};
	}

	private void Window_Loaded(object sender, RoutedEventArgs args)
	{
		// The first task event may have filled the list already.
		if (itemCollection.Count == 0)
		{
			foreach (Drive.SynchronizationTask task in Service.SynchronizationService.GetService().GetTaskList())
			{
				itemCollection.Add(SynchronizationTaskViewModel.Obtain(task));
			}
		}
	}

	private void Window_Unloaded(object sender, RoutedEventArgs args)
	{
		itemCollection.Clear();
	}

	private void ButtonSynchronizationTask_Click(object sender, RoutedEventArgs args)
	{
		if (sender is Button { Tag: SynchronizationTaskViewModel task })
		{
		}
	}

	private void ButtonRetry_Click(object sender, RoutedEventArgs args)
	{
		if (sender is Button button)
		{
			button.Visibility = Visibility.Hidden;
		}
		itemCollection.Clear();
		AlvoLio.Service.SynchronizationService.GetService().Retry();
	}

	private void ButtonStop_Click(object sender, RoutedEventArgs args)
	{
		if (sender is Button button)
		{
			button.IsEnabled = false;
		}
		Service.SynchronizationService service = Service.SynchronizationService.GetService();
		if (service.IsSynchronizing)
		{
			service.Stop();
		}
	}
}
