// Stand-in for DynamicDataDisplay: a small working replacement with only the members this project calls.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// A full-height line at data X = Value inside a ChartPlotter.
    /// </summary>
    public class VerticalLine : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(VerticalLine),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke", typeof(Brush), typeof(VerticalLine),
            new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            ChartPlotter plotter = ChartPlotter.Of(this);
            if (plotter == null || Stroke == null)
            {
                return;
            }
            Rect area = plotter.PlotArea;
            double x = plotter.DataToScreen(new Point(Value, 0)).X;
            if (x >= area.Left && x <= area.Right)
            {
                dc.DrawLine(new Pen(Stroke, 1.5), new Point(x, area.Top), new Point(x, area.Bottom));
            }
        }
    }
}
