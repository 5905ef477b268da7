using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Dashboard
{
    /// <summary>
    /// Shows one layout item's value: takes its DataIndex, the TelemetryValues of the current
    /// packet or sample and whether raw data is shown. Further bindings only make it refresh.
    /// </summary>
    internal class TelemetryValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var telemetryValues = values[1] as Dictionary<Telemetry.DataIndex, TelemetryValue>;
            TelemetryValue tv;
            if (!(values[0] is Telemetry.DataIndex) || telemetryValues == null || !telemetryValues.TryGetValue((Telemetry.DataIndex)values[0], out tv))
            {
                return "";
            }
            return true.Equals(values[2]) ? tv.AsRawString : tv.AsString;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
