/*
 * Starts and runs the WPF application. On startup it shows a message and shuts down unless WMI
 * reports a computer manufacturer with the expected prefix. Otherwise it plays a start sound,
 * removes focus rectangles, routes unhandled UI exceptions to the main view model, loads
 * culture-specific and view-model string resources, and shows the main window bound to a new view
 * model. User settings are saved on exit. A busy flag drives the main window's hourglass and is
 * cleared by a 20-second DispatcherTimer. The Win32 declarations let the app register a window
 * message and send it to other processes' main windows.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using MediaController.Views;
using MediaController.Utils;
using MediaController.ViewModels;
using MediaController.ViewUtils;
using MediaController.Common;
using System.Windows.Threading;
using System.Management;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace MediaController
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Called in the constructor, so it runs before the Startup event and any of its
            // handlers.
            WpfSingleInstance.Make("MediaController", this);
        }

        private PeakMainViewModel peakMainViewModel;
        private LoadingPageHelper loadingHelper;
        /// <summary>
        /// Kept in a static field so the named mutex stays referenced for the life of the process.
        /// </summary>
        private static Mutex SingleMutex;
        /// <summary>
        /// RegisterWindowMessage returns the same id in every process that registers the same
        /// string, so instances can recognise each other's message.
        /// </summary>
        public static uint MessageId;
        bool _bBusyState = false;
        /// <summary>
        /// Created lazily on the first real change of bBusyState and reused afterwards.
        /// </summary>
        private DispatcherTimer timer;

        public class Win32
        {
            //Windows Messages
            public const uint WM_COPYDATA = 0x004A;
            public const uint WM_SYSCOMMAND = 0x0112;
            public const int SC_MONITORPOWER = 0xF170;

            /// <summary>
            /// Sequential layout keeps the fields in declaration order to match the native
            /// COPYDATASTRUCT.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct COPYDATASTRUCT
            {
                public IntPtr dwData;
                public int cbData;
                public IntPtr lpData;
            }

            [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern uint RegisterWindowMessage(string lpString);

            [Flags]
            public enum SendMessageTimeoutFlags : uint
            {
                SMTO_NORMAL = 0x0,
                SMTO_BLOCK = 0x1,
                SMTO_ABORTIFHUNG = 0x2,
                SMTO_NOTIMEOUTIFNOTHUNG = 0x8
            }

            [DllImport("user32.dll")]
            public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll")]
            public static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg,
                IntPtr wParam, IntPtr lParam, SendMessageTimeoutFlags fuFlags,
                uint uTimeout, out IntPtr lpdwResult);
        }

        /// <summary>
        /// The order matters: the machine check must come first, resources before the window, and
        /// the window before its data context.
        /// </summary>
        private void OnStartup(object sender, StartupEventArgs e)
        {
            if (!IsQuavilorPC())
            {
                // ThreeLetterWindowsLanguageName is "KOR" for Korean, so lower-casing it lets the
                // Korean message be chosen.
                if (Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName.ToLower().Contains("kor"))
                {
                    MessageBox.Show("이 프로그램은 삼성 컴퓨터에서만 사용할 수 있습니다."); 
                }
                else
                {
                    MessageBox.Show("This Program can be run only on Quavilor computer.");
                }
                // Shutdown does not end this method, so the return is what keeps the rest of
                // startup from running.
                App.Current.Shutdown();
                return;
            }

            // Play Program-On Sound
            DefineClass.PlaySoundEffect(SOUND_EFFECT.PROGRAM_ON);

            // Gives ContentControl and every derived control a null focus visual style, which
            // hides the dashed focus rectangle; a type's metadata can be overridden only once, so
            // this must run a single time.
            ContentControl.FocusVisualStyleProperty.OverrideMetadata(
            typeof(ContentControl),
            new FrameworkPropertyMetadata(
              null,
              FrameworkPropertyMetadataOptions.Inherits));

            // Registered before any window is built, so exceptions during view construction also
            // reach the handler.
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
            // Loaded before the main window so localized strings are available when its views are
            // created.
            LoadLocalizationResource();

            // MainViewModel reads its texts from this dictionary, so it is set before any view model.
            ResourceDictionaryUtil.Resources = new ResourceDictionary() { Source = new Uri("/EasyContentShare;component/Resources/ViewModelStrings.xaml", UriKind.Relative) };

            PeakMain mainWindow = new PeakMain();
            mainWindow.Show();
            peakMainViewModel = new PeakMainViewModel();
            // Setting the DataContext makes PeakMain build its views; the view models exist by now.
            mainWindow.DataContext = peakMainViewModel;
        }

        private void OnExit(object sender, ExitEventArgs e)
        {
            UserSettings.Instance.SaveSettings();
        }

        /// <summary>
        /// Reports the exception through the main window's view model when it is a MainViewModel;
        /// any other data context reports nothing.
        /// </summary>
        void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                MainViewModel mainVm = App.Current.MainWindow.DataContext as MainViewModel;
                if (mainVm != null)
                    mainVm.SetError(e.Exception);
            }
            catch (Exception ex)
            {
                // A failure while reporting, such as a missing main window, is shown directly
                // instead.
                MessageBox.Show(ex.ToString());
            }
            // Marking the exception handled keeps the dispatcher running instead of terminating
            // the application.
            e.Handled = true;
        }

        private void CheckAlreadyRunning(StartupEventArgs e)
        {
            bool createdNew = false;
            // Registers the message id that ActivateAlreadyRunningApp sends.
            MessageId = Win32.RegisterWindowMessage("{BC48D80D-B3DE-452d-AC65-181ED937DBA9}");
            SingleMutex = new System.Threading.Mutex(false, "Quavilor_AllShare");

            try
            {
                if (createdNew == false)
                {
                    if (createdNew || !SingleMutex.WaitOne(1, true))
                    {
                        this.ActivateAlreadyRunningApp();
                        App.Current.Shutdown();
                    }
                }
            }
            catch (System.Threading.AbandonedMutexException exp)
            {
                if (exp.Mutex != null)
                    exp.Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// if current process already run, we try to find main window handle for sending message
        /// </summary>
        private void ActivateAlreadyRunningApp()
        {
            Process[] myProcesses = Process.GetProcesses();
            IntPtr result;
            IntPtr returnValue;

            foreach (Process p in myProcesses)
            {
                // The message goes to each process's main window handle; SMTO_ABORTIFHUNG skips
                // hung windows and each send waits at most 2000 ms, so slow windows add up.
                returnValue = Win32.SendMessageTimeout(p.MainWindowHandle, MessageId, IntPtr.Zero, IntPtr.Zero, Win32.SendMessageTimeoutFlags.SMTO_BLOCK | Win32.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 2000, out result);
                if (returnValue != IntPtr.Zero)
                {
                    int nResult = (int)result;
                }
            }
        }

        /// <summary>
        /// Tracks whether the app is busy. Repeated values are ignored, and no change is made while
        /// the main window is in the content selector state. Setting true shows the hourglass and
        /// starts the 20-second timer; setting false hides the hourglass and stops the timer.
        /// </summary>
        public bool bBusyState
        {
            get
            {
                return _bBusyState;
            }
            set
            {
                if (value == _bBusyState)
                    return;

                if ((MainWindow as PeakMain).currentState == MAINWINDOWSTATE.CONTENTSELECTOR)
                    return;

                _bBusyState = value;
                if (timer == null)
                {
                    timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(20);
                    timer.Tick += new EventHandler(timer_Tick);
                }
                if (_bBusyState == true)
                {
                    (MainWindow as PeakMain).EnableSandGlass();
                    // Start is reached only on a false-to-true change, so the timer is never
                    // already running here.
                    timer.Start();
                }
                else
                {
                    (MainWindow as PeakMain).DisableSandGlass();
                    timer.Stop();
                }
            }
        }

        /// <summary>
        /// Clears a busy state that is still set when the 20-second timer ticks.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            if (_bBusyState == true)
            {
                // Going through the property also hides the hourglass and stops the timer; in the
                // content selector state the setter returns early, so the flag stays true and the
                // timer ticks again 20 seconds later.
                bBusyState = false;
            }
        }

        /// <summary>
        /// Loads a culture-specific resource assembly. For example, English (US) gives "ENU", the
        /// path StartupPath\language\lang_ENU.dll and the class "ClassLibrary_ENU.Resource1".
        /// </summary>
        private void LoadLocalizationResource()
        {
            CultureInfo currentCulture = Thread.CurrentThread.CurrentUICulture;
            string strCurrLanguage = currentCulture.ThreeLetterWindowsLanguageName;
            string resourcePath = System.Windows.Forms.Application.StartupPath + @"\language\lang_" + strCurrLanguage + ".dll";
            string className = string.Format("ClassLibrary_{0}.Resource1", strCurrLanguage.ToUpper());

            System.Reflection.Assembly assembly = null;
            try
            {
                // LoadFile needs an absolute path, which StartupPath supplies. If loading fails,
                // the exception is ignored and CurrentUIResource keeps its earlier value.
                assembly = Assembly.LoadFile(resourcePath);
                LocalizeResourceManager.CurrentUIResource = new System.Resources.ResourceManager(className, assembly);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// 삼성 PC인지 여부를 체크
        /// </summary>
        private bool IsQuavilorPC()
        {
            // Queries WMI for the Win32_ComputerSystem rows, which carry the machine manufacturer.
            System.Management.ManagementObjectSearcher searcher =
                new System.Management.ManagementObjectSearcher("root\\CIMV2", "Select * from Win32_ComputerSystem");

            foreach (System.Management.ManagementObject obj in searcher.Get())
            {
                try
                {
                    // A null Manufacturer makes ToString throw; the empty catch skips that row and
                    // checks the next.
                    string temp = obj.GetPropertyValue("Manufacturer").ToString();
                    if (temp.StartsWith("QUAVILOR ELECTRONICS CO"))
                        return true;
                }
                catch { }
            }
            // Reached when no row has the expected prefix, including when the query returns no
            // rows.
            return false;
        }
    }
}
