// Stand-in for the WPF Toolkit's System.Windows.Controls.DataVisualization.Toolkit: a small working replacement with only the members this project calls.
namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// The marker of one data point; the Chart draws it with this control's Opacity.
    /// </summary>
    public class DataPoint : Control
    {
    }

    public class LineDataPoint : DataPoint
    {
    }
}
