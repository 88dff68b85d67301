/*
 * Maps a ClassCapacityStatus binding value to one of the shared class-capacity colours for a WPF
 * background. A value that is not that enum gets the primary colour instead. The conversion is
 * one-way, as ConvertBack yields null.
 */
using Common.Shared;
using System;
using System.Globalization;
using System.Windows.Data;

namespace AdmissionsPlus.Converters
{
    public class ClassCapacityStatusToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Helpers.Enums.ClassCapacityStatus classStatus;
            if (value is Helpers.Enums.ClassCapacityStatus)
            {
                classStatus = (Helpers.Enums.ClassCapacityStatus)value;
            }
            else
            {
                return SharedConstants.COLOR_PRIMARY;
            }

            // High and Medium get their own colours. Low, and any undefined numeric value of the
            // enum, fall to the default branch and get the low-capacity colour.
            switch (classStatus)
            {
                case Helpers.Enums.ClassCapacityStatus.High:
                {
                    return SharedConstants.COLOR_HIGH_CLASS_CAPACITY;
                }

                case Helpers.Enums.ClassCapacityStatus.Medium:
                {
                    return SharedConstants.COLOR_MEDIUM_CLASS_CAPACITY;
                }

                default:
                {
                    return SharedConstants.COLOR_LOW_CLASS_CAPACITY;
                }
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
