/*
 * Lets the user name a new folder inside a category. On Create it builds a folder entity under the
 * category's id, stores it through the folder manager, raises CreateFolder with a view model for
 * it, and hides the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlvoLio.Delegates;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Manager;
using AlvoLio.Model;

namespace AlvoLio.Windows
{
    public partial class CreateFolderWindow : Window
    {
        public CreateFolderWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        private CategoryViewModel categoryModel;

        /// <summary>
        /// Must be set before Create is clicked, because the click reads the id of this model's
        /// category entity.
        /// </summary>
        public CategoryViewModel CategoryModel
        {
            set
            {
                categoryModel = value;
            }
            get
            {
                return categoryModel;
            }
        }

        public event FolderEventHandler CreateFolder;

        private void ButtonCreate_Click(object sender, RoutedEventArgs args)
        {
            var name = TextBoxName.Text;

            // Blank or whitespace-only names are ignored and the dialog stays open.
            if (name != null && name.Trim() != "")
            {
                (sender as FrameworkElement).IsEnabled = false;

                FolderEntity folderEntity = new FolderEntity(SerializableEntity.GenerateId())
                {
                    CategoryId = categoryModel.CategoryEntity.Id,
                    Name = name
                };

                FolderManager.GetInstance().Add(folderEntity);
                CreateFolder?.Invoke(FolderViewModel.Obtain(folderEntity));

                // The window is hidden rather than closed, unlike Cancel, and its Create button
                // stays disabled.
                Hide();
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            Close();
        }

    }
}
