/*
 * Describes one telemetry value for display: its data index, label, optional short subsystem
 * prefix, units and order value. The derived display strings are rebuilt from these fields on each
 * read.
 */
namespace Dashboard
{
    public class LayoutTelemetryItem
    {
        public string description { get; private set; }
        public string subsystemShort { get; private set; }

        public string fullDescription
        {
            get
            {
                // For example, prefix "X" and description "Voltage" give "X Voltage". An empty or
                // null prefix gives just the description, with no leading space.
                return (string.IsNullOrEmpty(subsystemShort) ? "" : subsystemShort + " ") + description;
            }
        }

        public string uniqueDescription
        {
            get
            {
                // Uses the enum member name of dataIndex, so two items share this string only if
                // they share a data index.
                return dataIndex.ToString();
            }
        }

        public Telemetry.DataIndex dataIndex { get; protected set; }
        public string units { get; private set; }
        public string unitsWithBrackets
        {
            get
            {
                // For example, "mV" gives "(mV)", while empty or null units give an empty string.
                if (!string.IsNullOrEmpty(units))
                    return "(" + units + ")";
                return "";
            }
            // The setter discards any value it is given, so the property always reflects units.
            private set { }
        }
        public int order { get; private set; }

        public LayoutTelemetryItem(Telemetry.DataIndex dataIndex, string description, string units, int order)
        {
            this.dataIndex = dataIndex;
            // The prefix is set to empty rather than left null, so fullDescription equals
            // description for items built with this constructor.
            subsystemShort = "";
            this.description = description;
            this.units = units;
            this.order = order;
        }

        public LayoutTelemetryItem(Telemetry.DataIndex dataIndex, string subsystemShort, string description, string units, int order)
        {
            this.dataIndex = dataIndex;
            this.subsystemShort = subsystemShort;
            this.description = description;
            this.units = units;
            this.order = order;
        }
    }
}
