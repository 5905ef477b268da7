/*
 * Describes one audio device by numeric id, host API name and display name; UniqueName joins the
 * last two with a pipe, e.g. "A|B".
 */
namespace Dashboard
{
    public class AudioDevice
    {
        public AudioDevice(int id, string hostApiName, string displayName)
        {
            Id = id;
            DisplayName = displayName;
            HostApiName = hostApiName;
        }

        public int Id { get; set; }
        public string HostApiName { get; set; }
        public string DisplayName { get; set; } // Drop Down List
        public string UniqueName { get { return HostApiName + "|" + DisplayName; } }
    }
}
