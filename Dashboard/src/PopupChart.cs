using System.Windows.Controls.DataVisualization.Charting;

namespace Dashboard
{
    /// <summary>
    /// Document tab holding the chart that the real-time, whole-orbit and high-resolution graph
    /// handlers fill with series.
    /// </summary>
    public class PopupChart : AvalonDock.DocumentContent
    {
        public PopupChart()
        {
            TheChart = new Chart();
            Content = TheChart;
        }

        public Chart TheChart { get; private set; }
    }
}
