using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AlvoLio.Delegates;
using AlvoLio.Helper;
using AlvoLio.Network;

namespace AlvoLio.Windows
{
    public partial class ActivateWindow : Window
    {
        public ActivateWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        /// <summary>
        /// Raised with the licence server's response (empty when it could not be reached), off the
        /// UI thread; the owner parses it and sets Message when the server refuses.
        /// </summary>
        public event ActivationEventHandler ActivateWithCode;

        public string Message
        {
            get { return TextBlockMessage.Text; }
            set { TextBlockMessage.Text = value; }
        }

        /// <summary>
        /// Validator takes codes of 8 to 128 characters only; the button stays disabled while it
        /// asks the server.
        /// </summary>
        private void ButtonActivate_Click(object sender, RoutedEventArgs args)
        {
            var code = TextBoxActivationCode.Text.Trim();

            if (code.Length >= 8 && code.Length <= 128)
            {
                ButtonActivate.IsEnabled = false;
                Message = string.Empty;

                Task.Run(() =>
                {
                    return Validator.Activate(code);

                }).ContinueWith((task) =>
                {
                    ActivateWithCode?.Invoke(task.Result);

                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ButtonActivate.IsEnabled = true;
                    }));

                }, TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            Close();
        }
    }
}
