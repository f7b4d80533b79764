/*
 * Dialog that renames the folder in FolderModel, which the caller must set before Rename is
 * clicked. When the user clicks Rename, the window disables the button, renames the model in
 * place, raises RenameFolder with that same model object and closes. When the text box loads, the
 * caret is moved to the end of the name.
 */
using AlvoLio.Delegates;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Localization;
using AlvoLio.Manager;
using AlvoLio.Model;
using AlvoLio.Network;
using AlvoLio.Properties;
using System;
using System.Windows;
using System.Windows.Threading;

namespace AlvoLio.Windows
{
    /// <summary>
    /// Interaction logic for RenameFolderWindow.xaml
    /// </summary>
    public partial class RenameFolderWindow : Window
    {
        private FolderViewModel folderModel;

        public event FolderEventHandler RenameFolder;

        public RenameFolderWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        public FolderViewModel FolderModel
        {
            get
            {
                return folderModel;
            }
            set
            {
                folderModel = value;
            }
        }

        private void TextBoxName_Loaded(object sender, RoutedEventArgs args)
        {
            // Posted to the dispatcher so it runs after loading; the caret lands after the last
            // character, with no selection.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                TextBoxName.Select(TextBoxName.Text.Length, 0);
            }));
        }

        private void ButtonRename_Click(object sender, RoutedEventArgs args)
        {

            string name = TextBoxName.Text;

            // A blank or whitespace-only name is ignored, and the window stays open.
            if (!string.IsNullOrWhiteSpace(name))
            {

                (sender as FrameworkElement).IsEnabled = false;

                // The model is renamed before the event fires, so handlers already see the new
                // name.
                folderModel.Rename(name);

                RenameFolder?.Invoke(folderModel);

                Close();

            }

        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            // Closing without renaming leaves FolderModel untouched and raises no event.
            Close();
        }

    }

}
