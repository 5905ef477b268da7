// Stand-in for DynamicDataDisplay: a small working replacement with only the members this project calls.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// A polyline through Points (data coordinates) inside a ChartPlotter.
    /// </summary>
    public class LineGraph : FrameworkElement
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
            "Points", typeof(PointCollection), typeof(LineGraph),
            new FrameworkPropertyMetadata(null, ChartPlotter.OnChildChanged));

        public PointCollection Points
        {
            get { return (PointCollection)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            ChartPlotter plotter = ChartPlotter.Of(this);
            PointCollection points = Points;
            if (plotter == null || points == null)
            {
                return;
            }

            // Non-finite points break the line into separate figures.
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                bool started = false;
                foreach (Point p in points)
                {
                    Point s = plotter.DataToScreen(p);
                    if (!ChartPlotter.IsFinite(s.X) || !ChartPlotter.IsFinite(s.Y))
                    {
                        started = false;
                    }
                    else if (started)
                    {
                        context.LineTo(s, true, false);
                    }
                    else
                    {
                        context.BeginFigure(s, false, false);
                        started = true;
                    }
                }
            }
            geometry.Freeze();

            dc.PushClip(new RectangleGeometry(plotter.PlotArea));
            dc.DrawGeometry(null, new Pen(Brushes.SteelBlue, 1.0), geometry);
            dc.Pop();
        }
    }
}
