/*
 * Turns a System.Drawing Bitmap into a WPF BitmapImage for display. It shows the bundled default
 * user picture when the value is null, is not a Bitmap, or gives null from ToBitmapImage.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Common.Extensions;

namespace AdmissionsPlus.Converters;

public class BitmapToImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var defaultUserImage = new Uri("pack://application:,,,/Assets/Images/DefaultUser.png", UriKind.RelativeOrAbsolute);

        if (value == null)
        {
            return new BitmapImage(defaultUserImage);
        }

        if (value is not Bitmap stream)
        {
            return new BitmapImage(defaultUserImage);
        }

        var image = stream.ToBitmapImage();

        if (image == null) return new BitmapImage(defaultUserImage);

        return image;
    }

    /// <summary>
    /// The conversion is one-way: ConvertBack returns null.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
