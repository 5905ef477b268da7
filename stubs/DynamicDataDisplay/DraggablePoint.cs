// Stand-in for DynamicDataDisplay: a small working replacement with only the members this project calls.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// A small handle at Position (data coordinates) that the user can drag inside a ChartPlotter.
    /// </summary>
    public class DraggablePoint : FrameworkElement
    {
        internal const double HandleSize = 12;

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            "Position", typeof(Point), typeof(DraggablePoint),
            new FrameworkPropertyMetadata(new Point(), OnPositionChanged));

        public DraggablePoint()
        {
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Raised whenever Position changes, by dragging or from code.
        /// </summary>
        public event EventHandler PositionChanged;

        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DraggablePoint point = (DraggablePoint)d;
            ChartPlotter plotter = ChartPlotter.Of(point);
            if (plotter != null)
            {
                plotter.InvalidateArrange();
            }
            EventHandler handler = point.PositionChanged;
            if (handler != null)
            {
                handler(point, EventArgs.Empty);
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            Point centre = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
            dc.DrawEllipse(Brushes.Orange, new Pen(Brushes.Black, 1), centre, HandleSize / 2 - 1, HandleSize / 2 - 1);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (CaptureMouse())
            {
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            ChartPlotter plotter = ChartPlotter.Of(this);
            if (IsMouseCaptured && plotter != null)
            {
                Position = plotter.ScreenToData(e.GetPosition(plotter));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                e.Handled = true;
            }
        }
    }
}
