// Stand-in for the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit: a small working replacement with only the members this project calls.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows.Data;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// A line through the values that two bindings read from each item of ItemsSource.
    /// </summary>
    public class LineSeries : FrameworkElement
    {
        private readonly ValueReader reader = new ValueReader();
        private IEnumerable itemsSource;
        private Binding independentValueBinding;
        private Binding dependentValueBinding;
        private EventHandler changed;
        private List<PlotPoint> points;

        /// <summary>
        /// A plain property here, so it cannot be the target of a binding or style, unlike the
        /// Toolkit's ItemsSource, which is a dependency property.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                Listen(false);
                itemsSource = value;
                Listen(true);
                OnDataChanged(null, null);
            }
        }

        public Binding IndependentValueBinding
        {
            get { return independentValueBinding; }
            set
            {
                independentValueBinding = value;
                OnDataChanged(null, null);
            }
        }

        public Binding DependentValueBinding
        {
            get { return dependentValueBinding; }
            set
            {
                dependentValueBinding = value;
                OnDataChanged(null, null);
            }
        }

        /// <summary>
        /// A plain property that nothing in this class reads, whereas in the Toolkit Title is a
        /// dependency property that can be bound or styled.
        /// </summary>
        public object Title { get; set; }

        /// <summary>
        /// A plain property that nothing in this class reads, whereas in the Toolkit
        /// DependentRangeAxis is a dependency property that the series uses for its value axis.
        /// </summary>
        public IAxis DependentRangeAxis { get; set; }

        /// <summary>
        /// True when the independent values read are DateTimes, held as seconds since year 1.
        /// </summary>
        internal bool IndependentIsDate { get; private set; }

        protected virtual DataPoint CreateDataPoint()
        {
            return new LineDataPoint();
        }

        /// <summary>
        /// Starts following ItemsSource for a chart; handler is called after each change.
        /// </summary>
        internal void Attach(EventHandler handler)
        {
            changed = handler;
            Listen(true);
        }

        internal void Detach()
        {
            Listen(false);
            changed = null;
            points = null;
        }

        /// <summary>
        /// The readable points sorted by X, rebuilt after a change.
        /// </summary>
        internal List<PlotPoint> GetPoints()
        {
            List<PlotPoint> result = points;
            if (result != null)
            {
                return result;
            }
            result = new List<PlotPoint>();
            bool isDate = false;
            if (itemsSource != null && independentValueBinding != null && dependentValueBinding != null)
            {
                foreach (object item in itemsSource)
                {
                    double x, y;
                    if (item != null
                        && TryRead(independentValueBinding, item, out x, ref isDate)
                        && TryRead(dependentValueBinding, item, out y))
                    {
                        DataPoint marker = CreateDataPoint();
                        result.Add(new PlotPoint(x, y, marker == null ? 0 : marker.Opacity));
                    }
                }
            }
            result.Sort((a, b) => a.X.CompareTo(b.X));
            IndependentIsDate = isDate;
            points = result;
            return result;
        }

        private bool TryRead(Binding binding, object item, out double value)
        {
            bool isDate = false;
            return TryRead(binding, item, out value, ref isDate);
        }

        private bool TryRead(Binding binding, object item, out double value, ref bool isDate)
        {
            value = double.NaN;
            object raw = reader.Read(binding, item);
            if (raw is DateTime)
            {
                value = ((DateTime)raw).Ticks / (double)TimeSpan.TicksPerSecond;
                isDate = true;
            }
            else if (raw is IConvertible && !(raw is string))
            {
                try
                {
                    value = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                }
                catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
                {
                    return false;
                }
            }
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        private void Listen(bool on)
        {
            INotifyCollectionChanged source = itemsSource as INotifyCollectionChanged;
            if (source == null || changed == null)
            {
                return;
            }
            source.CollectionChanged -= OnDataChanged;
            if (on)
            {
                source.CollectionChanged += OnDataChanged;
            }
        }

        private void OnDataChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            points = null;
            EventHandler handler = changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads a binding's value from an item by binding a private property to it once.
        /// </summary>
        private sealed class ValueReader : DependencyObject
        {
            private static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
                "Value", typeof(object), typeof(ValueReader));

            public object Read(Binding binding, object item)
            {
                Binding once = new Binding
                {
                    Path = binding.Path,
                    Converter = binding.Converter,
                    ConverterParameter = binding.ConverterParameter,
                    ConverterCulture = binding.ConverterCulture,
                    Source = item,
                    Mode = BindingMode.OneTime
                };
                BindingOperations.SetBinding(this, ValueProperty, once);
                object value = GetValue(ValueProperty);
                BindingOperations.ClearBinding(this, ValueProperty);
                return value;
            }
        }
    }

    /// <summary>
    /// One drawable point of a series with its marker's opacity.
    /// </summary>
    internal struct PlotPoint
    {
        public readonly double X;
        public readonly double Y;
        public readonly double Opacity;

        public PlotPoint(double x, double y, double opacity)
        {
            X = x;
            Y = y;
            Opacity = opacity;
        }
    }
}
