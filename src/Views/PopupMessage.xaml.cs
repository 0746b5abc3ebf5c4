using System.Windows;
using MediaController.ViewUtils;

namespace MediaController.Views
{
    /// <summary>
    /// The modal message window that CommonMessageBox fills: it shows the buttons and icon made
    /// visible there and the Message of its MessageViewModel.
    /// </summary>
    public partial class PopupMessage : Window
    {
        // Closing the window without a button counts as Cancel.
        private MsgBoxButtonType result = MsgBoxButtonType.CANCEL;

        public PopupMessage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the window modally and returns the button that closed it.
        /// </summary>
        public MsgBoxButtonType DoModal()
        {
            ShowDialog();
            return result;
        }

        private void CloseWith(MsgBoxButtonType button)
        {
            result = button;
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(MsgBoxButtonType.OK);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(MsgBoxButtonType.CANCEL);
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(MsgBoxButtonType.YES);
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            CloseWith(MsgBoxButtonType.NO);
        }
    }
}
