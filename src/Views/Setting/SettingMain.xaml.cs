using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Interactivity;
using MediaController.ViewModels;

namespace MediaController.Views.Setting
{
    public partial class SettingMain : UserControl
    {
        public SettingMain()
        {
            InitializeComponent();

            // The summary page's shortcut buttons jump to a page the same way the side radio
            // buttons do. These handlers are attached once, after InitializeComponent has created
            // the child pages.
            SettingPage_Summary.ui_btnGoToPlayerPage.Click +=new RoutedEventHandler(ui_btnGoToPlayerPage_Click);

            SettingPage_Summary.ui_btnGoToRemotoServerPage.Click += new RoutedEventHandler(ui_btnGoToRemotoServerPage_Click);

            SettingPage_Summary.ui_btnGoToLocalServerPage.Click += new RoutedEventHandler(ui_btnGoToLocalServerPage_Click);

            SettingPage_Summary.ui_btnGoToNetworkPage.Click += new RoutedEventHandler(ui_btnGoToNetworkPage_Click);
        }

        private void ui_btnGoToNetworkPage_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked in code does not raise Click, so the tab is also set directly
            // below. Unchecking Summary first keeps the side list in step with the page shown.
            this.ui_rdbSummary.IsChecked = false;
            this.ui_rdbNetwork.IsChecked = true;
            // Every handler assumes the DataContext is a PeakSettingsViewModel; any other
            // DataContext, or none, gives null here.
            PeakSettingsViewModel vm = this.DataContext as PeakSettingsViewModel;
            vm.CurrentTab = SettingTab.Network;
        }

        private void ui_btnGoToLocalServerPage_Click(object sender, RoutedEventArgs e)
        {
            this.ui_rdbSummary.IsChecked = false;
            this.ui_rdbLocalServer.IsChecked = true;
            PeakSettingsViewModel vm = this.DataContext as PeakSettingsViewModel;
            vm.CurrentTab = SettingTab.LocalServer;
        }

        private void ui_btnGoToRemotoServerPage_Click(object sender, RoutedEventArgs e)
        {
            this.ui_rdbSummary.IsChecked = false;
            this.ui_rdbRemoteServer.IsChecked = true;
            PeakSettingsViewModel vm = this.DataContext as PeakSettingsViewModel;
            vm.CurrentTab = SettingTab.RemoteServer;
        }

        private void ui_btnGoToPlayerPage_Click(object sender, RoutedEventArgs e)
        {
            this.ui_rdbSummary.IsChecked = false;
            this.ui_rdbPlayer.IsChecked = true;
            PeakSettingsViewModel vm = this.DataContext as PeakSettingsViewModel;
            vm.CurrentTab = SettingTab.Player;
        }

        /// <summary>
        /// Radio clicks only switch the tab. The radio group itself already updates which button is
        /// checked.
        /// </summary>
        private void OnSummaryClick(object sender, RoutedEventArgs e)
        {
            PeakSettingsViewModel vm = this.DataContext as PeakSettingsViewModel;
            vm.CurrentTab = SettingTab.Summary;
        }

        private void OnRemoteServerClick(object sender, RoutedEventArgs e)
        {
            PeakSettingsViewModel vm = this.DataContext as PeakSettingsViewModel;
            vm.CurrentTab = SettingTab.RemoteServer;
        }

        private void OnPlayerClick(object sender, RoutedEventArgs e)
        {
            PeakSettingsViewModel vm = this.DataContext as PeakSettingsViewModel;
            vm.CurrentTab = SettingTab.Player;
        }

        private void OnLocalServerClick(object sender, RoutedEventArgs e)
        {
            PeakSettingsViewModel vm = this.DataContext as PeakSettingsViewModel;
            vm.CurrentTab = SettingTab.LocalServer;
        }

        private void OnNetWorkClick(object sender, RoutedEventArgs e)
        {
            PeakSettingsViewModel vm = this.DataContext as PeakSettingsViewModel;
            vm.CurrentTab = SettingTab.Network;
        }
    }
}
