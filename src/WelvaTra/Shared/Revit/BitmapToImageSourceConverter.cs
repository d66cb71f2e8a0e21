/*
 * WPF binding converter that turns a System.Drawing Image into a BitmapImage through
 * ToBitmapImage, and returns null for any other value. ConvertBack always gives null, so it suits
 * one-way bindings only.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace WelvaTra.Shared.Revit
{
    /// <inheritdoc />
    public class BitmapToImageSourceConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage imageSource = null;

            // Bitmap and every other Image subclass match here; null or non-image values leave the
            // result null.
            if (value is Image image)
                imageSource = image.ToBitmapImage();
            return imageSource;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
