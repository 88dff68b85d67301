/*
 * Gives an image source for a bound URL string. A null value shows the default user picture, and a
 * blank value shows a placeholder chosen by the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Common.Extensions;

namespace AdmissionsPlus.Converters;

public class ImageUrlToImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var transparentSchool = new Uri("pack://application:,,,/Assets/Images/Transparent.png", UriKind.RelativeOrAbsolute);
        var empty = new Uri("pack://application:,,,/Assets/Images/DefaultUser.png", UriKind.RelativeOrAbsolute);
        try
        {
            if (value == null)
            {
                return new BitmapImage(empty);
            }

            // A null parameter becomes an empty string, so the comparison below has a string to
            // work on.
            var param = (parameter?.ToString() ?? string.Empty);

            if (value.ToString().IsNullOrWhiteSpace())
            {
                // Only a parameter of school, after ToLowerTrim, picks the transparent image; any
                // other parameter gives the default user picture.
                return param.ToLowerTrim() == "school" ? new BitmapImage(transparentSchool) : new BitmapImage(empty);
            }

            // A non-blank value is returned as the string itself, not wrapped in a BitmapImage.
            return value.ToString();
        }
        catch (System.Exception)
        {
            // Any exception gives the transparent image, not the default user picture.
            return new BitmapImage(transparentSchool);
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
