/*
 * Code-behind for a renderer settings panel. Selecting a renderer checks the radio button for its
 * type, and Apply writes the checked type back to the selected RendererViewModel. When the panel
 * becomes visible, it selects the center renderer through the PeakSettingsViewModel data context
 * and scrolls the list to it.
 */
namespace MediaController.Views.Setting
{
    using System.Windows;
    using System.Windows.Controls;

    using MediaController.Common;
    using MediaController.ViewModels;
    using MediaController.Utils;

    public partial class SettingPlayer : UserControl
    {
        public SettingPlayer()
        {
            InitializeComponent();
            // These handlers are attached after InitializeComponent, which creates listRenderer.
            listRenderer.SelectionChanged += new SelectionChangedEventHandler(listRenderer_SelectionChanged);
            listRenderer.GotFocus += new RoutedEventHandler(listRenderer_GotFocus);
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(SettingPlayer_IsVisibleChanged);
        }

        void SettingPlayer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == e.NewValue) return;

            // Only the change to visible acts. The selection is made first so that SelectedIndex
            // is current when the list scrolls.
            if ((bool)e.NewValue)
            {
                (this.DataContext as PeakSettingsViewModel).SelectCenterRenderer();
                ScrollToIndex(listRenderer.SelectedIndex);
            }
        }

        /// <summary>
        /// Stores the checked icon type on the selected renderer. If no renderer is selected, or no
        /// radio button is checked, nothing changes.
        /// </summary>
        private void ui_btnApply_Click(object sender, RoutedEventArgs e)
        {
            var selectedRenderer = listRenderer.SelectedItem as RendererViewModel;
            if (selectedRenderer == null) return;

            if (ui_btnTV.IsChecked == true)
                selectedRenderer.RenderType = RENDERERTYPE.TV;
            else if (ui_btnNetbook.IsChecked == true)
                selectedRenderer.RenderType = RENDERERTYPE.NETBOOK;
            else if (ui_btnDigitalFrame.IsChecked == true)
                selectedRenderer.RenderType = RENDERERTYPE.PHOTOFRAME;
            else if (ui_btnComputer.IsChecked == true)
                selectedRenderer.RenderType = RENDERERTYPE.DESKTOP;
            else if (ui_btnHomeTheater.IsChecked == true)
                selectedRenderer.RenderType = RENDERERTYPE.SPEAKER;
            else if (ui_btnMobile.IsChecked == true)
                selectedRenderer.RenderType = RENDERERTYPE.MOBILEPHONE;
        }

        private void listRenderer_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void listRenderer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var rendererViewModel = listRenderer.SelectedItem as RendererViewModel;
            if (rendererViewModel == null) return;

            // Each type checks at most one button, and this method never unchecks any.
            switch (rendererViewModel.RenderType)
            {
                case RENDERERTYPE.TV:
                // QUAVILORTV shows as TV and QUAVILORCOMPUTER as Computer. Apply would then write
                // back TV or DESKTOP.
                case RENDERERTYPE.QUAVILORTV:
                    ui_btnTV.IsChecked = true;
                    break;
                case RENDERERTYPE.NETBOOK:
                    ui_btnNetbook.IsChecked = true;
                    break;
                case RENDERERTYPE.DESKTOP:
                case RENDERERTYPE.QUAVILORCOMPUTER:
                    ui_btnComputer.IsChecked = true;
                    break;
                case RENDERERTYPE.PHOTOFRAME:
                    ui_btnDigitalFrame.IsChecked = true;
                    break;
                case RENDERERTYPE.SPEAKER:
                    ui_btnHomeTheater.IsChecked = true;
                    break;
                case RENDERERTYPE.MOBILEPHONE:
                    ui_btnMobile.IsChecked = true;
                    break;
                // LOCAL has no button, so the previously checked button stays checked and Apply
                // would write that button's type.
                case RENDERERTYPE.LOCAL:
                    break;
            }
        }

        /// <summary>
        /// Sets the vertical offset to one less than the index, which matches an item position only
        /// when the list scrolls by item. Index 0 asks for -1, and no selection (-1) asks for -2.
        /// Nothing happens if no ScrollViewer is found.
        /// </summary>
        public void ScrollToIndex(int index)
        {
            var viewer = listRenderer.GetScrollViewer();
            if(viewer != null)
                viewer.ScrollToVerticalOffset(index - 1);
        }
    }
}
