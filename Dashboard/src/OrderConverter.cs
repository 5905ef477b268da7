using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Dashboard
{
    /// <summary>
    /// Lists layout subsystems or telemetry items by their order value, since the layouts keep
    /// them in dictionaries.
    /// </summary>
    internal class OrderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumerable items = value as IEnumerable;
            if (items == null)
            {
                return null;
            }
            return items.Cast<object>().OrderBy(item => (int)item.GetType().GetProperty("order").GetValue(item, null)).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
