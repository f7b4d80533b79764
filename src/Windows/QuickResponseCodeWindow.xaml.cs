/*
 * Turns Text into a 1024 by 1024 QR image and exposes it as a BitmapImage for binding. Text must
 * be set before TextImage is read, and each read generates a new image.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using AlvoLio.Debug;
using AlvoLio.Helper;

namespace AlvoLio.Windows
{
    public partial class QuickResponseCodeWindow : Window
    {
        private string text;

        public QuickResponseCodeWindow()
        {
            InitializeComponent();
            WindowHelper.ApplyStyle(this);
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public BitmapImage TextImage
        {
            get
            {
                // The using declaration disposes the bitmap when the getter ends, after its PNG
                // bytes have been copied into the stream.
                using var bitmap = QRHelper.Generate(text, 1024, 1024);
                BitmapImage image = new BitmapImage();
                image.BeginInit();

                try
                {
                    // The stream is not disposed because the image keeps it as its source.
                    MemoryStream stream = new MemoryStream();

                    bitmap.Save(stream, ImageFormat.Png);
                    // Rewinds the stream so that the image decodes the PNG from its first byte.
                    stream.Position = 0;
                    image.StreamSource = stream;
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
                
                image.EndInit();

                return image;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs args)
        {
        }

        private void Window_Closed(object sender, EventArgs args)
        {
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs args)
        {
            Close();
        }
    }
}
