// Stand-in for Ookii.Dialogs.Wpf: a small working replacement with only the members this project calls.
using System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>
    /// Lets the user pick a folder, using the Windows Forms folder browser.
    /// </summary>
    public class VistaFolderBrowserDialog
    {
        public string Description { get; set; }

        /// <summary>
        /// Kept for callers; the Windows Forms folder browser always shows the description inside the dialog.
        /// </summary>
        public bool UseDescriptionForTitle { get; set; }

        public bool ShowNewFolderButton { get; set; } = true;

        public string SelectedPath { get; set; }

        /// <summary>
        /// Shows the dialog; returns true and updates SelectedPath when the user picks a folder.
        /// </summary>
        public bool? ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Description;
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                dialog.SelectedPath = SelectedPath;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
