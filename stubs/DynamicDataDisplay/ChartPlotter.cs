// Stand-in for DynamicDataDisplay: a small working replacement with only the members this project calls.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// Panel whose children draw in data coordinates (X = frequency in Hz, Y = magnitude).
    /// It maps data to screen for them and draws tick labels round the plot area.
    /// </summary>
    public class ChartPlotter : Panel
    {
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(
            "Visible", typeof(Rect), typeof(ChartPlotter),
            new FrameworkPropertyMetadata(Rect.Empty, OnChildChanged));

        private const double LeftMargin = 60;
        private const double RightMargin = 12;
        private const double TopMargin = 8;
        private const double BottomMargin = 22;

        private Rect plotArea = new Rect(0, 0, 1, 1);
        private Rect dataRect = new Rect(0, 0, 1, 1);

        public ChartPlotter()
        {
            ClipToBounds = true;
        }

        /// <summary>
        /// The data range shown; Rect.Empty fits all LineGraph points.
        /// </summary>
        public Rect Visible
        {
            get { return (Rect)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        /// <summary>
        /// The plot area in the plotter's own coordinates.
        /// </summary>
        internal Rect PlotArea
        {
            get { return plotArea; }
        }

        internal static ChartPlotter Of(DependencyObject child)
        {
            return VisualTreeHelper.GetParent(child) as ChartPlotter;
        }

        /// <summary>
        /// Property callback for anything that changes what the plotter or its children show.
        /// </summary>
        internal static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChartPlotter plotter = d as ChartPlotter ?? Of(d);
            if (plotter != null)
            {
                plotter.Refresh();
            }
        }

        internal void Refresh()
        {
            InvalidateArrange();
            InvalidateVisual();
            foreach (UIElement child in InternalChildren)
            {
                child.InvalidateVisual();
            }
        }

        internal Point DataToScreen(Point p)
        {
            return new Point(
                plotArea.Left + (p.X - dataRect.X) / dataRect.Width * plotArea.Width,
                plotArea.Bottom - (p.Y - dataRect.Y) / dataRect.Height * plotArea.Height);
        }

        /// <summary>
        /// Converts a point in plotter coordinates, clamped to the plot area, to data coordinates.
        /// </summary>
        internal Point ScreenToData(Point s)
        {
            s = ClampToPlot(s);
            return new Point(
                dataRect.X + (s.X - plotArea.Left) / plotArea.Width * dataRect.Width,
                dataRect.Y + (plotArea.Bottom - s.Y) / plotArea.Height * dataRect.Height);
        }

        internal Point ClampToPlot(Point s)
        {
            if (double.IsNaN(s.X) || double.IsNaN(s.Y))
            {
                return plotArea.TopLeft;
            }
            return new Point(
                Math.Max(plotArea.Left, Math.Min(plotArea.Right, s.X)),
                Math.Max(plotArea.Top, Math.Min(plotArea.Bottom, s.Y)));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(availableSize);
            }
            return new Size(
                double.IsInfinity(availableSize.Width) ? 300 : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? 200 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            plotArea = new Rect(LeftMargin, TopMargin,
                Math.Max(1, finalSize.Width - LeftMargin - RightMargin),
                Math.Max(1, finalSize.Height - TopMargin - BottomMargin));
            dataRect = ComputeDataRect();

            foreach (UIElement child in InternalChildren)
            {
                DraggablePoint handle = child as DraggablePoint;
                if (handle == null)
                {
                    child.Arrange(new Rect(finalSize));
                    continue;
                }
                Point p = ClampToPlot(DataToScreen(handle.Position));
                double half = DraggablePoint.HandleSize / 2;
                child.Arrange(new Rect(p.X - half, p.Y - half, DraggablePoint.HandleSize, DraggablePoint.HandleSize));
            }
            return finalSize;
        }

        private Rect ComputeDataRect()
        {
            Rect r = Visible;
            if (r.IsEmpty)
            {
                foreach (UIElement child in InternalChildren)
                {
                    LineGraph graph = child as LineGraph;
                    if (graph == null || graph.Points == null)
                    {
                        continue;
                    }
                    foreach (Point p in graph.Points)
                    {
                        if (IsFinite(p.X) && IsFinite(p.Y))
                        {
                            r.Union(p);
                        }
                    }
                }
                if (r.IsEmpty)
                {
                    r = new Rect(0, 0, 1, 1);
                }
            }
            if (r.Width <= 0)
            {
                r = new Rect(r.X - 0.5, r.Y, 1, r.Height);
            }
            if (r.Height <= 0)
            {
                r = new Rect(r.X, r.Y - 0.5, r.Width, 1);
            }
            return r;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Pen pen = new Pen(Brushes.Gray, 1);
            dc.DrawRectangle(null, pen, plotArea);

            double step = AxisTicks.NiceStep(dataRect.Width / 5);
            foreach (double v in AxisTicks.Ticks(dataRect.X, dataRect.Right, step))
            {
                double x = DataToScreen(new Point(v, 0)).X;
                FormattedText text = Label(v, step);
                dc.DrawLine(pen, new Point(x, plotArea.Bottom), new Point(x, plotArea.Bottom + 4));
                dc.DrawText(text, new Point(x - text.Width / 2, plotArea.Bottom + 5));
            }

            step = AxisTicks.NiceStep(dataRect.Height / 5);
            foreach (double v in AxisTicks.Ticks(dataRect.Y, dataRect.Bottom, step))
            {
                double y = DataToScreen(new Point(0, v)).Y;
                FormattedText text = Label(v, step);
                dc.DrawLine(pen, new Point(plotArea.Left - 4, y), new Point(plotArea.Left, y));
                dc.DrawText(text, new Point(plotArea.Left - 6 - text.Width, y - text.Height / 2));
            }
        }

        private FormattedText Label(double value, double step)
        {
            int decimals = Math.Max(0, Math.Min(10, (int)-Math.Floor(Math.Log10(step))));
            return new FormattedText(
                value.ToString("F" + decimals, CultureInfo.CurrentCulture),
                CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                10, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        internal static bool IsFinite(double v)
        {
            return !double.IsNaN(v) && !double.IsInfinity(v);
        }
    }
}
