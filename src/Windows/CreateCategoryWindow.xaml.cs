/*
 * Collects a name and a color for a new category, stores it through the category manager, and
 * hands a view model for it to the CreateCategory listeners before closing. The colors offered in
 * a popup come from a fixed array of HTML hex strings. Picking one stores the string in Color and
 * refreshes the preview shape's fill. The string is converted to an ARGB integer only when the
 * category is created.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using AlvoLio.Delegates;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Manager;
using AlvoLio.Model;
using TextBox = System.Windows.Controls.TextBox;

namespace AlvoLio.Windows
{
    public partial class CreateCategoryWindow : Window
    {
        public event CategoryEventHandler CreateCategory;

        public CreateCategoryWindow()
        {
            InitializeComponent();

            WindowHelper.ApplyStyle(this);

            foreach (string item in colors) { 
                colorCollection.Add(item);
            }
        }

        private readonly ObservableCollection<string> colorCollection = new ObservableCollection<string>();
        /// <summary>
        /// Each entry must parse with ColorTranslator.FromHtml, because the chosen string is
        /// converted that way on create.
        /// </summary>
        private readonly string[] colors = { "#38B0EB", "#FF5A7C", "#57C2FB", "#8C6991", "#F8A942", "#164B5E", "#DB4D52", "#008C8C", "#F87489", "#16D6D9", "#E62565", "#00C5AA", "#607D8B", "#B3346C" };

        public ObservableCollection<string> ColorCollection
        {
            get
            {
                return colorCollection;
            }
        }

        /// <summary>
        /// Starts as the first palette entry, so a category created without opening the popup still
        /// gets a valid color.
        /// </summary>
        private string color = "#38B0EB";

        public string Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        private void ButtonCreate_Click(object sender, RoutedEventArgs args)
        {
            string name = TextBoxName.Text;
            // Blank or whitespace-only names are ignored and the window stays open.
            if (!string.IsNullOrWhiteSpace(name))
            {
                (sender as FrameworkElement).IsEnabled = false;

                // The create button was disabled just above, so a second click cannot add another
                // category before Close runs. The id comes from SerializableEntity.GenerateId.
                CategoryEntity categoryEntity = new CategoryEntity(SerializableEntity.GenerateId())
                {
                    Name = name,
                    Color = ColorTranslator.FromHtml(color).ToArgb()
                };
                // The category is stored before listeners are told, so the view model they receive
                // refers to a category that is already in the manager.
                CategoryManager.GetInstance().Add(categoryEntity);
                try
                {
                    CreateCategory?.Invoke(CategoryViewModel.Obtain(categoryEntity));
                }
                catch (Exception exception)
                {
                    Debug.Logs.Print(exception);
                }
                Close();
            }
        }

        private void ButtonChooseColor_Click(object sender, RoutedEventArgs args)
        {
            Button button = sender as Button;
            // The popup is offset down by the button's rendered height, so it opens clear of the
            // button.
            PopupCategoryColors.VerticalOffset = button.ActualHeight;
            PopupCategoryColors.IsOpen = true;
        }

        private void ButtonColor_Click(object sender, RoutedEventArgs args)
        {
            PopupCategoryColors.IsOpen = false;

            Button button = sender as Button;
            if (button != null)
            {
                string color = button.Tag as string;

                if (!string.IsNullOrWhiteSpace(color)) {
                    Color = color;

                    // Color raises no change notification, so the preview's Fill binding is
                    // refreshed by hand.
                    PathColor.GetBindingExpression(System.Windows.Shapes.Path.FillProperty).UpdateTarget();
                }
            }
        }
    }
}
