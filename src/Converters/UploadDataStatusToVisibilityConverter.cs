/*
 * Turns an UploadDataStatus binding value into a Visibility by checking whether the
 * ConverterParameter names that status, so an element can be tied to one upload state; one-way
 * only.
 */
using Common.Extensions;
using Common.Helpers;
using System;
using System.Windows;
using System.Windows.Data;

namespace AdmissionsPlus.Converters
{
    public class UploadDataStatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                {
                    return Visibility.Collapsed;
                }
                
                // A non-enum value is treated as 0, which is UploadDataStatus.None.
                var status = (Helpers.Enums.UploadDataStatus)(value is Helpers.Enums.UploadDataStatus ? (Helpers.Enums.UploadDataStatus)value : 0);
                // A null parameter becomes an empty string, and both sides pass through
                // ToLowerTrim; any exception here yields Collapsed.
                return ((parameter?.ToString() ?? string.Empty).ToLowerTrim() == status.GetDescription().ToLowerTrim()).ToVisibility(false);
            }
            catch (Exception)
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
