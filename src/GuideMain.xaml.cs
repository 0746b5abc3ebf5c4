/*
 * Switches a guide control among five panels: a summary page and four detail pages for network,
 * local server, remote server and player. Setting CurrentMode collapses every panel and then shows
 * the one matching the mode. The summary's buttons set the matching detail mode, each detail
 * page's OK button returns to the summary, and every Close button hands off to the main window's
 * HideGuide. No mode is applied until the Loaded handler selects the summary page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using MediaController.Common;

namespace MediaController
{
    public partial class GuideMain : UserControl
    {
        /// <summary>
        /// Backing field for CurrentMode; setting it directly bypasses the panel visibility update.
        /// </summary>
        GuideMode _currentMode;
        public GuideMode CurrentMode
        {
            get
            {
                return _currentMode;
            }
            set
            {
                _currentMode = value;
                // All five panels are collapsed first so the previous mode's panel never stays
                // visible alongside the new one.
                gSummary.Visibility = Visibility.Collapsed;
                gLocalServer.Visibility = Visibility.Collapsed;
                gPlayer.Visibility = Visibility.Collapsed;
                gRemoteServer.Visibility = Visibility.Collapsed;
                gNetwork.Visibility = Visibility.Collapsed;
                switch (_currentMode)
                {
                    case GuideMode.Summary:
                        gSummary.Visibility = Visibility.Visible;
                        break;
                    case GuideMode.LocalServer:
                        gLocalServer.Visibility = Visibility.Visible;
                        break;
                    case GuideMode.RemoteServer:
                        gRemoteServer.Visibility = Visibility.Visible;
                        break;
                    case GuideMode.Player:
                        gPlayer.Visibility = Visibility.Visible;
                        break;
                    case GuideMode.Network:
                        gNetwork.Visibility = Visibility.Visible;
                        break;
                    // A mode value outside the five listed cases leaves every panel collapsed.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each sub-page exposes its own buttons, and their Click events are wired here, so
        /// navigation lives entirely in this class rather than in the pages.
        /// </summary>
        public GuideMain()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(GuideMain_Loaded);

            gSummary.ui_btnClose.Click += new RoutedEventHandler(CloseGuide);
            gSummary.ui_btnNetwork.Click += new RoutedEventHandler((v, e) => { CurrentMode = GuideMode.Network; });
            gSummary.ui_btnLocalServer.Click += new RoutedEventHandler((v, e) => { CurrentMode = GuideMode.LocalServer; });
            gSummary.ui_btnRemoteServer.Click += new RoutedEventHandler((v, e) => { CurrentMode = GuideMode.RemoteServer; });
            gSummary.ui_btnPlayer.Click += new RoutedEventHandler((v, e) => { CurrentMode = GuideMode.Player; });

            gNetwork.ui_btnClose.Click += new RoutedEventHandler(CloseGuide);
            gNetwork.ui_btnOK.Click += new RoutedEventHandler((v, e) => { CurrentMode = GuideMode.Summary; });

            gLocalServer.ui_btnClose.Click += new RoutedEventHandler(CloseGuide);
            gLocalServer.ui_btnOK.Click += new RoutedEventHandler((v, e) => { CurrentMode = GuideMode.Summary; });

            gRemoteServer.ui_btnClose.Click += new RoutedEventHandler(CloseGuide);
            gRemoteServer.ui_btnOK.Click += new RoutedEventHandler((v, e) => { CurrentMode = GuideMode.Summary; });

            gPlayer.ui_btnClose.Click += new RoutedEventHandler(CloseGuide);
            gPlayer.ui_btnOK.Click += new RoutedEventHandler((v, e) => { CurrentMode = GuideMode.Summary; });
        }


        void GuideMain_Loaded(object sender, RoutedEventArgs e)
        {
            // The starting page is chosen when the control loads, not in the constructor.
            this.CurrentMode = GuideMode.Summary;
        }

        /// <summary>
        /// Every Close button on all five pages routes here, so closing from any page goes through
        /// PeakMain.HideGuide on the application's main window.
        /// </summary>
        void CloseGuide(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MediaController.Views.PeakMain).HideGuide();
        }
    }
}
