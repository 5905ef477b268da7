using System;
using System.Collections.Generic;
using System.ComponentModel; // INotifyPropertyChanged implementation
using static Dashboard.Telemetry;

namespace Dashboard
{
    public class LayoutBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Key: DataIndex of the telemetry item
        /// Value: LayoutItem associates with it
        /// (unlike subsystems, telemetry items will not show up individually on layout page
        /// so there is no need to print out telemetry items attached to this layout. But for
        /// other pages that use individual telemetry item strorage, such as TM packets and event log
        /// names of detail are needed)
        /// </summary>
        Dictionary<DataIndex, LayoutTelemetryItem> telemetryItems = new Dictionary<DataIndex, LayoutTelemetryItem>();
        public Dictionary<DataIndex, LayoutTelemetryItem> TelemetryItems
        {
            get { return telemetryItems; }
            // Assignments are ignored; the same dictionary instance is always returned.
            set { }
        }

        Dictionary<SubsystemIndex, LayoutSubsystem> subsystems = new Dictionary<SubsystemIndex, LayoutSubsystem>();
        public Dictionary<SubsystemIndex, LayoutSubsystem> Subsystems
        {
            get { return subsystems; }
            set { }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String info)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public Dictionary<SubsystemIndex, LayoutSubsystem>.ValueCollection SubsystemsLayout
        {
            // Live view of the dictionary: it shows later additions, and its enumeration order
            // does not follow the order argument.
            get { return subsystems.Values; }
            set { }
        }

        internal void AddTelemetryItem(LayoutTelemetryItem tv)
        {
            // A second item with the same dataIndex overwrites the first instead of throwing.
            telemetryItems[tv.dataIndex] = tv;
        }

        protected LayoutSubsystem AddSubsystem(SubsystemIndex subsystemIndex, String description, int order)
        {
            LayoutSubsystem ss = new LayoutSubsystem(subsystemIndex, description, order, this);
            // Indexer assignment replaces any subsystem already stored under this index, so the
            // earlier one drops out of Subsystems and SubsystemsLayout.
            subsystems[subsystemIndex] = ss;
            return ss;
        }

    }
}
