/*
 * Turns a WPF message box image kind into the matching Windows system icon as an ImageSource that
 * WPF can show.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media;

namespace WpsGoWifi.Tools
{
    internal static class IconUtilities
    {
        /// <summary>
        /// The system icon that a message box of this kind shows; null for None.
        /// </summary>
        public static ImageSource GetIcon(MessageBoxImage image)
        {
            // MessageBoxImage names share values (Information is Asterisk, Hand and Stop are
            // Error, Warning is Exclamation), so each case also covers its aliases.
            switch (image)
            {
                case MessageBoxImage.Asterisk:
                    return SystemIcons.Asterisk.ToImageSource();
                case MessageBoxImage.Error:
                    return SystemIcons.Error.ToImageSource();
                case MessageBoxImage.Exclamation:
                    return SystemIcons.Exclamation.ToImageSource();
                case MessageBoxImage.Question:
                    return SystemIcons.Question.ToImageSource();
                default:
                    return null;
            }
        }
    }
}
