using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Dashboard
{
    /// <summary>
    /// Keeps every received packet in arrival order, and one current packet that each new packet
    /// updates in place, so a value missing from the newest frame keeps its latest earlier value.
    /// </summary>
    public class PacketDataStore : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<Packet> packets = new ObservableCollection<Packet>();
        private Packet currentPacket = new Packet(new byte[0], 0, 0, DateTime.MinValue);

        public ObservableCollection<Packet> Packets
        {
            get { return packets; }
            set { }
        }

        /// <summary>
        /// Always the same object, so bindings to it follow every update.
        /// </summary>
        public Packet CurrentPacket
        {
            get { return currentPacket; }
            set { }
        }

        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// The new packet first takes the values it lacks from the current one, so every stored
        /// packet carries each value seen so far.
        /// </summary>
        public void Add(Packet packet)
        {
            lock (packets)
            {
                packet.AddMissingTelemetry(currentPacket);
                currentPacket.Update(packet);
                packets.Add(packet);
            }
            NotifyPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Empties the store and resets the current packet to an empty frame.
        /// </summary>
        public void Clear()
        {
            lock (packets)
            {
                packets.Clear();
                currentPacket.Update(new byte[0], 0, 0, DateTime.MinValue);
            }
            NotifyPropertyChanged(string.Empty);
        }
    }
}
