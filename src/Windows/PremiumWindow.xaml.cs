/*
 * Shows and changes the user's premium state in two ways: Store purchases and activation codes. On
 * Loaded it first checks the purchase status and, only if nothing is bought, fills
 * ProductCollection from a background task. It then decrypts any stored activation credentials.
 * Both steps set the selected tab, and the activation step runs second, so it wins. The activate
 * and deactivate buttons open child dialogs, and their results come back through dispatcher
 * callbacks. Those callbacks update ActivationCodeModel, IsPurchased and IsActivated, which raise
 * PropertyChanged for the XAML bindings.
 */
using Newtonsoft.Json.Linq;
using AlvoLio.Common;
using AlvoLio.Debug;
using AlvoLio.Delegates;
using AlvoLio.Entity;
using AlvoLio.Helper;
using AlvoLio.Localization;
using AlvoLio.Manager;
using AlvoLio.Model;
using AlvoLio.Network;
using AlvoLio.Properties;
using AlvoLio.Purchase;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Windows.Services.Store;

namespace AlvoLio.Windows
{
    /// <summary>
    /// Interaction logic for PremiumWindow.xaml
    /// </summary>
    public partial class PremiumWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The lock object registered for ProductCollection, so WPF can read the collection across
        /// threads under this lock.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Product list bound in XAML; each purchase button's Tag is expected to carry one of these
        /// items.
        /// </summary>
        private readonly ObservableCollection<StoreProduct> productCollection = new ObservableCollection<StoreProduct>();

        private ActivationCodeViewModel activationCodeModel;

        private bool isPurchased;

        private bool isActivated;

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            try
            {
                // Handler exceptions are logged and swallowed, so a failing binding cannot break
                // the setter that raised the event.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }

        }

        public ObservableCollection<StoreProduct> ProductCollection => productCollection;

        public ActivationCodeViewModel ActivationCodeModel
        {
            get
            {
                return activationCodeModel;
            }
            set
            {
                activationCodeModel = value;
                OnPropertyChanged("ActivationCodeModel");
                // ActivationCodeImage is derived from the model, so it has to be re-announced
                // whenever the model changes.
                OnPropertyChanged("ActivationCodeImage");
            }
        }

        public bool IsPurchased
        {
            get
            {
                return isPurchased;
            }
            set
            {
                isPurchased = value;
                OnPropertyChanged("IsPurchased");
            }
        }

        public bool IsActivated
        {
            get
            {
                return isActivated;
            }
            set
            {
                isActivated = value;
                OnPropertyChanged("IsActivated");
            }
        }

        public bool IsChineseSystem
        {
            get
            {
                bool check = false;

                // The current culture is read on every get, and the property is true only for
                // these five LCID values.
                switch (CultureInfo.CurrentCulture.LCID)
                {
                    case 2052:
                    case 3076:
                    case 5124:
                    case 1028:
                    case 4100:
                        check = true;
                        break;

                }

                return check;
            }

        }

        public BitmapImage ActivationCodeImage
        {
            get
            {

                // Rebuilt from the model's code on every get, so ActivationCodeModel and its
                // entity must be set. The QR image is 128 by 128 pixels.
                var result = QRHelper.Generate(ActivationCodeModel.ActivationCodeEntity.Code, 128, 128);

                var bitmapImage = new BitmapImage();

                bitmapImage.BeginInit();

                try
                {
                    // The stream is rewound so that the image decoder starts at the PNG header. It
                    // is left open because, without BitmapCacheOption.OnLoad, the image may read
                    // from it after EndInit.
                    var stream = new MemoryStream();
                    result.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    bitmapImage.StreamSource = stream;
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }

                bitmapImage.EndInit();

                return bitmapImage;

            }

        }

