// Stand-in for the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit: a small working replacement with only the members this project calls.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public enum AxisOrientation
    {
        X,
        Y
    }

    /// <summary>
    /// An axis of a Chart.
    /// </summary>
    public interface IAxis
    {
    }

    /// <summary>
    /// A numeric axis; series that share one share its value scale.
    /// </summary>
    public class LinearAxis : IAxis
    {
        public object Title { get; set; }

        public AxisOrientation Orientation { get; set; }

        public bool ShowGridLines { get; set; }
    }
}
