/*
 * Lists the audio devices for the captures, forwards tuning settings to AudioLib's decoder and
 * dongle, and redraws the decoder's spectrum every 250 ms while updates are enabled. The auto-tune
 * limits live in this class's fields: the setters send them to the decoder, the timer draws them,
 * and dragging the low or high handle writes back through the same setters. The centre frequency
 * lives only in the decoder; its handle sets it there and each tick reads it back. TuningChart
 * must be assigned before the timer draws anything, because until then each tick returns at once.
 */
using Microsoft.Research.DynamicDataDisplay;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Dashboard
{
    /// <summary>
    /// Drives the Tuning panel and holds the audio devices the captures use. While updates are
    /// enabled the decoder's spectrum is drawn on the plotter, with its centre frequency and the
    /// auto-tune limits as vertical lines that the sliders move.
    /// </summary>
    public class TuningViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Picks the spectrum's top frequency through DisplayRangeHigh: Scale48k shows up to 24000
        /// Hz, Scale96k up to 48000 Hz.
        /// </summary>
        public enum TuningDisplayModeEnum
        {
            Scale48k,
            Scale96k
        }

        /// <summary>
        /// Sets both the buffer size asked of the decoder and the number of points plotted per
        /// tick.
        /// </summary>
        const int FftBins = 512;
        /// <summary>
        /// Starts both device lists, so the selection getters have a device to return even when
        /// nothing else is listed.
        /// </summary>
        static readonly AudioDevice DefaultDevice = new AudioDevice(-1, "Any", "Default Device");

        public event PropertyChangedEventHandler PropertyChanged;

        private DispatcherTimer updateTimer = new DispatcherTimer();
        private AudioDevice selectedInput;
        private AudioDevice selectedOutput;
        private bool autoTune;
        private bool monitorAudio;
        /// <summary>
        /// Default auto-tune span of 10000 to 14000 Hz, sent to the decoder only once a tuning
        /// setter runs.
        /// </summary>
        private double autoTuneLow = 10000;
        private double autoTuneHigh = 14000;
        /// <summary>
        /// Starts at 0 and reaches the dongle only through the property setter.
        /// </summary>
        private int dongleFrequencyInHz;
        private ChartPlotter tuningChart;
        private LineGraph fftLine;
        private LineGraph viewportLine;
        private VerticalLine centreFreq;
        private VerticalLine limitLow;
        private VerticalLine limitHigh;
        private DraggablePoint sliderCentre;
        private DraggablePoint sliderLow;
        private DraggablePoint sliderHigh;

        public TuningViewModel()
        {
            InputAudioDevices = new ObservableCollection<AudioDevice> { DefaultDevice };
            OutputAudioDevices = new ObservableCollection<AudioDevice> { DefaultDevice };
            TuningDisplayMode = TuningDisplayModeEnum.Scale48k;
            // Four refreshes a second; the timer stays off until TuningUpdatesEnabled is set, and
            // a DispatcherTimer ticks on the UI thread, so the plot can be changed directly.
            updateTimer.Interval = TimeSpan.FromMilliseconds(250);
            updateTimer.Tick += UpdateTimer_Tick;
        }

        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #region Devices
        public ObservableCollection<AudioDevice> InputAudioDevices { get; private set; }
        public ObservableCollection<AudioDevice> OutputAudioDevices { get; private set; }

        /// <summary>
        /// The first listed device, the default one, until the user picks another. A list being
        /// rebuilt pushes null, which keeps the choice.
        /// </summary>
        public AudioDevice SelectedInputAudioDevice
        {
            // Falls back first to the list's first entry, then to DefaultDevice when the list is
            // empty.
            get { return selectedInput ?? InputAudioDevices.FirstOrDefault() ?? DefaultDevice; }
            set
            {
                if (value != null)
                {
                    selectedInput = value;
                    NotifyPropertyChanged("SelectedInputAudioDevice");
                }
            }
        }

        public AudioDevice SelectedOutputAudioDevice
        {
            get { return selectedOutput ?? OutputAudioDevices.FirstOrDefault() ?? DefaultDevice; }
            set
            {
                if (value != null)
                {
                    selectedOutput = value;
                    NotifyPropertyChanged("SelectedOutputAudioDevice");
                }
            }
        }
        #endregion

        #region Tuning
        public bool AutoTune
        {
            get { return autoTune; }
            set
            {
                autoTune = value;
                // The field is stored first because ApplyAutoTuneRange reads it.
                ApplyAutoTuneRange();
                NotifyPropertyChanged("AutoTune");
            }
        }

        public double AutoTuneLow
        {
            get { return autoTuneLow; }
            set
            {
                autoTuneLow = value;
                ApplyAutoTuneRange();
                NotifyPropertyChanged("AutoTuneLow");
            }
        }

        public double AutoTuneHigh
        {
            get { return autoTuneHigh; }
            set
            {
                autoTuneHigh = value;
                ApplyAutoTuneRange();
                NotifyPropertyChanged("AutoTuneHigh");
            }
        }

        public bool MonitorAudio
        {
            get { return monitorAudio; }
            set
            {
                monitorAudio = value;
                AudioLib.Decode.EnableMonitorAudio(value);
                NotifyPropertyChanged("MonitorAudio");
            }
        }

        public int DongleFrequencyInHz
        {
            get { return dongleFrequencyInHz; }
            set
            {
                dongleFrequencyInHz = value;
                AudioLib.Dongle.SetFrequency(value);
                NotifyPropertyChanged("DongleFrequencyInHz");
            }
        }

        /// <summary>
        /// With auto tune the decoder follows the signal between the limits; without it the range
        /// closes on the centre frequency.
        /// </summary>
        private void ApplyAutoTuneRange()
        {
            if (autoTune)
            {
                AudioLib.Decode.SetAutoTuneFrequencyRange((float)autoTuneLow, (float)autoTuneHigh);
            }
            else
            {
                // With auto tune off, both ends equal the current centre; a centre of 12000 gives
                // the range 12000 to 12000.
                float centre = AudioLib.Decode.GetCentreFrequency();
                AudioLib.Decode.SetAutoTuneFrequencyRange(centre, centre);
            }
        }
        #endregion

        #region Display
        public TuningDisplayModeEnum TuningDisplayMode { get; set; }

        /// <summary>
        /// Highest frequency shown: half the sample rate of the display mode.
        /// </summary>
        private double DisplayRangeHigh
        {
            // Half the sample rate: 96000 / 2 = 48000, otherwise 48000 / 2 = 24000.
            get { return TuningDisplayMode == TuningDisplayModeEnum.Scale96k ? 48000 : 24000; }
        }

        public bool TuningUpdatesEnabled
        {
            get { return updateTimer.IsEnabled; }
            set { updateTimer.IsEnabled = value; }
        }

        /// <summary>
        /// The plotter of the Tuning panel; its children are found by the names the panel gives them.
        /// </summary>
        public ChartPlotter TuningChart
        {
            get { return tuningChart; }
            set
            {
                // Stored before the lookups, since Child searches this plotter; First throws if
                // any of the eight names is absent.
                tuningChart = value;
                fftLine = Child<LineGraph>("fftLine");
                viewportLine = Child<LineGraph>("viewportLine");
                centreFreq = Child<VerticalLine>("centreFreq");
                limitLow = Child<VerticalLine>("limitLow");
                limitHigh = Child<VerticalLine>("limitHigh");
                sliderCentre = Child<DraggablePoint>("sliderCentre");
                sliderLow = Child<DraggablePoint>("sliderLow");
                sliderHigh = Child<DraggablePoint>("sliderHigh");
                // The centre handle writes straight to the decoder, while the limit handles go
                // through the properties, so a drag also re-applies the range and notifies
                // bindings.
                sliderCentre.PositionChanged += (s, e) => AudioLib.Decode.SetCentreFrequency((float)sliderCentre.Position.X);
                sliderLow.PositionChanged += (s, e) => AutoTuneLow = sliderLow.Position.X;
                sliderHigh.PositionChanged += (s, e) => AutoTuneHigh = sliderHigh.Position.X;
            }
        }

        private T Child<T>(string name) where T : FrameworkElement
        {
            return tuningChart.Children.OfType<T>().First(c => c.Name == name);
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            if (tuningChart == null)
            {
                return;
            }

            float[] buffer = new float[FftBins];
            // When no spectrum is collected, the previous curve stays on screen.
            if (AudioLib.Decode.CollectFftOutput(0, (float)DisplayRangeHigh, buffer))
            {
                PointCollection points = new PointCollection(FftBins);
                for (int i = 0; i < FftBins; i++)
                {
                    // Spreads the bins evenly from 0 to the top: with 24000 Hz, bin 0 sits at 0
                    // Hz, bin 1 at about 46.97 Hz and bin 511 at exactly 24000 Hz.
                    points.Add(new Point(i * DisplayRangeHigh / (FftBins - 1), buffer[i]));
                }
                fftLine.Points = points;
            }

            // Read fresh each tick, so the line and handle show the decoder's own centre rather
            // than a stored copy.
            double centre = AudioLib.Decode.GetCentreFrequency();
            centreFreq.Value = centre;
            limitLow.Value = autoTuneLow;
            limitHigh.Value = autoTuneHigh;
            // Marks the auto-tune span with a flat segment at height 0 from the low to the high
            // limit.
            viewportLine.Points = new PointCollection { new Point(autoTuneLow, 0), new Point(autoTuneHigh, 0) };
            // Moved only when they differ, so that a handle being dragged is not pulled back.
            MoveSlider(sliderCentre, centre);
            MoveSlider(sliderLow, autoTuneLow);
            MoveSlider(sliderHigh, autoTuneHigh);
        }

        /// <summary>
        /// Compares X only, since every handle is kept at height 0.
        /// </summary>
        private void MoveSlider(DraggablePoint slider, double frequency)
        {
            if (slider.Position.X != frequency)
            {
                slider.Position = new Point(frequency, 0);
            }
        }
        #endregion
    }
}
