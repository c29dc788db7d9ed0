/*
 * Shows a QR code of the URL from Utility.GenerateQrcodeUrl and raises Back when its back button
 * is clicked. The PNG is decoded into a frozen BitmapImage that is stored in
 * GlobalEvent.CachedQrCode and then reused. The constructor sets font sizes and the image height
 * from the UI culture.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using QRCoder;
using WpsGoWifi.Properties;
using WpsGoWifi.Tools;
using System.IO;
using System.Windows.Media.Imaging;

namespace WpsGoWifi.Connect
{
    public partial class QrCodeControl : UserControl
    {
        public event EventHandler Back;

        public QrCodeControl()
        {
            InitializeComponent();

            // Matching is by culture-name prefix. For example, "ja-JP" gives 22/15/130, "zh-TW"
            // gives 22/16/140, and an unlisted culture such as "en-US" gives 21/15/130.
            var culture = CultureInfo.CurrentUICulture.Name;
            if (culture.StartsWith("ja"))
            {
                tbQrTitle.FontSize = 22;
                tbQrHint.FontSize = 15;
                qrImage.Height = 130;
            }
            else if (culture.StartsWith("zh"))
            {
                tbQrTitle.FontSize = 22;
                tbQrHint.FontSize = 16;
                qrImage.Height = 140;
            }
            else if (culture.StartsWith("ko"))
            {
                tbQrTitle.FontSize = 22;
                tbQrHint.FontSize = 15;
                qrImage.Height = 130;
            }
            else if (culture.StartsWith("fr"))
            {
                tbQrTitle.FontSize = 19;
                tbQrHint.FontSize = 15;
                qrImage.Height = 130;
            }
            else if (culture.StartsWith("it"))
            {
                tbQrTitle.FontSize = 20;
                tbQrHint.FontSize = 15;
                qrImage.Height = 130;
            }
            else
            {
                tbQrTitle.FontSize = 21;
                tbQrHint.FontSize = 15;
                qrImage.Height = 130;
            }
        }

        // Encapsulates logic: checks cache, otherwise generates QR code
        internal void GenerateQrCode()
        {
            // Only the first call after the cache is empty builds a code; later calls reuse the
            // bitmap without asking for a new URL.
            if (GlobalEvent.CachedQrCode == null)
            {
                string url = Utility.GenerateQrcodeUrl();

                using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
                {
                    using (var qrData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.M))
                    {
                        using (var qrPng = new PngByteQRCode(qrData))
                        {
                            // Pixel per module = 8 for higher resolution
                            byte[] png = qrPng.GetGraphic(8, System.Drawing.Color.Black, System.Drawing.Color.White, false);

                            // Convert PNG byte[] to BitmapImage
                            using (var ms = new MemoryStream(png))
                            {
                                BitmapImage bmp = new BitmapImage();
                                bmp.BeginInit();
                                bmp.StreamSource = ms;
                                // OnLoad decodes the whole stream during EndInit, so the
                                // MemoryStream can be disposed right after.
                                bmp.CacheOption = BitmapCacheOption.OnLoad;
                                bmp.EndInit();
                                bmp.Freeze(); // make it thread-safe + cache-friendly

                                // Cache it
                                GlobalEvent.CachedQrCode = bmp;
                            }
                        }
                    }
                }
            }

            // Use cached QR code
            this.qrImage.Source = GlobalEvent.CachedQrCode;
        }

        /// <summary>
        /// Only raises Back; the host decides what happens next.
        /// </summary>
        private void BtnBack_OnClick(object sender, RoutedEventArgs e)
        {
            Back?.Invoke(this, EventArgs.Empty);
        }
    }
}
