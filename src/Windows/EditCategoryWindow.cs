using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using AlvoLio.Model;

namespace AlvoLio.Windows;

public partial class EditCategoryWindow : Window
{
	private CategoryViewModel categoryModel;

	private int? color = null;

	private readonly ObservableCollection<string> colorCollection = new ObservableCollection<string>();

	private readonly string[] colors = new string[14]
	{
		"#2AA3EF", "#FF5A7C", "#57C2FB", "#8C6991", "#F8A942", "#164B5E", "#DB4D52", "#008C8C", "#F87489", "#16D6D9",
		"#E62565", "#00BEA5", "#607D8B", "#B3346C"
	};

	public event Delegates.CategoryEventHandler EditCategory;

	public ObservableCollection<string> ColorCollection => colorCollection;

	public CategoryViewModel CategoryModel
	{
		get
		{
			return categoryModel;
		}
		set
		{
			categoryModel = value;
		}
	}

	public EditCategoryWindow()
	{
		InitializeComponent();
		Helper.WindowHelper.ApplyStyle(this);
		foreach (string item in colors)
		{
			colorCollection.Add(item);
		}
	}

	private void TextBoxName_Loaded(object sender, RoutedEventArgs args)
	{
		Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
		{
			TextBoxName.Select(TextBoxName.Text.Length, 0);
		});
	}

	private void ButtonEdit_Click(object sender, RoutedEventArgs args)
	{
		string text = TextBoxName.Text;
		if (!string.IsNullOrWhiteSpace(text))
		{
			(sender as FrameworkElement).IsEnabled = false;
			try
			{
				categoryModel.EditCategory(text, color);
				this.EditCategory?.Invoke(categoryModel);
			}
			catch (Exception ex)
			{
				Debug.Logs.Print(ex);
			}
			Close();
		}
	}

	private void ButtonCancel_Click(object sender, RoutedEventArgs args)
	{
		Close();
	}

	private void ButtonChooseColor_Click(object sender, RoutedEventArgs args)
	{
		Button button = sender as Button;
		PopupCategoryColors.VerticalOffset = button.ActualHeight;
		PopupCategoryColors.IsOpen = true;
	}

	private void ButtonColor_Click(object sender, RoutedEventArgs args)
	{
		PopupCategoryColors.IsOpen = false;
		if (sender is Button { Tag: string tag } && !string.IsNullOrWhiteSpace(tag))
		{
			try
			{
				color = ColorTranslator.FromHtml(tag).ToArgb();
				BrushConverter brushConverter = new BrushConverter();
				PathColor.Fill = brushConverter.ConvertFrom(tag) as SolidColorBrush;
			}
			catch (Exception ex)
			{
				Debug.Logs.Print(ex);
			}
		}
	}
}
