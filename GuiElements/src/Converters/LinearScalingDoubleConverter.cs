/*
 * Maps a bound number linearly for display as value × ScaleFactor + Offset, and inverts that on
 * the way back. For example, ScaleFactor 1000 and Offset 0 turn 1.5 into 1500, and 1500 back into
 * 1.5.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GuiElements.Converters
{
    public class LinearScalingDoubleConverter : IValueConverter
    {
        public double ScaleFactor { get; set; } = 1.0;

        public double Offset { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double cValue;
            // The value is parsed from its ToString in the current culture. Null or unparsable
            // input yields UnsetValue, so the binding falls back rather than taking a value.
            if ((value != null) && double.TryParse(value.ToString(), out cValue))
            {
                return cValue*ScaleFactor + Offset;
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double cValue;
            if ((value != null) && double.TryParse(value.ToString(), out cValue))
            {
                return (cValue - Offset)/ScaleFactor;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
