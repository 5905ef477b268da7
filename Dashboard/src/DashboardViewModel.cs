using brasanix;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace Dashboard
{
    /// <summary>
    /// Joins the frame sources to the stores that the views show. One source runs at a time; each
    /// frame it delivers becomes a Packet that is stored, counted, written and uploaded on the
    /// window's dispatcher.
    /// </summary>
    public class DashboardViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The revision of this build, the one Window_Loaded records.
        /// </summary>
        internal const long Revision = 1189;
        /// <summary>
        /// Frames 0 to 23 make one cycle; the sequence number counts cycles.
        /// </summary>
        const int FramesPerCycle = 24;

        public event PropertyChangedEventHandler PropertyChanged;

        private Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private DataCollect dataCollect;
        private bool fromRecording;
        private long lastFrameIndex = -1;
        private FileStream diskWriter;
        private WarehouseManager warehouse;
        private string dongleDetected;
        private bool showRawData;

        public DashboardViewModel()
        {
            PacketStore = new PacketDataStore();
            PacketStoreWO = new WholeOrbitDataStore();
            PacketStoreHR = new HiresDataStore();
            FitterStore = new FitterDataStore();
            ImageStore = new ImageDataStore();
            Realtime = new Realtime(PacketStore, new LayoutRealTime());
            LayoutWholeOrbit = new LayoutWholeOrbit();
            LayoutHires = new LayoutHires();
            warehouse = new WarehouseManager(this);
            // Asked once now as well as by the window's timer, so that /autostart /source=dongle
            // finds a dongle that is already plugged in.
            dongleDetected = AudioLib.Dongle.Exists();
        }

        #region Properties
        public PacketDataStore PacketStore { get; private set; }
        public WholeOrbitDataStore PacketStoreWO { get; private set; }
        public HiresDataStore PacketStoreHR { get; private set; }
        public FitterDataStore FitterStore { get; private set; }
        public ImageDataStore ImageStore { get; private set; }
        public Realtime Realtime { get; private set; }
        public LayoutWholeOrbit LayoutWholeOrbit { get; private set; }
        public LayoutHires LayoutHires { get; private set; }

        public int DecodedCount { get; private set; }
        public int MissedCount { get; private set; }

        public string UploadsText
        {
            get { return string.Format("Warehouse: {0} ({1} waiting, {2} sent)", warehouse.SubmitOK, warehouse.SubmitWaitingCount, warehouse.TotalSubmitCount); }
        }

        /// <summary>
        /// Empty while no dongle is present, else the name the dongle detection reported.
        /// </summary>
        public string DongleDetected
        {
            get { return dongleDetected; }
            set
            {
                dongleDetected = value;
                NotifyPropertyChanged("DongleDetected");
            }
        }

        /// <summary>
        /// Follows the Show Raw Data menu item, so the panels show raw values instead of converted ones.
        /// </summary>
        public bool ShowRawData
        {
            get { return showRawData; }
            set
            {
                showRawData = value;
                NotifyPropertyChanged("ShowRawData");
            }
        }
        #endregion

        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region Sources
        public bool StartCapture(AudioDevice inputDevice, AudioDevice outputDevice)
        {
            StartSource(new AudioDeviceDataCollect(false), false);
            return dataCollect.Initialise(inputDevice, outputDevice);
        }

        public void StopCapture()
        {
            StopSource();
        }

        public bool StartDongleCapture(AudioDevice inputDevice, AudioDevice outputDevice)
        {
            StartSource(new AudioDeviceDataCollect(true), false);
            return dataCollect.Initialise(inputDevice, outputDevice);
        }

        public void StopDongleCapture()
        {
            StopSource();
        }

        public bool StartAudioFileCapture(string fileName)
        {
            StartSource(new AudioFileDataCollect(), true);
            return dataCollect.Initialise(fileName);
        }

        public bool LoadSessionFromDisk(string fileName)
        {
            StartSource(new SessionFileDataCollect(), true);
            return dataCollect.Initialise(fileName);
        }

        public void StartRandomData()
        {
            StartSource(new RandomDataCollect(), false);
            dataCollect.Initialise();
        }

        public void StopRandomData()
        {
            StopSource();
        }

        /// <summary>
        /// Stops the running source and hooks up the new one before it is initialised, so that its
        /// first frames are not dropped.
        /// </summary>
        private void StartSource(DataCollect source, bool recording)
        {
            StopSource();
            fromRecording = recording;
            lastFrameIndex = -1;
            dataCollect = source;
            dataCollect.OnDataReceived += DataReceived;
        }

        private void StopSource()
        {
            if (dataCollect != null)
            {
                dataCollect.OnDataReceived -= DataReceived;
                dataCollect.Shutdown();
                dataCollect = null;
            }
        }

        /// <summary>
        /// Raised on the source's worker thread; the stores are bound to the views, so the packet
        /// is handed to the dispatcher.
        /// </summary>
        private void DataReceived(byte[] data, float frequency, int errorCount, DateTime receivedTime)
        {
            dispatcher.BeginInvoke(new Action(() => AddPacket(new Packet(data, frequency, errorCount, receivedTime))));
        }

        private void AddPacket(Packet packet)
        {
            PacketStore.Add(packet);
            if (packet.IsWholeOrbit)
            {
                PacketStoreWO.Add(packet, fromRecording);
            }
            else if (packet.IsHighRes)
            {
                PacketStoreHR.Add(packet, fromRecording);
            }
            else if (packet.IsFitter || packet.IsDebugFitter)
            {
                FitterStore.Add(packet);
            }
            else if (packet.IsImage)
            {
                ImageStore.Add(packet);
            }

            DecodedCount++;
            // Frames missing between this one and the previous one of the cycle count as missed.
            if (packet.FrameId < FramesPerCycle)
            {
                long frameIndex = (long)packet.Telemetry.SequenceNumber * FramesPerCycle + packet.FrameId;
                if (lastFrameIndex >= 0 && frameIndex > lastFrameIndex + 1)
                {
                    MissedCount += (int)(frameIndex - lastFrameIndex - 1);
                }
                lastFrameIndex = frameIndex;
            }
            NotifyPropertyChanged("DecodedCount");
            NotifyPropertyChanged("MissedCount");

            if (diskWriter != null)
            {
                diskWriter.Write(packet.Raw, 0, packet.Raw.Length);
                diskWriter.Flush();
            }
            warehouse.SendPacket(packet);
            BinaryLog.WriteLine(packet.Raw);
        }
        #endregion

        #region Files
        /// <summary>
        /// Writes the raw bytes of every stored packet, one 256-byte frame after another, as
        /// SessionFileDataCollect reads them back.
        /// </summary>
        public void WriteSessionToDisk(string fileName)
        {
            using (FileStream fs = File.Create(fileName))
            {
                foreach (Packet packet in PacketStore.Packets)
                {
                    fs.Write(packet.Raw, 0, packet.Raw.Length);
                }
            }
        }

        public void StartWritingToDisk(string fileName)
        {
            StopWritingToDisk();
            diskWriter = File.Create(fileName);
        }

        public void StopWritingToDisk()
        {
            if (diskWriter != null)
            {
                diskWriter.Close();
                diskWriter = null;
            }
        }
        #endregion

        public void ClearData()
        {
            PacketStore.Clear();
            PacketStoreWO.Clear();
            PacketStoreHR.Clear();
            FitterStore.Clear();
            ImageStore.Clear();
            ClearDecodeCounter();
            ClearMissedCounter();
        }

        public void ClearDecodeCounter()
        {
            DecodedCount = 0;
            NotifyPropertyChanged("DecodedCount");
        }

        public void ClearMissedCounter()
        {
            MissedCount = 0;
            NotifyPropertyChanged("MissedCount");
        }

        public bool CanUploadToWarehouse()
        {
            return warehouse.SettingsValid;
        }

        /// <summary>
        /// Asks the warehouse named in the settings for the newest revision and tells the user
        /// whether this one is it.
        /// </summary>
        public void CheckForUpdate()
        {
            string newest = warehouse.GetNewestRevision();
            long newestRevision;
            if (!long.TryParse(newest, out newestRevision))
            {
                MessageBox.Show("Sorry, unable to check for updates, please check the warehouse settings", "JY1-Sat Dashboard", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (newestRevision > Revision)
            {
                MessageBox.Show(string.Format("Revision {0} is available, this is revision {1}", newest, Revision), "JY1-Sat Dashboard", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(string.Format("Revision {0} is the newest", Revision), "JY1-Sat Dashboard", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public void Shutdown()
        {
            StopSource();
            warehouse.StopThreadedSubmit();
            StopWritingToDisk();
            Log.Close();
        }
    }
}
