/*
 * A dockable document panel that edits the application's stored user settings. Apply writes the
 * current in-memory values to storage, and Reset rereads them, dropping unsaved changes. The two
 * folder fields (logging output and image cache) each have a browse button and a default button.
 * These buttons only set text box contents; they never touch the settings object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AvalonDock;

namespace Dashboard
{
    public partial class SettingsPanel : DocumentContent
    {
        public SettingsPanel()
        {
            InitializeComponent();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Save();
        }

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Reload();
        }

        private void FolderSelectButton_Click(object sender, RoutedEventArgs e)
        {
            Ookii.Dialogs.Wpf.VistaFolderBrowserDialog folderDialog = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();
            folderDialog.Description = "JY1Sat Dashboard - Select folder for logging output";
            folderDialog.UseDescriptionForTitle = true;
            folderDialog.ShowNewFolderButton = true;
            // The dialog opens at the stored path, not at the text box contents, so a path typed
            // but not yet applied is not the starting folder.
            folderDialog.SelectedPath = Properties.Settings.Default.JY1LoggingPath;

            // ShowDialog returns a nullable bool, so both cancel (false) and null leave the text
            // box unchanged.
            if (folderDialog.ShowDialog() == true)
            {
                LoggingPathTextbox.Text = folderDialog.SelectedPath;
            }
        }

        private void FolderDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // Resolves to the per-user local application data folder plus a fixed subfolder, for
            // example %LOCALAPPDATA%\JY1Sat.
            LoggingPathTextbox.Text = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\JY1Sat";
        }

        private void ImageFolderSelectButton_Click(object sender, RoutedEventArgs e)
        {
            Ookii.Dialogs.Wpf.VistaFolderBrowserDialog folderDialog = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();
            folderDialog.Description = "JY1-Sat Dashboard - Select folder for image cache";
            folderDialog.UseDescriptionForTitle = true;
            folderDialog.ShowNewFolderButton = true;
            folderDialog.SelectedPath = Properties.Settings.Default.ImageCachePath;

            if (folderDialog.ShowDialog() == true)
            {
                ImageCachePathTextbox.Text = folderDialog.SelectedPath;
            }
        }

        private void ImageFolderDefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // The default image cache sits inside the default logging folder, as the Images
            // subfolder.
            ImageCachePathTextbox.Text = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\JY1Sat\Images";
        }
    }
}
