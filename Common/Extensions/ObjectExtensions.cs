using System;
using System.ComponentModel;
using System.Reflection;

namespace Common.Extensions
{
    /// <summary>
    /// Conversions of nullables, booleans, enums and versions.
    /// </summary>
    public static class ObjectExtensions
    {
        public static bool IsNull(this object value)
        {
            return value == null;
        }

        public static bool IsNotNull(this object value)
        {
            return value != null;
        }

        /// <summary>
        /// Null counts as false.
        /// </summary>
        public static bool ToBoolean(this bool? value)
        {
            return value ?? false;
        }

        /// <summary>
        /// True for "true", "1" or "yes" (any case, surrounding spaces ignored); anything else is false.
        /// </summary>
        public static bool ToBoolean(this string value)
        {
            var text = value.ToLowerTrim();
            return bool.TryParse(text, out var result) ? result : text == "1" || text == "yes";
        }

        /// <summary>
        /// Null counts as 0.
        /// </summary>
        public static double ToDouble(this double? value)
        {
            return value ?? 0;
        }

        /// <summary>
        /// Null counts as 0.
        /// </summary>
        public static int ToInt(this int? value)
        {
            return value ?? 0;
        }

        /// <summary>
        /// "Yes" or "No".
        /// </summary>
        public static string ToYesNo(this bool value)
        {
            return value ? "Yes" : "No";
        }

        /// <summary>
        /// The <see cref="DescriptionAttribute"/> text of an enum value, or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        /// <summary>
        /// Major.Minor.Build (the revision is left out), e.g. 2.4.1 for 2.4.1.0.
        /// </summary>
        public static string ToShortForm(this Version version)
        {
            return version == null ? string.Empty : version.ToString(version.Build < 0 ? 2 : 3);
        }
    }
}
