using System.Drawing;
using ZXing;
using ZXing.QrCode;

namespace AlvoLio.Helper
{
    /// <summary>
    /// Draws QR codes.
    /// </summary>
    public class QRHelper
    {
        /// <summary>
        /// A QR code of the text (UTF-8), width by height pixels.
        /// </summary>
        public static Bitmap Generate(string text, int width, int height)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = width, Height = height, CharacterSet = "UTF-8" }
            };
            return writer.Write(text);
        }
    }
}
