/*
 * Code-behind for the settings screen, which keeps five stacked pages and their side radio buttons
 * in step with the view model's CurrentTab. The summary page's four go-to buttons, wired in the
 * constructor, and the side button handlers only write CurrentTab. The view model's
 * PropertyChanged event then calls ShowTab, which makes one page visible and checks its button.
 * When the DataContext becomes a PeakSettingsViewModel, the handler is attached and the current
 * tab is shown at once.
 */
using System.ComponentModel;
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
            // InitializeComponent must run first, because the named elements used below are null
            // until it creates them.
            InitializeComponent();

            SettingPage_Summary.ui_btnGoToPlayerPage.Click +=new RoutedEventHandler(ui_btnGoToPlayerPage_Click);

            SettingPage_Summary.ui_btnGoToRemotoServerPage.Click += new RoutedEventHandler(ui_btnGoToRemotoServerPage_Click);

            SettingPage_Summary.ui_btnGoToLocalServerPage.Click += new RoutedEventHandler(ui_btnGoToLocalServerPage_Click);

            SettingPage_Summary.ui_btnGoToNetworkPage.Click += new RoutedEventHandler(ui_btnGoToNetworkPage_Click);

            DataContextChanged += new DependencyPropertyChangedEventHandler(SettingMain_DataContextChanged);
        }

        /// <summary>
        /// The page shown and the checked side button follow PeakSettingsViewModel.CurrentTab, also
        /// when something other than this view changes it.
        /// </summary>
        void SettingMain_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PeakSettingsViewModel vm = e.NewValue as PeakSettingsViewModel;
            if (vm != null)
            {
                vm.PropertyChanged += new PropertyChangedEventHandler(vm_PropertyChanged);
                // Showing the tab at once makes the view match a tab that was set before this view
                // got the view model.
                ShowTab(vm.CurrentTab);
            }
        }

        void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentTab")
            {
                // The tab is read from sender, the view model that raised the event, not from
                // DataContext.
                ShowTab((sender as PeakSettingsViewModel).CurrentTab);
            }
        }

        /// <summary>
        /// The pages sit in one cell, so only the page of the tab is left visible. Both arrays are
        /// in SettingTab order, whose values are these indexes.
        /// </summary>
        private void ShowTab(SettingTab tab)
        {
            // The arrays are rebuilt on every call, so adding a tab means putting its page and its
            // button at the same index in both.
            UIElement[] pages = { SettingPage_Summary, SettingPage_Players, SettingPage_LocalServer, SettingPage_Servers, SettingPage_Network };
            RadioButton[] buttons = { ui_rdbSummary, ui_rdbPlayer, ui_rdbLocalServer, ui_rdbRemoteServer, ui_rdbNetwork };
            for (int i = 0; i < pages.Length; i++)
            {
                // Example: a tab value of 2 shows SettingPage_LocalServer and checks
                // ui_rdbLocalServer, while the other four pages are collapsed and take no layout
                // space and their buttons are unchecked.
                pages[i].Visibility = (i == (int)tab) ? Visibility.Visible : Visibility.Collapsed;
                buttons[i].IsChecked = (i == (int)tab);
            }
        }

        private void ui_btnGoToNetworkPage_Click(object sender, RoutedEventArgs e)
        {
            // The radio buttons are set here directly; setting CurrentTab afterward makes ShowTab
            // set the same state again if the view model reports the change.
            this.ui_rdbSummary.IsChecked = false;
            this.ui_rdbNetwork.IsChecked = true;
            // These handlers expect DataContext to be a PeakSettingsViewModel, because the as cast
            // gives null otherwise.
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
        /// Unlike the go-to handlers above, these set only CurrentTab and leave the radio buttons
        /// for ShowTab to update.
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
