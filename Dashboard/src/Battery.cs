/*
 * Groups the telemetry values for one numbered battery, looking each up once in the constructor
 * and exposing them through read-only properties.
 */
namespace Dashboard
{
    public class Battery
    {
        private int _batteryNumber;
        private TelemetryValue _voltage;
        private TelemetryValue _currentDirection;
        private TelemetryValue _current;
        private TelemetryValue _temp;

        public int BatteryNumber
        {
            get { return _batteryNumber; }
        }

        public string Name
        {
            // Every battery returns the same text; BatteryNumber tells them apart.
            get { return @"Battery"; }
        }

        public TelemetryValue Voltage
        {
            get { return _voltage; }
        }

        public TelemetryValue Current
        {
            get { return _current; }
        }

        public TelemetryValue CurrentDirection
        {
            get { return _currentDirection; }
        }

        public TelemetryValue Temperature
        {
            get { return _temp; }
        }

        public Battery(int batteryNumber, Telemetry telemetry)
        {
            _batteryNumber = batteryNumber;
            // Keys are built from the number, e.g. battery 2 reads "BattVolt2" and "BattTemp2".
            _voltage = telemetry.Get($@"BattVolt{_batteryNumber}");
            // Current and direction both take the nullvalue entry rather than a per-battery key.
            _current = telemetry.Get(Telemetry.DataIndex.nullvalue);
            _currentDirection = telemetry.Get(Telemetry.DataIndex.nullvalue);
            _temp = telemetry.Get($@"BattTemp{_batteryNumber}");
        }
    }
}