        public PremiumWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
            // Lets the collection be changed off the UI thread under lockObject. In this window
            // the changes are still posted to the dispatcher.
            BindingOperations.EnableCollectionSynchronization(ProductCollection, lockObject);
        }

        private void Window_Loaded(object sender, RoutedEventArgs args)
        {
            // The order matters. If the user has both purchased and activated, the tab is first
            // set to 0 and then to 1, so the activation tab shows.
            ParseMicrosoftStoreCredentials();
            ParseActivationCredentials();
        }

        private void ParseMicrosoftStoreCredentials()
        {

            IsPurchased = Premium.IsPurchased();

            if (IsPurchased)
            {
                TabControlPremium.SelectedIndex = 0;
            }
            else
            {
                // Products load only when nothing is purchased, so a purchased user's collection
                // stays empty.
                LoadStoreProducts();
            }

        }

        private void ParseActivationCredentials()
        {

            var activationCredentials = Settings.Default.ActivationCredentials;

            if (!string.IsNullOrWhiteSpace(activationCredentials))
            {

                try
                {

                    // The stored setting is encrypted JSON. Any failure in decrypting, parsing or
                    // building the model lands in the catch, which deletes the stored credentials.
                    var codeEntity = JObject.Parse(TextHelper.Decrypt(activationCredentials)).ToObject<ActivationCodeEntity>();

                    // A blank code still builds a model below, but it leaves IsActivated and the
                    // tab unchanged.
                    if (!string.IsNullOrWhiteSpace(codeEntity.Code))
                    {

                        IsActivated = true;

                        TabControlPremium.SelectedIndex = 1;

                    }

                    ActivationCodeModel = ActivationCodeViewModel.Obtain(codeEntity);
                }
                catch
                {
                    Premium.ClearActivationCredentials();
                }

            }

        }

        private void LoadStoreProducts()
        {

            Task.Run(() =>
            {

                // Reuses the helper's cached list when it has entries; otherwise it loads from the
                // Store on this worker thread.
                var helper = MicrosoftStoreHelper.GetInstance();

                if (helper.ProductList.Count > 0)
                {
                    return helper.ProductList;
                }

                return helper.LoadStoreProducts();

            }).ContinueWith((task) =>
            {

                // The continuation runs only after success; if the load faults, the collection
                // keeps its old contents. The refill is posted to the UI thread and replaces all
                // items.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {

                    productCollection.Clear();

                    foreach (var productItem in task.Result)
                    {
                        productCollection.Add(productItem);
                    }

                }));

            }, TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled);

        }

        private void ButtonPurchaseProduct_Click(object sender, RoutedEventArgs args)
        {

            // The product comes from the button's Tag, so a click on a button without a
            // StoreProduct tag does nothing.
            if (sender is Button button && button.Tag is StoreProduct productItem)
            {
                var helper = MicrosoftStoreHelper.GetInstance();

                // The window handle is passed so that the Store purchase UI can be parented to
                // this window.
                var handle = new WindowInteropHelper(this).Handle;

                try
                {
                    var result = helper.RequestPurchase(handle, productItem);

                    // Any status other than AlreadyPurchased sets IsPurchased to false. If the
                    // request throws, IsPurchased keeps its old value.
                    IsPurchased = result == StorePurchaseStatus.AlreadyPurchased;
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }

            }

        }

        private void ButtonRestorePurchases_Click(object sender, RoutedEventArgs args)
        {
            var helper = MicrosoftStoreHelper.GetInstance();

            var handle = new WindowInteropHelper(this).Handle;

            try
            {
                // Same rule as a purchase: only AlreadyPurchased marks the window as purchased.
                var result = helper.RestorePurchases(handle);

                IsPurchased = result == StorePurchaseStatus.AlreadyPurchased;
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }

        }

        private void ButtonMembershipServices_Click(object sender, RoutedEventArgs args)
        {
            ProcessHelper.Open("https://notes-vendor.example/membership.html");
        }

        private void ButtonActivate_Click(object sender, RoutedEventArgs args)
        {

            // The activation dialog opens only while the code box is empty; once a code is shown,
            // clicking does nothing.
            if (string.IsNullOrWhiteSpace(TextBoxActivationCode.Text))
            {

                var window = new ActivateWindow()
                {
                    Owner = Window.GetWindow(sender as DependencyObject),
                };

                window.ActivateWithCode += (response) =>
                {
                    // The response is handled on this window's dispatcher, because the callback
                    // need not arrive on the UI thread.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {

                        var code = ResponseEntity<ActivationCodeEntity>.Parse(response);

                        // Status 0 means success. The raw Result string is saved as credentials,
                        // and the parsed Entity becomes the model. Any other status keeps the
                        // dialog open and shows the failure message.
                        if (code.Status == 0)
                        {
                            Premium.SaveActivationCredentials(code.Result);

                            ActivationCodeModel = ActivationCodeViewModel.Obtain(code.Entity);

                            IsActivated = true;

                            window.Close();

                        }
                        else
                        {
                            window.Message = Languages.ActivationFailed;
                        }

                    }));
                };

                window.Loaded += (eventSender, eventArgs) =>
                {
                    // Placement is deferred until after loading so the dialog's size is known when
                    // it is anchored to the clicked button.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        WindowPlacementHelper.UpdateLocation(window, sender as FrameworkElement, AnchorLocation.RIGHT_TO_RIGHT_BOTTOM_TO_TOP);
                    }));
                };

                window.ShowDialog();

            }

        }

        private void ButtonDeactivate_Click(object sender, RoutedEventArgs args)
        {

            var code = TextBoxActivationCode.Text;

            // The code must be non-blank and 8 to 128 characters long. A 3-character code, for
            // example, makes the click do nothing.
            if (!string.IsNullOrWhiteSpace(code) && code.Length >= 8 && code.Length <= 128)
            {

                var window = new ConfirmWindow()
                {
                    Message = Languages.AreYouSureYouWantToDeactivate + "?",
                };

                window.Loaded += (eventSender, eventArgs) =>
                {

                    WindowPlacementHelper.UpdateLocation(window, sender as FrameworkElement, AnchorLocation.RIGHT_TO_RIGHT_BOTTOM_TO_TOP);

                };

                var result = window.ShowDialog();

                // Deactivation needs both a confirmed dialog (true, not false or null) and an
                // available network.
                if (result.HasValue && result.Value && NetworkInterface.GetIsNetworkAvailable())
                {

                    // Local credentials and the theme are reset before the server call, whatever
                    // the server later answers.
                    Premium.ClearActivationCredentials();

                    ThemeManager.ApplyDefaultTheme();

                    Task.Run(() =>
                    {
                        // The code captured before the dialog opened is sent, and the request runs
                        // off the UI thread.
                        return Validator.Deactivate(code);

                    }).ContinueWith((task) =>
                    {

                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            var checkResult = ResponseEntity<ActivationCodeEntity>.Parse(task.Result);

                            // The view state changes only when the response status is 0; otherwise
                            // the model and IsActivated keep their values.
                            if (checkResult.Status == 0)
                            {
                                ActivationCodeModel = null;

                                IsActivated = false;

                            }
                        }));

                    }, TaskContinuationOptions.AttachedToParent | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled);

                }

            }

        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {

            // Opens the link stored in the clicked text block's Tag; a blank or non-string Tag is
            // ignored.
            if (sender is TextBlock textBlock && textBlock.Tag is string link)
            {

                if (!string.IsNullOrWhiteSpace(link))
                {
                    ProcessHelper.Open(link);
                }

            }

        }

        private void TabItemGetPremium_Selected(object sender, RoutedEventArgs args)
        {

        }

        private void TabItemActivate_Selected(object sender, RoutedEventArgs args)
        {

        }

    }
}
