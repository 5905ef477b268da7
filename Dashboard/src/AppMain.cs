/*
 * Starts the program: Main registers an assembly resolver backed by EmbeddedAssemblyLoader, then
 * CheckDlls probes AudioLib, fftw3f (through AudioLib), PortAudio, ssdv and codec2 for presence
 * and minimum revision, stopping at the first failure with an error box. Only when every check
 * passes does StartApplication create the App, attach a handler that shows unhandled UI exceptions
 * in a message box, and run the dispatcher loop. The resolver is registered first so that later
 * assembly loads can fall back to it.
 */
using AudioLib;
using PortAudioSharp;
using SsdvLib;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Dashboard
{
    static public class AppMain
    {
        /// <summary>
        /// Lowest accepted revision for each library; CheckDlls rejects a lower one unless it
        /// equals SPECIAL_VERSION.
        /// </summary>
        const long MIN_AUDIOLIB_REVISION = 827;
        const long MIN_PORTAUDIO_REVISION = 1899;
        const long MIN_SSDV_REVISION = 1136;
        const long MIN_CODEC2_REVISION = 1136;
        /// <summary>
        /// A revision equal to this passes any version check: AudioLib reporting 666 is accepted
        /// although 666 &lt; 827, while 700 is rejected.
        /// </summary>
        const long SPECIAL_VERSION = 666;

        [STAThread]
        [DebuggerNonUserCode]
        public static void Main()
        {
            // Removing first leaves exactly one subscription even if Main runs again; this must
            // come before CheckDlls and StartApplication, whose types may need resolving.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            if (CheckDlls())
            {
                StartApplication();
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Runs only when normal probing fails; the requested full name goes to
            // EmbeddedAssemblyLoader and its result goes back to the runtime.
            return EmbeddedAssemblyLoader.GetAssembly(args.Name);
        }

        /// <summary>
        /// NoInlining keeps App and its WPF types out of Main's compiled body, so they load only
        /// after the resolver is registered and the checks pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartApplication()
        {
            App app = new App();
            // Attached before InitializeComponent and Run so that errors raised while loading
            // markup or inside the message loop reach the handler.
            app.DispatcherUnhandledException += UnhandledExceptionHandler;
            app.InitializeComponent();
            app.Run();
        }

        private static void UnhandledExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(
                string.Format("Sorry, an error has occured please seek help at forum.example copying (CTRL+C) the following information\n\n{0}", e.Exception),
                "JY1-Sat Dashboard Error",
                MessageBoxButton.OK,
                MessageBoxImage.Error
            );
            // Marking the exception handled keeps the dispatcher, and so the application, running
            // after the box closes, instead of terminating.
            e.Handled = true;
        }

        private static bool CheckDlls()
        {
            UInt64 revision = 0;
            Int64 revisionaudio = 0;
            UInt32 ssdvrevision = 0;
            UInt32 codec2revision = 0;
            // The zero defaults never reach the version checks, because each probe that throws
            // returns false first.
            bool fftwfound = false;

            // Check AudioLib
            try
            {
                // Any exception from this call is taken to mean the DLL is absent.
                revision = AudioLib.Library.GetVersion();
            }
            catch (Exception)
            {
                MessageBox.Show("Sorry, unable to start, could not find AudioLib.dll, try running repair from the installer...", "JY1-Sat Dashboard Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            // Check fftw3f
            try
            {
                fftwfound = AudioLib.Library.CheckFftwExists();
            }
            catch (Exception)
            {
            }
            // An exception in the probe above leaves fftwfound false, so a throwing probe and a
            // false result give the same message.
            if (!fftwfound)
            {
                MessageBox.Show("Sorry, unable to start, could not find libfftw3f-3.dll, try running repair from the installer...", "JY1-Sat Dashboard Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            // Check Port Audio
            try
            {
                revisionaudio = PortAudio.Pa_GetVersion();
            }
            catch (Exception)
            {
                MessageBox.Show("Sorry, unable to start, could not find PortAudio.dll, try running repair from the installer...", "JY1-Sat Dashboard Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            // Check Ssdv Library
            try
            {
                ssdvrevision = SsdvLib.Library.GetVersion();
            }
            catch (Exception)
            {
                MessageBox.Show("Sorry, unable to start, could not find ssdv.dll, try running repair from the installer...", "JY1SAT Dashboard Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            // Check codec2 Library
            try
            {
                codec2revision = codec2Lib.Library.GetVersion();
            }
            catch (Exception)
            {
                MessageBox.Show("Sorry, unable to start, could not find codec2.dll, try running repair from the installer...", "JY1SAT Dashboard Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            // All five libraries are confirmed present before any revision is compared, so a
            // missing DLL is reported ahead of an outdated one; e.g. AudioLib 800 fails and 827
            // passes.
            if ((MIN_AUDIOLIB_REVISION > revision) && (SPECIAL_VERSION != revision))
            {
                MessageBox.Show("Sorry, wrong version of AudioLib.dll, found [" + revision + "] but need [" + MIN_AUDIOLIB_REVISION + "] try running repair from the installer...", "JY1-Sat Dashboard Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            if ((MIN_PORTAUDIO_REVISION > revisionaudio) && (SPECIAL_VERSION != revisionaudio))
            {
                MessageBox.Show("Sorry, wrong version of PortAudio.dll, found [" + revisionaudio + "] but need [" + MIN_PORTAUDIO_REVISION + "] try running repair from the installer...", "JY1-Sat Dashboard Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            if ((MIN_SSDV_REVISION > ssdvrevision) && (SPECIAL_VERSION != ssdvrevision))
            {
                MessageBox.Show("Sorry, wrong version of ssdv.dll, found [" + ssdvrevision + "] but need [" + MIN_SSDV_REVISION + "] try running repair from the installer...", "JY1-Sat Dashboard Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            if ((MIN_CODEC2_REVISION > codec2revision) && (SPECIAL_VERSION != codec2revision))
            {
                MessageBox.Show("Sorry, wrong version of codec2.dll, found [" + codec2revision + "] but need [" + MIN_CODEC2_REVISION + "] try running repair from the installer...", "JY1SAT Dashboard Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return false;
            }

            return true;
        }
    }
}
