/*
 * Inverts a boolean in a binding, choosing the cast from the requested target type.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GuiElements.Converters
{
    public class NegateBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof (bool))
            {
                return !(bool) value;
            }
            if (targetType == typeof (bool?))
            {
                // A null bool? stays null, because the lifted ! operator passes null through.
                return !(bool?) value;
            }
            if (targetType == typeof (string))
            {
                // For a string target, the value itself must parse as a bool, such as "True". The
                // result is the negated bool, not a string.
                return !bool.Parse((string) value);
            }
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof (bool))
            {
                return !(bool) value;
            }
            if (targetType == typeof (bool?))
            {
                return !(bool?) value;
            }
            // Going back, only the bool and bool? targets are handled; any other target type
            // throws.
            throw new NotSupportedException();
        }
    }
}
