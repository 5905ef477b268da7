/*
 * Groups layout telemetry items under a subsystem id, description and order. AddTelemetryItem
 * registers each item with the owning LayoutBase first, then in a local dictionary keyed by data
 * index. It returns this so that calls can be chained. TelemetryItems builds a new snapshot
 * collection from that dictionary on every read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Dashboard
{
    public class LayoutSubsystem
    {
        /// <summary>
        /// Keyed by data index, so a second item with the same index replaces the first within this
        /// group.
        /// </summary>
        private Dictionary<Telemetry.DataIndex, LayoutTelemetryItem> telemetryItems = new Dictionary<Telemetry.DataIndex, LayoutTelemetryItem>();

        private LayoutBase parent;

        public ObservableCollection<LayoutTelemetryItem> TelemetryItems
        {
            get
            {
                // A new collection is made on each get. Edits to it don't reach the dictionary,
                // and items added later don't appear in a copy taken earlier.
                return new ObservableCollection<LayoutTelemetryItem>(telemetryItems.Values);
            }
        }

        public Telemetry.SubsystemIndex id { get; private set; }
        public string description { get; private set; }

        public int order { get; private set; }

        public LayoutSubsystem(Telemetry.SubsystemIndex id, string description, int order, LayoutBase parent)
        {
            this.parent = parent;
            this.id = id;
            this.description = description;
            this.order = order;
        }

        public LayoutSubsystem AddTelemetryItem(LayoutTelemetryItem tv)
        {
            // If parent is null, this line throws NullReferenceException before the item is stored
            // locally.
            parent.AddTelemetryItem(tv);
            telemetryItems[tv.dataIndex] = tv;
            return this;
        }
    }
}
