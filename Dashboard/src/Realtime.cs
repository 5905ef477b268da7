/*
 * Pairs a display layout with the packet store so a view can reach both. CurrentPacket is read
 * from the store on every access, so it always returns the store's current packet.
 */
namespace Dashboard
{
    #region Layouts

    public class Realtime
    {
        LayoutBase layout;
        PacketDataStore packets;

        public Realtime(PacketDataStore packets, LayoutBase layout)
        {
            this.packets = packets;
            this.layout = layout;
        }

        public LayoutBase Layout { get { return layout; } }
        public Packet CurrentPacket { get { return packets.CurrentPacket; } }
    }

    #endregion
}
