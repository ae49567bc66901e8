using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using LantaNix.Hangers.Translations;

namespace LantaNix.Hangers.Data
{
    /// <summary>
    /// Maps SpacingMethod values to localized display text and back.
    /// </summary>
    internal class SpacingMethodTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumerable = value as IEnumerable;

            // Checks if value is an IEnumerable and targetType is IEnumerable, then iterates through the value and converts each item of the SpacingMethod type into
            // a string using ConvertSingleValue method. The converted strings are stored in a list and returned.
            if (enumerable != null && targetType == typeof(IEnumerable))
            {
                var list = new List<string>();

                foreach (var item in enumerable)
                    if (item is SpacingMethod)
                    {
                        var spacing = (SpacingMethod)item;
                        list.Add(ConvertSingleValue(spacing));
                    }

                return list;
            }

            // checks if the input value is an instance of the SpacingMethod enumeration 
            // and returns the corresponding value of that enumeration using the ConvertSingleValue method.
            if (value is SpacingMethod)
            {
                var selectedMethod = (SpacingMethod)value;

                return ConvertSingleValue(selectedMethod);
            }

            // Any other value falls back to ToString, which throws on null.
            return value.ToString();
        }

        /// <summary>
        ///     Converts a string back into
        ///     <see cref="SpacingMethod" />.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converts a string value into a corresponding SpacingMethod enum value, and returns it only if the target type is SpacingMethod.
            if (targetType == typeof(SpacingMethod))
            {
                var stringValue = value as string;

                if (stringValue != null)
                {
                    // Matching is exact against the current localized strings, so a label saved
                    // under another language will not convert back.
                    if (stringValue == HangersDict.Equal)
                        return SpacingMethod.Equal;

                    if (stringValue == HangersDict.Auto)
                        return SpacingMethod.Auto;

                    if (stringValue == HangersDict.DefinedByUser)
                        return SpacingMethod.DefinedByUser;
                }
            }

            // Unknown text, a non-string value or any other target type yields null.
            return null;
        }

        internal string ConvertSingleValue(SpacingMethod value)
        {
            // Converts SpacingMethod enumeration values to their corresponding string representation.
            // It returns "DefinedByUser" if value is SpacingMethod.DefinedByUser,
            // "Auto" if value is SpacingMethod.Auto,
            // and "Equal" if value is SpacingMethod.Equal.
            if (value == SpacingMethod.DefinedByUser) return HangersDict.DefinedByUser;

            if (value == SpacingMethod.Auto) return HangersDict.Auto;

            if (value == SpacingMethod.Equal) return HangersDict.Equal;

            // Enum members with no translation show as their name.
            return value.ToString();
        }
    }
}
