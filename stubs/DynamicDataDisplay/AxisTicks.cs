// Stand-in for DynamicDataDisplay: a small working replacement with only the members this project
// calls. The charting stand-in compiles this file too.
using System;

/// <summary>
/// Where the tick labels of an axis fall.
/// </summary>
internal static class AxisTicks
{
    internal static double[] Ticks(double min, double max, double step)
    {
        if (!(step > 0) || double.IsInfinity(step))
        {
            return new double[0];
        }
        double first = Math.Ceiling(min / step);
        int count = (int)Math.Min(100, Math.Floor(max / step) - first + 1);
        double[] ticks = new double[Math.Max(0, count)];
        for (int i = 0; i < ticks.Length; i++)
        {
            ticks[i] = (first + i) * step;
        }
        return ticks;
    }

    /// <summary>
    /// Rounds a raw step up to 1, 2 or 5 times a power of ten.
    /// </summary>
    internal static double NiceStep(double raw)
    {
        double power = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        double f = raw / power;
        return (f < 1.5 ? 1 : f < 3.5 ? 2 : f < 7.5 ? 5 : 10) * power;
    }
}
