/*
 * Holds a subsystem's live telemetry values keyed by data index, together with its id, description
 * and order. Add stores or replaces a value, and TelemetryValues returns a new snapshot collection
 * on every read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Dashboard
{
    public class Subsystem
    {
        Dictionary<Telemetry.DataIndex, TelemetryValue> telemetryValues = new Dictionary<Telemetry.DataIndex, TelemetryValue>();

        public ObservableCollection<TelemetryValue> TelemetryValues
        {
            get
            {
                return new ObservableCollection<TelemetryValue>(telemetryValues.Values);
            }
        }

        public Telemetry.SubsystemIndex id { get; private set; }
        public string description { get; private set; }

        public int order { get; private set; }

        public Subsystem(Telemetry.SubsystemIndex id, string description, int order)
        {
            this.id = id;
            this.description = description;
            this.order = order;
        }

        public void Add(TelemetryValue tv)
        {
            // A value whose index is already present replaces the earlier one, so each data index
            // appears at most once.
            telemetryValues[tv.dataIndex] = tv;
        }
    }
}
