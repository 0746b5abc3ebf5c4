/*
 * Shows a modal popup message built on a MessageViewModel, turning on one button for each flag
 * found in the button type and one icon for the icon type, and returns the button value the popup
 * reports. While the popup is open, the main window's view model has MessageBoxVisibility set to
 * Visible, and it is set back to Collapsed afterward.
 */
using MediaController.ViewModels;
using MediaController.ViewUtils;
using System.Windows;
using MediaController.Views;

namespace MediaController.ViewUtils
{
    class CommonMessageBox
    {
        public static MsgBoxButtonType Show(MsgBoxButtonType eMsgBoxType, MsgBoxIconType eIconType, string strMessage)
        {
            MsgBoxButtonType resultValue = MsgBoxButtonType.OK;
            MessageViewModel _viewModel = new MessageViewModel();
            PopupMessage popupMessage = new PopupMessage();
            popupMessage.DataContext = _viewModel;

            _viewModel.Message = strMessage;
            _viewModel.IconType = eIconType;
            // All four buttons start hidden, and each is then tested by masking its own flag, so a
            // value carrying several flags shows each of their buttons.
            popupMessage.btnOK.Visibility = Visibility.Hidden;
            popupMessage.btnCancel.Visibility = Visibility.Hidden;
            popupMessage.btnYes.Visibility = Visibility.Hidden;
            popupMessage.btnNo.Visibility = Visibility.Hidden;
            if ((eMsgBoxType & MsgBoxButtonType.OK) == MsgBoxButtonType.OK)
            {
                popupMessage.btnOK.Visibility = Visibility.Visible;
            }
            if ((eMsgBoxType & MsgBoxButtonType.CANCEL) == MsgBoxButtonType.CANCEL)
            {
                popupMessage.btnCancel.Visibility = Visibility.Visible;
            }
            if ((eMsgBoxType & MsgBoxButtonType.YES) == MsgBoxButtonType.YES)
            {
                popupMessage.btnYes.Visibility = Visibility.Visible;
            }
            if ((eMsgBoxType & MsgBoxButtonType.NO) == MsgBoxButtonType.NO)
            {
                popupMessage.btnNo.Visibility = Visibility.Visible;
            }

            popupMessage.imgInfo.Visibility = Visibility.Hidden;
            popupMessage.imgQuestion.Visibility = Visibility.Hidden;
            popupMessage.imgWarning.Visibility = Visibility.Hidden;
            // Any icon type other than Warning or Question falls through to the info image.
            if (eIconType == MsgBoxIconType.Warning)
            {
                popupMessage.imgWarning.Visibility = Visibility.Visible;
            }
            else if (eIconType == MsgBoxIconType.Question)
            {
                popupMessage.imgQuestion.Visibility = Visibility.Visible;
            }
            else
            {
                popupMessage.imgInfo.Visibility = Visibility.Visible;
            }

            popupMessage.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // CenterOwner places the popup over its owner, so the owner is set to the main window.
            popupMessage.Owner = App.Current.MainWindow;
            // The main window's DataContext must be a PeakMainViewModel here, because the as cast
            // gives null otherwise and the next line uses it.
            PeakMainViewModel mainVm = App.Current.MainWindow.DataContext as PeakMainViewModel;
            mainVm.MessageBoxVisibility = System.Windows.Visibility.Visible;
            resultValue = popupMessage.DoModal();
            mainVm.MessageBoxVisibility = System.Windows.Visibility.Collapsed;
            return resultValue;
        }
    }
}
