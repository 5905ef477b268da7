/*
 * Builds the real-time display layout. The constructor registers thirteen subsystems with order
 * values 0 to 12 through AddSubsystem. Each gets chained AddTelemetryItem calls that go through
 * LayoutSubsystem, which also hands every item to this layout, so the layout and the group both
 * hold it. Some groups use the five-argument item constructor, whose short prefix is joined to the
 * label for the full description.
 */
using System.Collections.ObjectModel;


namespace Dashboard
{
    public class LayoutRealTime : LayoutBase
    {
        public LayoutRealTime()
        {
            // One validity item per board, with orders 0 to 6. All units are empty, so no
            // bracketed unit follows any of these labels.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_DATA_VALID, 
                "Data Collection", 0)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.DataValidAnts1, "Antenna Bus 1 (AntS)", "", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.DataValidAnts2, "Antenna Bus 2 (AntS)", "", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.DataValidEps, "Power Supply (EPS)", "", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.DataValidRf, "Radio Board (RF)", "", 3))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.DataValidPa, "Power Amplifier (PA)", "", 4))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.DataValidiMTQ, "iMTQ", "", 5))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.DataValidBob, "Interface Board (ASIB)", "", 6));

            // The two temperature items carry °C, while the four antenna status items have empty
            // units and so show no bracketed unit.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_ANTS, 
                "Antenna (AntS)", 1)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AntTempA, "Temperature A", "°C", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AntTempB, "Temperature B", "°C", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AntDeploy1, "Antenna 1 Status", "", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AntDeploy2, "Antenna 2 Status", "", 3))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AntDeploy3, "Antenna 3 Status", "", 4))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AntDeploy4, "Antenna 4 Status", "", 5))
                ;

            // The decode group has two items: an unitless error count at order 0 and a frequency
            // in Hz at order 1.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_DECODE,
                "Decoding", 2)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.DecodeErrorCount, "Error count", "", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.DecodeFrequency, "Frequency", "Hz", 1));

            // The mode and deployment flags all pass empty units. Items are stored by data index
            // in LayoutSubsystem, so each distinct DataIndex here gets its own entry whatever
            // order value it carries.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_SAT_MODE,
                "Satellite Mode", 3)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.InEclipse, "In Eclipse", "", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.InSafeMode, "In Safemode", "", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.HardwareABF, "Apply before flight", "", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.SoftwareABF, "SW deployment", "", 3))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.DeployWait, "SW deployment delay", "", 4));

            // Both readings are labelled in millivolts. The "3.3v" and "5.0v" in the labels name
            // the rail being measured, not the reading's unit.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_CCT_POWER, 
                "Power (CCT)", 4)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AsibBusVolt3_3, "3.3v Voltage", "mV", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AsibBusVolt5_0, "5.0v Voltage", "mV", 1));

            // The iMTQ group gives only the MCU temperature (°C) and the up time ("Sec.") a unit.
            // Mode, error and config set stay unitless.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_IMTQ,
                "iMTQ", 5)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.iMTQ_mode, "Mode", "", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.iMTQ_error, "Error", "", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.iMTQ_confset, "Config set", "", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.iMTQ_MCUtemp, "MCU temp.", "°C", 3))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.iMTQ_uptime, "Up Time", "Sec.", 4))
                ;

            // The radio group mixes units: kHz for Doppler, dBm for RSSI, °C for temperature and
            // mA for the three current readings, at orders 0 to 5.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_RF, 
                "Radio Board (RF)", 6)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.RfReceiverDoppler, "CMD RX Doppler", "kHz", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.RfReceiverRSSI, "CMD RX RSSI", "dBm", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.RfTemp, "Temp", "°C", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.RfReceiveCurrent, "3v3 RX Current", "mA", 3))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.RfTransmitCurrent3_3, "3.3v TX Current", "mA", 4))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.RfTransmitCurrent5_0, "5v TX Current", "mA", 5))
                ;

            // Both battery items use the five-argument constructor with short "Batt", so their
            // full descriptions become "Batt Voltage" and "Batt Temp". Both carry order 0.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_BATT, 
                "Battery", 7)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.BattVolt0, "Batt", "Voltage", "mV", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.BattTemp0, "Batt", "Temp", "°C", 0));

            // Only PaTemperature passes a short prefix, giving the full description "PA Temp". The
            // other three items have an empty prefix, so their full description equals their
            // label.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_PA, 
                "Power Amp (PA)", 8)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PaForwardPower, "Forward Power", "mW", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PaReversePower, "Reverse Power", "mW", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PaTemperature, "PA", "Temp", "°C", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PaCurrent, "Bus Current", "mA", 3));

            // Every X panel item passes "X" as its short prefix, giving full descriptions such as
            // "X Voltage" and "X + Sun Sensor". All four carry order 0, but they are stored
            // separately because each has a different data index.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_X_PANEL, 
                "X Panels", 9)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PanelVoltX, "X", "Voltage", "mV", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PanelCurrentX, "X", "Current", "mA", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AsibSunSensorXp, "X", "+ Sun Sensor", "Raw", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AsibSunSensorXm, "X", "- Sun Sensor", "Raw", 0));

            // Same pattern as the X panels, with prefix "Y" and the Y data indexes.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_Y_PANEL, 
                "Y Panels", 10)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PanelVoltY, "Y", "Voltage", "mV", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PanelCurrentY, "Y", "Current", "mA", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AsibSunSensorYp, "Y", "+ Sun Sensor", "Raw", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AsibSunSensorYm, "Y", "- Sun Sensor", "Raw", 0));

            // Same pattern again, with prefix "Z" and the Z data indexes.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_Z_PANEL, 
                "Z Panels", 11)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PanelVoltZ, "Z", "Voltage", "mV", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PanelCurrentZ, "Z", "Current", "mA", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AsibSunSensorZp, "Z", "+ Sun Sensor", "Raw", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.AsibSunSensorZm, "Z", "- Sun Sensor", "Raw", 0));

            // The power supply group lists ten items with orders 0 to 9. Currents are in mA,
            // converter temperatures in °C, and the counts, reset cause and tracking mode are
            // unitless.
            AddSubsystem(
                Telemetry.SubsystemIndex.RT_EPS, 
                "Power (EPS)", 12)
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.SystemCurrentTotal, "Bus Current", "mA", 0))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PanelCurrentTotal, "Panel Current", "mA", 1))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.EpsConvTemp1, "Boost Conv1 Temp", "°C", 2))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.EpsConvTemp2, "Boost Conv2 Temp", "°C", 3))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.EpsConvTemp3, "Boost Conv3 Temp", "°C", 4))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.RebootCount, "Reboot Count", "", 5))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.ResetCause, "Reset Cause", "", 6))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.ChannelCurrent5_0, "Channel current 5.0v", "mA", 7))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.LatchCount5_0, "Latch Count 5.0v", "", 8))
                .AddTelemetryItem(new LayoutTelemetryItem(Telemetry.DataIndex.PptTrackingMode, "Power Tracking Mode", "", 9))
                ;
        }

    }
}
