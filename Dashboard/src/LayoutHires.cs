/*
 * Builds the high-resolution display layout. The constructor registers two subsystems with
 * LayoutBase through AddSubsystem. Each is followed by chained AddTelemetryItem calls that attach
 * items by data index, label, unit and order value, so every item lands both in its group and in
 * the layout.
 */
namespace Dashboard
{
    public class LayoutHires : LayoutBase
    {
        public LayoutHires()
        {
            // The six sun sensor items use the four-argument constructor, so each full description
            // is just its panel label, such as "Panel X+", shown with "(raw)" units.
            AddSubsystem(
                Telemetry.SubsystemIndex.HR_PANEL_SUN_SENSOR, 
                "HR Panel Sun Sensor", 1)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.HrSunSensorXp, "Panel X+", "raw", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.HrSunSensorXm, "Panel X-", "raw", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.HrSunSensorYp, "Panel Y+", "raw", 3))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.HrSunSensorYm, "Panel Y-", "raw", 4))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.HrSunSensorZp, "Panel Z+", "raw", 5))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.HrSunSensorZm, "Panel Z-", "raw", 6));

            // The magnetometer items pass an empty units string, so their unitsWithBrackets is
            // empty rather than "()".
            AddSubsystem(Telemetry.SubsystemIndex.HR_IMTQ, "HR iMTQ Magnetometer", 2)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.HrIMtqMagX, "Magnetic Field X", "", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.HrIMtqMagY, "Magnetic Field Y", "", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.HrIMtqMagZ, "Magnetic Field Z", "", 3));
        }

    }
}
