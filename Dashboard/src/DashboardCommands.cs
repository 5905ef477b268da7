using System.Windows.Input;

namespace Dashboard
{
    /// <summary>
    /// Routed commands of the main menu; Window1 binds their handlers.
    /// </summary>
    public static class DashboardCommands
    {
        public static readonly RoutedUICommand ShowSettings = new RoutedUICommand("Settings", "ShowSettings", typeof(DashboardCommands));
        public static readonly RoutedUICommand CaptureFromDongle = new RoutedUICommand("Capture From Dongle", "CaptureFromDongle", typeof(DashboardCommands));
    }
}
