using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Dashboard
{
    /// <summary>
    /// Lists the fields of a FitterDebug whose names start with one of the prefixes given as the
    /// parameter, separated by commas, for example "State" or "Dtmf,Deploy", as name and value.
    /// </summary>
    internal class FitterDebugFieldsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FitterDebug debug = value as FitterDebug;
            if (debug == null)
            {
                return null;
            }
            string[] prefixes = ((string)parameter).Split(',');
            return typeof(FitterDebug).GetProperties()
                .Where(p => p.PropertyType == typeof(TelemetryValue) && prefixes.Any(prefix => p.Name.StartsWith(prefix)))
                .Select(p => new KeyValuePair<string, string>(p.Name, ((TelemetryValue)p.GetValue(debug, null)).AsString))
                .ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
