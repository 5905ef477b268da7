/*
 * Runs the main dashboard window. It captures signals from a soundcard, a dongle or a WAV file and
 * shows decoded telemetry in docked panels. Construction hooks a logger for unhandled exceptions,
 * builds the XAML, looks up two view models from resources, registers command bindings and starts
 * a 2.5 s dongle poll. On load it migrates settings across revisions, fills in default storage
 * paths, wires the tuning chart, fills the audio device lists and applies command-line switches.
 * Each capture source's start handler disables the other two sources and unchecks its own item if
 * the start fails, and its stop handler enables them again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using AvalonDock;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;
using Dashboard.Properties;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Diagnostics;
using System.Windows.Threading;
using System.IO;
using System.Media;
using System.Threading;
using brasanix;

namespace Dashboard
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// Main view model, looked up from the "vm" resource and used as the window's DataContext.
        /// If the lookup fails it stays null, and the handlers below assume it is set.
        /// </summary>
        DashboardViewModel vm;
        /// <summary>
        /// Tuning view model. It holds the device lists, the selected devices, the display mode and
        /// the chart reference used by every capture handler.
        /// </summary>
        TuningViewModel tvm;
        /// <summary>
        /// A relative name, so it resolves against the process's current directory. Save and
        /// restore both use it.
        /// </summary>
        const string LayoutFileName = "SampleLayout.xml";
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so the tick handler can set view-model
        /// properties directly.
        /// </summary>
        private DispatcherTimer _dongleDetectTimer = new DispatcherTimer();
        /// <summary>
        /// A single player shared by the Codec2 play and stop handlers, so playing a new clip
        /// replaces the one that was playing.
        /// </summary>
        private SoundPlayer _audioSoundPlayer = new SoundPlayer();

        public Window1()
        {
            // needed for now to avoid debugging other application failures
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;

            // The exception handler is attached before Initialise, so failures during XAML loading
            // are also logged.
            Initialise();
        }

        /// <summary>
        /// Only logs the exception and whether the runtime is terminating. Subscribing to this
        /// event does not prevent termination.
        /// </summary>
        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            var ex = (Exception)args.ExceptionObject;
            Log.WriteLine(string.Format("Exception {0}: IsTerminating={1}", ex, args.IsTerminating));
        }

        private void Initialise()
        {
			try
			{
			// Must run before FindResource, because both view models are declared as resources in
			// the XAML.
			InitializeComponent();

            vm = this.FindResource("vm") as DashboardViewModel;
            tvm = this.FindResource("tuningViewModel") as TuningViewModel;
            }
			catch (Exception ex) 
			{
				Log.WriteLine("Exception: "+ex.ToString());
			}
			
            // Assigned even when the lookup above threw, in which case vm is null.
            this.DataContext = vm;

            // The Settings command is always executable; running it refreshes the device list and
            // then opens or reuses the Settings document.
            CommandBindings.Add(new CommandBinding(DashboardCommands.ShowSettings, ExecuteShowSettings, CanShowSettings));
            // Null is passed for Executed, so this binding only supplies CanExecute, which follows
            // DongleDetected.
            CommandBindings.Add(new CommandBinding(DashboardCommands.CaptureFromDongle, null, CanCaptureFromDongle));

            // The same theme that SetDefaultTheme applies from the menu.
            ThemeFactory.ChangeTheme(new Uri("/AvalonDock.Themes;component/themes/ExpressionDark.xaml", UriKind.RelativeOrAbsolute));

            // The arguments are days, hours, minutes, seconds and milliseconds, giving 2500 ms.
            _dongleDetectTimer.Interval = new TimeSpan(0, 0, 0, 0, 2500);
            _dongleDetectTimer.Tick += DongleDetectTimer_Tick;
            _dongleDetectTimer.Start();
        }

        void DongleDetectTimer_Tick(object sender, EventArgs e)
        {
            // Stores the result as the text of the bool, "True" or "False", rather than as a bool.
            vm.DongleDetected = AudioLib.Dongle.Exists().ToString();
        }
        public void CanUploadToWarehouse(object sender, CanExecuteRoutedEventArgs e)
        {
            // The decision is made entirely by the view model.
            e.CanExecute = vm.CanUploadToWarehouse();
        }
        public void ExecuteShowSettings(object sender, ExecutedRoutedEventArgs e)
        {
            // The device lists are rebuilt before the panel is shown, so devices plugged in since
            // the last refresh appear. Settings_Click does the same steps without this refresh.
            PopulateAudioDeviceList();

            SettingsPanel settingspanel = null;

            // Documents are matched by title. The cast in the next line expects that any document
            // titled "Settings" is a SettingsPanel.
            if (dockManager.Documents.Any(d => d.Title == "Settings"))
            {
                settingspanel = (SettingsPanel)dockManager.Documents.First(d => d.Title == "Settings");
            }
            else
            {
                settingspanel = new SettingsPanel();
                settingspanel.DataContext = vm;
                // Only a newly created panel is shown and given the view model as its data
                // context; an existing one keeps its own.
                settingspanel.Show(dockManager);
            }

            // Brings the panel to the front whether it was reused or just created.
            settingspanel.Activate();
        }

        /// <summary>
        /// Rebuilds both lists from scratch, each starting with an "Any" entry at index -1. Host
        /// APIs are tried in the order MME, WASAPI, DirectSound, and the scan stops after the first
        /// API that adds a device to either list. For example, if MME yields two inputs and no
        /// outputs, the scan stops with three input entries and only "Any" in the output list.
        /// </summary>
        private void PopulateAudioDeviceList()
        {
            // Runs before PortAudio is queried below.
            AudioLib.Decode.RefreshAudioDevices();
            tvm.InputAudioDevices.Clear();
            tvm.InputAudioDevices.Add(new AudioDevice(-1, "Any", "Default Device"));
            tvm.OutputAudioDevices.Clear();
            tvm.OutputAudioDevices.Add(new AudioDevice(-1, "Any", "Default Device"));

            var hostApiIndexes = new int[]{
                PortAudioSharp.PortAudio.Pa_HostApiTypeIdToHostApiIndex(PortAudioSharp.PortAudio.PaHostApiTypeId.paMME),
                PortAudioSharp.PortAudio.Pa_HostApiTypeIdToHostApiIndex(PortAudioSharp.PortAudio.PaHostApiTypeId.paWASAPI),
                PortAudioSharp.PortAudio.Pa_HostApiTypeIdToHostApiIndex(PortAudioSharp.PortAudio.PaHostApiTypeId.paDirectSound),
                };
            // A count of 1 means a list still holds only its "Any" entry. Once either list grows,
            // the remaining host APIs are skipped.
            for (int i = 0; i < hostApiIndexes.Length && tvm.InputAudioDevices.Count ==1 && tvm.OutputAudioDevices.Count ==1; i++)
            {
                PortAudioSharp.PortAudio.PaHostApiInfo apiInfo = PortAudioSharp.PortAudio.Pa_GetHostApiInfo(hostApiIndexes[i]);
                // Device indices are global across all host APIs, so every device is scanned and
                // filtered by its hostApi field.
                int count = PortAudioSharp.PortAudio.Pa_GetDeviceCount();
                // If the host API reports no devices, the inner loop is skipped entirely.
                for (int j = 0; j < count && apiInfo.deviceCount>0; j++)
                {
                    PortAudioSharp.PortAudio.PaDeviceInfo deviceInfo = PortAudioSharp.PortAudio.Pa_GetDeviceInfo(j);
                    if (deviceInfo.hostApi == hostApiIndexes[i] && !string.IsNullOrEmpty(deviceInfo.name))
                    {
                        // For example, "Microphone (USB Audio CODEC )" becomes "Microphone USB
                        // Audio". Trim only removes spaces at the ends, so spaces inside the name
                        // remain.
                        var trimmed_name = deviceInfo.name.Replace(")", "").Replace("(","").Replace("CODEC", "").Trim();

                        // j is the global PortAudio device index that the capture code receives
                        // with the selection.
                        var adi = new AudioDevice(j, apiInfo.name, trimmed_name);

                        // A device with both input and output channels appears in both lists. Each
                        // list gets its own AudioDevice instance.
                        if (deviceInfo.maxInputChannels > 0)
                        {
                            tvm.InputAudioDevices.Add(adi);
                        }

                        if (deviceInfo.maxOutputChannels > 0)
                        {
                            tvm.OutputAudioDevices.Add(new AudioDevice(j, apiInfo.name, trimmed_name));
                        }
                    }
                }
            }
        }

        public void CanShowSettings(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        public void CanCaptureFromDongle(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enablement depends only on whether DongleDetected has any text, not on what that
            // text says.
            e.CanExecute = !String.IsNullOrEmpty(vm.DongleDetected);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Raises the priority of the UI thread for the rest of the session.
            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
            // Ask Migrator for the revision number in the previous install - null for a new install
            string prevRevision = null;

            // GetPreviousVersion reads the value stored by an earlier installed version. Any
            // exception is swallowed and leaves prevRevision null, which is then treated as a new
            // install.
            try
            {
                prevRevision = Dashboard.Properties.Settings.Default.GetPreviousVersion("LastRunRevision") as string;
            }
            catch (System.Exception)
            {
                // silently fail without the copy
            }

            // if we are now running a different revision (could be up or down) and it's not a new install
            if (!Dashboard.Properties.Settings.Default.LastRunRevision.Equals(DashboardViewModel.Revision.ToString()) && !String.IsNullOrEmpty(prevRevision))
            {
                // Copy all previous settings (the default behaviour upstream)
                Dashboard.Properties.Settings.Default.Upgrade();

                // The version text is built from the previous revision; for example, a
                // prevRevision of "42" is shown as 1.0.42.1.
                MessageBox.Show(this, String.Format("Successfully copied settings from dashboard version 1.0.{0}.1",prevRevision),
                        "JY1-Sat", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // This should be the last thing; the previous install is then safely upgraded

            Dashboard.Properties.Settings.Default.LastRunRevision = DashboardViewModel.Revision.ToString();

            // Because LastRunRevision now matches the running revision, later launches of the same
            // revision skip the upgrade branch.
            Dashboard.Properties.Settings.Default.Save();

            // An empty path defaults to a JY1Sat folder under LocalApplicationData. The path is
            // kept even if creating the folder fails. Both path defaults are assigned after the
            // Save above, so this method does not persist them.
            if (String.IsNullOrEmpty(Dashboard.Properties.Settings.Default.JY1LoggingPath))
            {
                Dashboard.Properties.Settings.Default.JY1LoggingPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\JY1Sat";
                try
                {
                    // CreateDirectory does nothing if the folder already exists. Any other failure
                    // is ignored.
                    System.IO.Directory.CreateDirectory(Dashboard.Properties.Settings.Default.JY1LoggingPath);
                }
                catch
                {
                }
            }

            if (String.IsNullOrEmpty(Dashboard.Properties.Settings.Default.ImageCachePath))
            {
                // CreateDirectory also creates missing parent folders, so this succeeds even if
                // creating the logging folder failed earlier.
                Dashboard.Properties.Settings.Default.ImageCachePath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\JY1Sat\Images";
                try
                {
                    System.IO.Directory.CreateDirectory(Dashboard.Properties.Settings.Default.ImageCachePath);
                }
                catch
                {
                }
            }

            // Gives the XAML chart to the tuning view model. The 48k scale is also what a
            // soundcard capture selects.
            tvm.TuningChart = tuningPlotter;
            tvm.TuningDisplayMode = TuningViewModel.TuningDisplayModeEnum.Scale48k;

            // Restores the saved dongle frequency before any capture can start.
            tvm.DongleFrequencyInHz = Dashboard.Properties.Settings.Default.JY1DongleFrequency;
            PopulateAudioDeviceList();
            
            // Arguments are lowercased so switches match regardless of case. Each switch must
            // still equal a whole argument, such as "/source=dongle".
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
                args[i] = args[i].ToLowerInvariant();
            if (args.Contains("/minimized"))
                WindowState = System.Windows.WindowState.Minimized;
            // Autostart needs a source switch as well. If both sources are given, the dongle wins
            // when one is detected; otherwise the soundcard is used.
            if (args.Contains("/autostart"))
            {
                if (args.Contains("/source=dongle") && !String.IsNullOrEmpty(vm.DongleDetected))
                {
                    // Checking the item raises its Checked event, just as a user click would.
                    CaptureFromDongle.IsChecked = true;
                }
                else if (args.Contains("/source=soundcard"))
                {
                    CaptureFromSoundcard.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Colours the centre-frequency marker yellow when auto-tune is on and red when it is off.
        /// The null checks matter because this can fire during InitializeComponent, before tvm is
        /// assigned.
        /// </summary>
        private void tunerState_CheckChanged(object sender, RoutedEventArgs e)
        {
            if (centreFreq != null && this.tvm != null)
            {
                if (tvm.AutoTune)
                {
                    centreFreq.Stroke = Brushes.Yellow;
                }
                else
                {
                    centreFreq.Stroke = Brushes.Red;
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Lets the view model shut down its work. The close itself is never cancelled.
            vm.Shutdown();
        }

        private void SaveLayout_Click(object sender, RoutedEventArgs e)
        {
            // Overwrites any existing layout file.
            dockManager.SaveLayout(LayoutFileName);
        }

        private void LoadLayout_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing if no layout has been saved yet.
            if (File.Exists(LayoutFileName))
            {
                dockManager.RestoreLayout(LayoutFileName);
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            SettingsPanel settingspanel = null;

            if (dockManager.Documents.Any(d => d.Title == "Settings"))
            {
                settingspanel = (SettingsPanel)dockManager.Documents.First(d => d.Title == "Settings");
            }
            else
            {
                settingspanel = new SettingsPanel();
                settingspanel.DataContext = vm;
                settingspanel.Show(dockManager);
            }

            settingspanel.Activate();
        }

        /// <summary>
        /// ShowDialog returns a nullable bool, so comparing with true excludes both cancel (false)
        /// and null.
        /// </summary>
        private void OpenSession_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = string.Empty;
            dlg.DefaultExt = ".brasanixbin";
            dlg.Filter = "BrasaNix Binary Files (.brasanixbin)|*.brasanixbin";
            var result = dlg.ShowDialog();

            if (result == true)
            {
                string fileName = dlg.FileName;
                vm.LoadSessionFromDisk(fileName);
            }
        }

        private void SaveSession_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = string.Empty;
            dlg.DefaultExt = ".brasanixbin";
            dlg.Filter = "BrasaNix Binary Files (.brasanixbin)|*.brasanixbin";
            var result = dlg.ShowDialog();

            if (result == true)
            {
                string fileName = dlg.FileName;
                // Writes only when the user confirmed a file name.
                vm.WriteSessionToDisk(fileName);
            }
        }

        /// <summary>
        /// Reuses an existing "Code Trace" document or creates a new one. In both cases the clicked
        /// menu item's Tag becomes its data context, replacing whatever it showed before.
        /// </summary>
        private void CodeTrace_Click(object sender, RoutedEventArgs e)
        {
            PopupEdit popupedit = null;

            if (dockManager.Documents.Any(d => d.Title == "Code Trace"))
            {
                popupedit = (PopupEdit)dockManager.Documents.First(d => d.Title == "Code Trace");
            }
            else
            {
                popupedit = new PopupEdit();
            }

            popupedit.DataContext = (sender as MenuItem).Tag;
            popupedit.Title = "Code Trace";
            // Show is called for a reused document too, so it is displayed again if it had been
            // hidden.
            popupedit.Show(dockManager);
            popupedit.Activate();
        }

        private void StartSoundcardCapture(object sender, RoutedEventArgs e)
        {
            bool success = false;

            try
            {
                // The display mode is set before capture starts, so it changes even when the start
                // fails.
                tvm.TuningDisplayMode = TuningViewModel.TuningDisplayModeEnum.Scale48k;
                success = vm.StartCapture(tvm.SelectedInputAudioDevice, tvm.SelectedOutputAudioDevice);
                tvm.TuningUpdatesEnabled = true;
                // The other sources are disabled even if StartCapture failed; unchecking the item
                // below re-enables them. An exception leaves success false and takes the same
                // path.
                CaptureFromFile.IsEnabled = false;
                CaptureFromDongle.IsEnabled = false;
            }
            catch (System.Exception)
            {

            }


            if (!success)
            {
                // Unchecking the item raises Unchecked, which stops the capture.
                CaptureFromSoundcard.IsChecked = false;
                // The message names both selected devices so the user can see which pair failed.
                MessageBox.Show(this, string.Format("Sorry, unable to capture/playback using audio devices:\n{0}\n{1}\nPlease select a device that supports 96kHz sampling rate or seek help at http://forum.groundstation.example", 
                    tvm.SelectedInputAudioDevice.DisplayName, tvm.SelectedOutputAudioDevice.DisplayName),
                                "JY1-Sat Dashboard", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Tuning updates stop before the capture stops, and then the other two sources become
        /// available again.
        /// </summary>
        private void StopSoundcardCapture(object sender, RoutedEventArgs e)
        {
            tvm.TuningUpdatesEnabled = false;
            vm.StopCapture();
            CaptureFromFile.IsEnabled = true;
            CaptureFromDongle.IsEnabled = true;
        }

        private void WriteToDisk_Unchecked(object sender, RoutedEventArgs e)
        {
            // Also runs when WriteToDisk_Checked unchecks the item after a cancelled dialog.
            vm.StopWritingToDisk();
        }

        /// <summary>
        /// If the dialog is cancelled the item is unchecked again, so its checked state only stays
        /// on while writing has started.
        /// </summary>
        private void WriteToDisk_Checked(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "capture.brasanixbin";
            dlg.DefaultExt = ".brasanixbin";
            dlg.Filter = "BrasaNix Binary Files (.brasanixbin)|*.brasanixbin";
            var result = dlg.ShowDialog();

            if (result == true)
            {
                string fileName = dlg.FileName;
                vm.StartWritingToDisk(fileName);
            }
            else
            {
                WriteToDisk.IsChecked = false;
            }
        }

        /// <summary>
        /// Opens a WAV file and starts decoding it. A cancelled dialog unchecks the item and
        /// returns without a message.
        /// </summary>
        private void StartFileCapture(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "";
            dlg.DefaultExt = ".wav";
            dlg.Filter = "WAV Files (.wav)|*.wav";
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                string fileName = dlg.FileName;
                // result is reused: it first holds the dialog answer, then the capture outcome,
                // which stays false if the call throws.
                result = false;
                try
                {
                    result = vm.StartAudioFileCapture(fileName);
                    // The 96k scale is used for file and dongle sources. It is set only if
                    // StartAudioFileCapture did not throw.
                    tvm.TuningDisplayMode = TuningViewModel.TuningDisplayModeEnum.Scale96k;
                    tvm.TuningUpdatesEnabled = true;
                    CaptureFromSoundcard.IsEnabled = false;
                    CaptureFromDongle.IsEnabled = false;
                }
                catch (System.Exception)
                {

                }
            }
            else
            {
                // Unchecking raises Unchecked, so StopFileCapture runs and re-enables the other
                // sources.
                CaptureFromFile.IsChecked = false;
                return;
            }
            // Covers both a false return from StartAudioFileCapture and an exception caught above.
            if (result == false)
            {
                CaptureFromFile.IsChecked = false;
                MessageBox.Show(this, "Sorry, unable to capture from file\nPlease try another or seek help at http://forum.groundstation.example", "JY1-Sat Dashboard", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void StopFileCapture(object sender, RoutedEventArgs e)
        {
            tvm.TuningUpdatesEnabled = false;
            vm.StopCapture();
            CaptureFromSoundcard.IsEnabled = true;
            CaptureFromDongle.IsEnabled = true;
        }

        private void ClearCapture_Click(object sender, RoutedEventArgs e)
        {
            // Data is cleared only when the user answers Yes.
            if (MessageBoxResult.Yes == MessageBox.Show("Are you sure you wish to clear all captured data?", "Clear Data", MessageBoxButton.YesNo))
            {
                vm.ClearData();
            }
        }

        /// <summary>
        /// Mirrors the other stop handlers but calls the dongle-specific stop on the view model.
        /// </summary>
        private void StopDongleCapture(object sender, RoutedEventArgs e)
        {
            tvm.TuningUpdatesEnabled = false;
            vm.StopDongleCapture();
            CaptureFromFile.IsEnabled = true;
            CaptureFromSoundcard.IsEnabled = true;
        }

        private void StartDongleCapture(object sender, RoutedEventArgs e)
        {
            bool success = false;

            try
            {
                // Uses the same selected audio devices as a soundcard capture. Because the display
                // mode is set after this call, an exception leaves the mode unchanged.
                success = vm.StartDongleCapture(tvm.SelectedInputAudioDevice, tvm.SelectedOutputAudioDevice);
                tvm.TuningDisplayMode = TuningViewModel.TuningDisplayModeEnum.Scale96k;
                tvm.TuningUpdatesEnabled = true;
                CaptureFromFile.IsEnabled = false;
                CaptureFromSoundcard.IsEnabled = false;
            }
            catch (System.Exception)
            {

            }

            if (!success)
            {
                // Unchecking the item raises Unchecked, which runs StopDongleCapture.
                CaptureFromDongle.IsChecked = false;
                MessageBox.Show(this, "Sorry, unable to capture using BrasaNix Dongle\nPlease try another device or seek help at http://forum.groundstation.example", "JY1-Sat Dashboard", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // Shown modally with this window as the owner.
            WPFAboutBox1 about = new WPFAboutBox1(this);
            about.ShowDialog();
        }

        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            vm.CheckForUpdate();
        }
		
        private void ClearDecodeCounter_Click(object sender, RoutedEventArgs e)
        {
            vm.ClearDecodeCounter();
        }
		
        private void ClearMissedCounter_Click(object sender, RoutedEventArgs e)
        {
            vm.ClearMissedCounter();
        }

        private void Fitter_CopySelectedMessage(object sender, RoutedEventArgs e)
        {
            // Copies only each selected message's text.
            Fitter_CopySelectedToClipboard(false);
        }
        private void Fitter_CopySelectedComplete(object sender, RoutedEventArgs e)
        {
            // Also copies the receive time, sequence number and packet name before each message.
            Fitter_CopySelectedToClipboard(true);
        }
        /// <summary>
        /// Plays the decoded audio of the Codec2 item bound to the clicked button. The player's
        /// stream is replaced only when a different clip is chosen and is rewound to the start on
        /// every play, so pressing again replays from the beginning.
        /// </summary>
        private void Codec2_PlayAudio(object sender, RoutedEventArgs e)
        {
            Button button=sender as Button;
            if (button == null)
                return;
            Codec2Audio codec=button.DataContext as Codec2Audio;
            if (codec == null)
                return;
            if (codec!=null && codec.Valid)
            {
                if (_audioSoundPlayer.Stream!=codec.DecodedAudio)
                    _audioSoundPlayer.Stream=codec.DecodedAudio;
                _audioSoundPlayer.Stream.Position=0;
                // SoundPlayer.Play returns at once and plays in the background, and
                // Codec2_StopAudio can stop it.
                _audioSoundPlayer.Play();
            }
        }
        private void Codec2_StopAudio(object sender, RoutedEventArgs e)
        {
            _audioSoundPlayer.Stop();
        }

        /// <summary>
        /// Walks Items rather than SelectedItems, so the text follows list order and not the order
        /// of selection. Each line is "time, seq, name, message", or just the message when
        /// allinformation is false. Nothing is copied when nothing is selected.
        /// </summary>
        private void Fitter_CopySelectedToClipboard(bool allinformation)
        {
            if (fitterlist.SelectedItems.Count > 0)
            {
                string copy_me = "";
                foreach(Fitter fitter in fitterlist.Items)
                {
                    if (fitterlist.SelectedItems.Contains(fitter))
                    {
                        if (allinformation)
                            copy_me += fitter.ReceiveTime + ", " + fitter.SequenceNumber + ", " +fitter.PacketName + ", ";
                        copy_me += fitter.Message + "\n";
                    }
                }

                Clipboard.SetText(copy_me);
            }
        }

        private void HexDump_CopyLatest(object sender, RoutedEventArgs e)
        {
            HexDumpToClipboard(1);
        }
        private void HexDump_CopyCycle(object sender, RoutedEventArgs e)
        {
            // Copies the first 24 entries, or fewer if the list is shorter.
            HexDumpToClipboard(24);
        }
        private void HexDump_CopyAll(object sender, RoutedEventArgs e)
        {
            HexDumpToClipboard(rawframehexdump.Items.Count);
        }

        /// <summary>
        /// Copies hex dumps from the start of the list, one per line. A request larger than the
        /// list is clamped; for example, 24 with 10 entries copies 10. With an empty list i stays 0
        /// and the clipboard is left unchanged.
        /// </summary>
        private void HexDumpToClipboard(int items)
        {
            string copy_me = "";
            if (items > rawframehexdump.Items.Count)
                items = rawframehexdump.Items.Count;
            int i;
            for (i = 0; i < items; i++)
            {
                copy_me += ((Packet)rawframehexdump.Items[i]).HexDump;
                copy_me += "\n";
            }

            if (i > 0)
            {
                Clipboard.SetText(copy_me);
            }
        }

        /// <summary>
        /// A line series whose data points are created fully transparent, so only the line is
        /// visible.
        /// </summary>
        private class LineSeriesEx: LineSeries
        {
            protected override DataPoint CreateDataPoint()
            {
                return new LineDataPoint()
                {
                    Opacity = 0
                };
            }
        }
        /// <summary>
        /// Returns the Y axis whose title equals units, creating and adding one if none exists.
        /// Series with the same units share an axis; for example, two "V" series use one axis and
        /// any "raw" series uses another.
        /// </summary>
        private LinearAxis GetAxis(Chart chart, string units)
        {
            LinearAxis result=null;
            foreach (IAxis axis in chart.Axes)
            {
                LinearAxis linearaxis = axis as LinearAxis;
                if (linearaxis != null && units.Equals(linearaxis.Title))
                {
                    result=linearaxis;
                    break;
                }
            }
            if (result==null)
            {
                result = new LinearAxis();
                result.Title = units;
                result.Orientation = AxisOrientation.Y;
                result.ShowGridLines = true;
                chart.Axes.Add(result);
            }
            return result;
        }


        /// <summary>
        /// Toggles a telemetry item on the "RealTime Graph" chart. If a series with the same data
        /// index is already there, it is removed; otherwise a new series is added. The chart is
        /// reused by title or created.
        /// </summary>
        private void RealtimeHyperlink_Click(object sender, RoutedEventArgs e)
        {
            PopupChart popupchart = null;
            Hyperlink hyperlink = e.OriginalSource as Hyperlink;
            if (hyperlink == null)
                return;
            LayoutTelemetryItem item = hyperlink.DataContext as LayoutTelemetryItem;
            if (item == null)
                return;
            if (dockManager.Documents.Any(d => d.Title == "RealTime Graph"))
            {
                popupchart = (PopupChart)dockManager.Documents.First(d => d.Title == "RealTime Graph");
            }
            else
            {
                popupchart = new PopupChart();
            }
            LineSeries series = new LineSeriesEx();
            // Plots every packet in the live store against its receive time.
            series.ItemsSource = vm.PacketStore.Packets;
            series.IndependentValueBinding = new System.Windows.Data.Binding("ReceiveTime");
            // For example, data index 5 with raw display off binds to
            // "Telemetry.TelemetryValues[5].AsDouble".
            series.DependentValueBinding = new System.Windows.Data.Binding("Telemetry.TelemetryValues[" + item.dataIndex+ "]" + (ShowRawData.IsChecked? ".AsRaw":".AsDouble"));
            // The name, the data index as text, is the key the toggle check below matches on.
            series.Name = item.dataIndex.ToString();
            string units= ShowRawData.IsChecked? "raw": item.units;
            series.Title = item.fullDescription + (String.IsNullOrEmpty(units) ? "" : " (" + units + ")");
            // The axis is looked up or created before the toggle check, so an axis may be added
            // even when the series is removed.
            series.DependentRangeAxis = GetAxis(popupchart.TheChart, units);

            bool replacemode=false;
            // Every series in the chart is cast to LineSeries while searching for a match.
            foreach(LineSeries seriesVisited in popupchart.TheChart.Series)
            {
                if (seriesVisited != null && seriesVisited.Name != null && seriesVisited.Name.Equals(series.Name))
                {
                    series = seriesVisited;
                    replacemode = true;
                }
            }
            // Removes the existing series found above, or adds the newly built one.
            if (replacemode)
                popupchart.TheChart.Series.Remove(series);
            else
                popupchart.TheChart.Series.Add(series);
            
            popupchart.Title = "RealTime Graph";
            popupchart.Show(dockManager);
            popupchart.Activate();
        }

        /// <summary>
        /// Works the same way as the RealTime toggle, but plots whole-orbit samples against
        /// CollectTime. The binding path has no "Telemetry." prefix, and the chart's DataContext is
        /// set only when the chart is created.
        /// </summary>
        private void wholeOrbitHyperlink_Click(object sender, RoutedEventArgs e)
        {
            PopupChart popupchart = null;
            Hyperlink hyperlink = e.OriginalSource as Hyperlink;
            if (hyperlink == null)
                return;
            LayoutTelemetryItem item = hyperlink.DataContext as LayoutTelemetryItem;
            if (item == null)
                return;
            if (dockManager.Documents.Any(d => d.Title == "Whole Orbit Graph"))
            {
                popupchart = (PopupChart)dockManager.Documents.First(d => d.Title == "Whole Orbit Graph");
            }
            else
            {
                popupchart = new PopupChart();
                popupchart.DataContext = vm.PacketStoreWO.Samples;
            }
            LineSeries series = new LineSeriesEx();
            series.ItemsSource = vm.PacketStoreWO.Samples;
            series.IndependentValueBinding = new System.Windows.Data.Binding("CollectTime");
            series.DependentValueBinding = new System.Windows.Data.Binding("TelemetryValues[" + item.dataIndex+ "]" + (ShowRawData.IsChecked? ".AsRaw":".AsDouble"));
            series.Name = item.dataIndex.ToString();
            string units= ShowRawData.IsChecked? "raw": item.units;
            series.Title = item.fullDescription + (String.IsNullOrEmpty(units) ? "" : " (" + units + ")");
            series.DependentRangeAxis = GetAxis(popupchart.TheChart, units);

            bool replacemode=false;
            foreach(LineSeries seriesVisited in popupchart.TheChart.Series)
            {
                if (seriesVisited != null && seriesVisited.Name != null && seriesVisited.Name.Equals(series.Name))
                {
                    series = seriesVisited;
                    replacemode = true;
                }
            }
            if (replacemode)
                popupchart.TheChart.Series.Remove(series);
            else
                popupchart.TheChart.Series.Add(series);
            
            popupchart.Title = "Whole Orbit Graph";
            popupchart.Show(dockManager);
            popupchart.Activate();
        }
        /// <summary>
        /// Works the same way as the RealTime toggle, using the high-resolution samples plotted
        /// against CollectTime.
        /// </summary>
        private void hiresHyperlink_Click(object sender, RoutedEventArgs e)
        {
            PopupChart popupchart = null;
            Hyperlink hyperlink = e.OriginalSource as Hyperlink;
            if (hyperlink == null)
                return;
            LayoutTelemetryItem item = hyperlink.DataContext as LayoutTelemetryItem;
            if (item == null)
                return;
            if (dockManager.Documents.Any(d => d.Title == "High Resolution Graph"))
            {
                popupchart = (PopupChart)dockManager.Documents.First(d => d.Title == "High Resolution Graph");
            }
            else
            {
                popupchart = new PopupChart();
                // Only a newly created chart gets this data context; a reused one keeps its own.
                popupchart.DataContext = vm.PacketStoreHR.Samples;
            }
            LineSeries series = new LineSeriesEx();
            series.ItemsSource = vm.PacketStoreHR.Samples;
            series.IndependentValueBinding = new System.Windows.Data.Binding("CollectTime");
            series.DependentValueBinding = new System.Windows.Data.Binding("TelemetryValues[" + item.dataIndex+ "]" + (ShowRawData.IsChecked? ".AsRaw":".AsDouble"));
            series.Name = item.dataIndex.ToString();
            string units= ShowRawData.IsChecked? "raw": item.units;
            series.Title = item.fullDescription + (String.IsNullOrEmpty(units) ? "" : " (" + units + ")");
            series.DependentRangeAxis = GetAxis(popupchart.TheChart, units);

            bool replacemode = false;
            foreach (LineSeries seriesVisited in popupchart.TheChart.Series)
            {
                if (seriesVisited != null && seriesVisited.Name != null && seriesVisited.Name.Equals(series.Name))
                {
                    series = seriesVisited;
                    replacemode = true;
                }
            }
            if (replacemode)
                popupchart.TheChart.Series.Remove(series);
            else
                popupchart.TheChart.Series.Add(series);
            
            popupchart.Title = "High Resolution Graph";
            popupchart.Show(dockManager);
            popupchart.Activate();
        }

        private void SetDefaultTheme(object sender, RoutedEventArgs e)
        {
            ThemeFactory.ChangeTheme(new Uri("/AvalonDock.Themes;component/themes/ExpressionDark.xaml", UriKind.RelativeOrAbsolute));
        }

        private void ChangeCustomTheme(object sender, RoutedEventArgs e)
        {
            // The clicked menu item's Tag supplies the theme URI.
            ThemeFactory.ChangeTheme(new Uri((string)(sender as MenuItem).Tag, UriKind.RelativeOrAbsolute));
        }

        private void ChangeStandardTheme(object sender, RoutedEventArgs e)
        {
            // Here the Tag is passed as a theme name rather than a URI.
            ThemeFactory.ChangeTheme((string)(sender as MenuItem).Tag);
        }

        private void ChangeColor(object sender, RoutedEventArgs e)
        {
            // The menu header text is parsed as a colour; for example, "Red" becomes the Red
            // colour.
            ThemeFactory.ChangeColors((Color)ColorConverter.ConvertFromString((sender as MenuItem).Header.ToString()));
        }

        private void StartRandomDataCapture(object sender, RoutedEventArgs e)
        {
            // Unlike the other sources, random data does not disable any other capture source.
            vm.StartRandomData();
            tvm.TuningUpdatesEnabled = true;
        }

        private void StopRandomDataCapture(object sender, RoutedEventArgs e)
        {
            // Tuning updates stop before the random data source stops, the same order as the other
            // stop handlers.
            tvm.TuningUpdatesEnabled = false;
            vm.StopRandomData();
        }

        private void ShowRawData_CheckChanged(object sender, RoutedEventArgs e)
        {
            // Raising PropertyChanged with a null name makes WPF refresh every binding on the
            // packet, so the raw or scaled values update. Nothing happens before the first packet
            // arrives.
            if (vm.Realtime.CurrentPacket != null)
                vm.Realtime.CurrentPacket.NotifyPropertyChanged(null); //re-draw screen with current data packet
        }
    }
}
