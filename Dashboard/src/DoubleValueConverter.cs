/*
 * Binding converter that shows a double rounded to a whole number, e.g. 3.6 becomes "4", and
 * parses typed text back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Dashboard
{
    [ValueConversion(typeof(double), typeof(string))]
    internal class DoubleValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((double)value).ToString(@"0");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double result;

            if (double.TryParse(value as string, out result))
                return result;

            // Unparsable text yields UnsetValue, so the binding leaves the source unchanged.
            return DependencyProperty.UnsetValue;
        }
    }
}
