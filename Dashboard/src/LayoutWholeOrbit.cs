/*
 * Builds the whole-orbit layout from four subsystems: board temperatures, panel temperatures,
 * panel sun sensors and power supply. Each is registered through AddSubsystem with chained
 * AddTelemetryItem calls. Every item uses the four-argument constructor, so its full description
 * is its plain label.
 */
namespace Dashboard
{
    public class LayoutWholeOrbit : LayoutBase
    {
        public LayoutWholeOrbit()
        {
            // Board temperature group with order value 1. Its three items, all in °C, carry orders
            // 1 to 3.
            AddSubsystem(
                Telemetry.SubsystemIndex.WO_BOARD_TEMPS, 
                "WO Board Temperature", 1)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoTempMcu, "CCT Microcontroller", "°C", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoTempRf, "RF Crystal", "°C", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoTempPa, "Power Amplifier", "°C", 3));

            // Panel temperature group with order value 2, holding one °C reading per panel face,
            // X+ through Z-, at orders 1 to 6.
            AddSubsystem(
                Telemetry.SubsystemIndex.WO_PANEL_TEMPS, 
                "WO Panel Temperature", 2)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoPanelTempXp, "Temperature X+", "°C", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoPanelTempXm, "Temperature X-", "°C", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoPanelTempYp, "Temperature Y+", "°C", 3))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoPanelTempYm, "Temperature Y-", "°C", 4))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoPanelTempZp, "Temperature Z+", "°C", 5))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoPanelTempZm, "Temperature Z-", "°C", 6));

            // Registered third but given order value 4, while WO_EPS below is registered fourth
            // with order 3. Each LayoutSubsystem stores the value passed here, not its
            // registration position.
            AddSubsystem(
                Telemetry.SubsystemIndex.WO_PANEL_SUN_SENSOR, 
                "WO Panel Sun Sensor", 4)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoSunSensorXp, "Panel X+", "raw", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoSunSensorXm, "Panel X-", "raw", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoSunSensorYp, "Panel Y+", "raw", 3))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoSunSensorYm, "Panel Y-", "raw", 4))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoSunSensorZp, "Panel Z+", "raw", 5))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoSunSensorZm, "Panel Z-", "raw", 6));

            // The currents are in mA, the battery voltage in mV and the battery temperature in °C,
            // at item orders 1 to 4.
            AddSubsystem(
                Telemetry.SubsystemIndex.WO_EPS, 
                "WO Power Supply", 3)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoPanelCurrent, "Total Panel Current", "mA", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoSystemCurrent, "Total System Current", "mA", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoBatteryVoltage, "Battery Voltage", "mV", 3))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.WoBatteryTemp, "Battery Temperature", "°C", 4));
        }
    }
}
