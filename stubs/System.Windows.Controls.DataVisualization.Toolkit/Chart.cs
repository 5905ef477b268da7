// Stand-in for the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit: a small working replacement with only the members this project calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// Draws its line series against a shared X scale, one Y scale per DependentRangeAxis,
    /// with a column of labels per Y axis on the left and a legend on the right.
    /// </summary>
    public class Chart : Control
    {
        private const double AxisWidth = 64;
        private const double Pad = 10;
        private const double XLabelHeight = 24;

        /// <summary>
        /// Series colours cycle through this fixed list by series index; the toolkit's Chart takes
        /// them from its Palette property, which this stub does not have.
        /// </summary>
        private static readonly Brush[] Palette =
        {
            Brushes.SteelBlue, Brushes.OrangeRed, Brushes.ForestGreen, Brushes.DarkViolet,
            Brushes.Goldenrod, Brushes.Teal, Brushes.Crimson, Brushes.SaddleBrown
        };

        private static readonly double[] DateSteps =
        {
            1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 10800, 21600, 43200, 86400
        };

        private List<LineSeries> attached = new List<LineSeries>();

        public Chart()
        {
            Axes = new ObservableCollection<IAxis>();
            Series = new ObservableCollection<LineSeries>();
            Axes.CollectionChanged += (sender, e) => InvalidateVisual();
            Series.CollectionChanged += OnSeriesCollectionChanged;
        }

        public ObservableCollection<IAxis> Axes { get; private set; }

        public ObservableCollection<LineSeries> Series { get; private set; }

        private void OnSeriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Compared with the list kept, so a Reset (which names no old items) detaches too.
            foreach (LineSeries series in attached)
            {
                if (series != null && !Series.Contains(series))
                {
                    series.Detach();
                }
            }
            foreach (LineSeries series in Series)
            {
                if (series != null && !attached.Contains(series))
                {
                    series.Attach(OnSeriesDataChanged);
                }
            }
            attached = new List<LineSeries>(Series);
            InvalidateVisual();
        }

        private void OnSeriesDataChanged(object sender, EventArgs e)
        {
            // Sources may grow on another thread; redrawing is coalesced by the render pass.
            if (Dispatcher.CheckAccess())
            {
                InvalidateVisual();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(InvalidateVisual));
            }
        }

        /// <summary>
        /// Axes, grid lines, series and legend are all drawn here in one pass, whereas the
        /// toolkit's Chart builds them from templated controls.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            Size size = RenderSize;
            if (Background != null)
            {
                dc.DrawRectangle(Background, null, new Rect(size));
            }

            // Gather the points, the shared X range, and each Y axis with its range.
            List<LineSeries> shown = new List<LineSeries>();
            List<List<PlotPoint>> data = new List<List<PlotPoint>>();
            List<IAxis> axes = new List<IAxis>();
            List<Scale> yScales = new List<Scale>();
            Scale xScale = new Scale();
            bool xIsDate = false;
            foreach (LineSeries series in Series)
            {
                if (series == null)
                {
                    continue;
                }
                List<PlotPoint> points = series.GetPoints();
                int axis = axes.IndexOf(series.DependentRangeAxis);
                if (axis < 0)
                {
                    axis = axes.Count;
                    axes.Add(series.DependentRangeAxis);
                    yScales.Add(new Scale());
                }
                foreach (PlotPoint p in points)
                {
                    xScale.Include(p.X);
                    yScales[axis].Include(p.Y);
                }
                xIsDate |= series.IndependentIsDate;
                shown.Add(series);
                data.Add(points);
            }
            xScale.Widen();
            foreach (Scale scale in yScales)
            {
                scale.Widen();
            }

            // Legend width from the longest title, at most a third of the chart.
            double legendWidth = 0;
            List<FormattedText> titles = new List<FormattedText>();
            foreach (LineSeries series in shown)
            {
                FormattedText title = Text(series.Title == null ? "" : series.Title.ToString());
                titles.Add(title);
                legendWidth = Math.Max(legendWidth, Math.Min(title.Width + 24, size.Width / 3));
            }

            double left = axes.Count > 0 ? axes.Count * AxisWidth : Pad;
            Rect plot = new Rect(left, Pad, size.Width - left - legendWidth - 2 * Pad, size.Height - Pad - XLabelHeight);
            if (plot.Width < 10 || plot.Height < 10)
            {
                return;
            }
            Pen framePen = new Pen(Brushes.Gray, 1);
            Pen gridPen = new Pen(Brushes.LightGray, 0.5);
            dc.DrawRectangle(null, framePen, plot);

            for (int i = 0; i < axes.Count; i++)
            {
                DrawYAxis(dc, axes[i] as LinearAxis, yScales[i], plot, i * AxisWidth, framePen, gridPen);
            }
            DrawXAxis(dc, xScale, xIsDate, plot, framePen);

            dc.PushClip(new RectangleGeometry(plot));
            for (int i = 0; i < shown.Count; i++)
            {
                DrawSeries(dc, data[i], xScale, yScales[axes.IndexOf(shown[i].DependentRangeAxis)], plot, Palette[i % Palette.Length]);
            }
            dc.Pop();

            for (int i = 0; i < titles.Count; i++)
            {
                double y = plot.Top + i * (titles[i].Height + 4);
                double x = plot.Right + Pad;
                titles[i].MaxTextWidth = Math.Max(1, legendWidth - 18);
                titles[i].MaxLineCount = 1;
                titles[i].Trimming = TextTrimming.CharacterEllipsis;
                dc.DrawLine(new Pen(Palette[i % Palette.Length], 2), new Point(x, y + titles[i].Height / 2), new Point(x + 14, y + titles[i].Height / 2));
                dc.DrawText(titles[i], new Point(x + 18, y));
            }
        }

        private void DrawYAxis(DrawingContext dc, LinearAxis axis, Scale scale, Rect plot, double columnLeft, Pen framePen, Pen gridPen)
        {
            double right = columnLeft + AxisWidth;
            dc.DrawLine(framePen, new Point(right, plot.Top), new Point(right, plot.Bottom));

            // Each Y range and its tick spacing come only from the data, widened when it is flat
            // or empty; no Minimum, Maximum or Interval is read from the axis, unlike the
            // toolkit's LinearAxis.
            double step = AxisTicks.NiceStep((scale.Max - scale.Min) / 5);
            foreach (double v in AxisTicks.Ticks(scale.Min, scale.Max, step))
            {
                double y = scale.Map(v, plot.Bottom, plot.Top);
                FormattedText label = Text(v.ToString("F" + Decimals(step), CultureInfo.CurrentCulture));
                dc.DrawLine(framePen, new Point(right - 3, y), new Point(right, y));
                dc.DrawText(label, new Point(right - 5 - label.Width, y - label.Height / 2));
                if (axis != null && axis.ShowGridLines)
                {
                    dc.DrawLine(gridPen, new Point(plot.Left, y), new Point(plot.Right, y));
                }
            }

            if (axis != null && axis.Title != null)
            {
                // The title runs upwards along the left of the column.
                FormattedText title = Text(axis.Title.ToString());
                title.MaxTextWidth = plot.Height;
                title.MaxLineCount = 1;
                title.Trimming = TextTrimming.CharacterEllipsis;
                Point centre = new Point(columnLeft + 2 + title.Height / 2, plot.Top + plot.Height / 2);
                dc.PushTransform(new RotateTransform(-90, centre.X, centre.Y));
                dc.DrawText(title, new Point(centre.X - title.Width / 2, centre.Y - title.Height / 2));
                dc.Pop();
            }
        }

        private void DrawXAxis(DrawingContext dc, Scale scale, bool isDate, Rect plot, Pen framePen)
        {
            double raw = (scale.Max - scale.Min) / 5;
            double step = isDate ? DateStep(raw) : AxisTicks.NiceStep(raw);
            string format = !isDate ? "F" + Decimals(step) : scale.Max - scale.Min < 2 * 86400 ? "HH:mm:ss" : "dd MMM HH:mm";
            foreach (double v in AxisTicks.Ticks(scale.Min, scale.Max, step))
            {
                double x = scale.Map(v, plot.Left, plot.Right);
                string text = isDate
                    ? new DateTime((long)(v * TimeSpan.TicksPerSecond)).ToString(format, CultureInfo.CurrentCulture)
                    : v.ToString(format, CultureInfo.CurrentCulture);
                FormattedText label = Text(text);
                dc.DrawLine(framePen, new Point(x, plot.Bottom), new Point(x, plot.Bottom + 3));
                dc.DrawText(label, new Point(x - label.Width / 2, plot.Bottom + 4));
            }
        }

        private static void DrawSeries(DrawingContext dc, List<PlotPoint> points, Scale xScale, Scale yScale, Rect plot, Brush brush)
        {
            StreamGeometry line = new StreamGeometry();
            using (StreamGeometryContext context = line.Open())
            {
                for (int i = 0; i < points.Count; i++)
                {
                    Point p = new Point(xScale.Map(points[i].X, plot.Left, plot.Right), yScale.Map(points[i].Y, plot.Bottom, plot.Top));
                    if (i == 0)
                    {
                        context.BeginFigure(p, false, false);
                    }
                    else
                    {
                        context.LineTo(p, true, false);
                    }
                }
            }
            line.Freeze();
            dc.DrawGeometry(null, new Pen(brush, 1.5), line);

            foreach (PlotPoint point in points)
            {
                // Markers are plain circles, and a point with zero or negative opacity gets none,
                // though the line still passes through it; the toolkit's LineSeries shows each
                // data point as its own control.
                if (point.Opacity <= 0)
                {
                    continue;
                }
                Point p = new Point(xScale.Map(point.X, plot.Left, plot.Right), yScale.Map(point.Y, plot.Bottom, plot.Top));
                dc.PushOpacity(Math.Min(1, point.Opacity));
                dc.DrawEllipse(brush, null, p, 3, 3);
                dc.Pop();
            }
        }

        private FormattedText Text(string text)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FontSize, Foreground ?? Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        /// <summary>
        /// A step in seconds that falls on whole seconds, minutes, hours or days.
        /// </summary>
        private static double DateStep(double raw)
        {
            foreach (double step in DateSteps)
            {
                if (step >= raw)
                {
                    return step;
                }
            }
            return AxisTicks.NiceStep(raw / 86400) * 86400;
        }

        private static int Decimals(double step)
        {
            return Math.Max(0, Math.Min(10, (int)-Math.Floor(Math.Log10(step))));
        }

        /// <summary>
        /// A value range mapped linearly onto a screen range.
        /// </summary>
        private sealed class Scale
        {
            public double Min = double.PositiveInfinity;
            public double Max = double.NegativeInfinity;

            public void Include(double v)
            {
                Min = Math.Min(Min, v);
                Max = Math.Max(Max, v);
            }

            /// <summary>
            /// Gives an empty or flat range some width so it can be mapped.
            /// </summary>
            public void Widen()
            {
                if (Min > Max)
                {
                    Min = 0;
                    Max = 1;
                }
                else if (Min == Max)
                {
                    Min -= 1;
                    Max += 1;
                }
            }

            public double Map(double v, double from, double to)
            {
                return from + (v - Min) / (Max - Min) * (to - from);
            }
        }
    }
}
