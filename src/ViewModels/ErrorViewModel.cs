using System;
using System.Windows;
using System.Windows.Input;

namespace MediaController.ViewModels
{
    /// <summary>
    /// Backs the display of an unexpected error: it shows the exception's message until OK is
    /// pressed. Made from null, it shows nothing.
    /// </summary>
    public class ErrorViewModel : ViewModelBase
    {
        private string message;
        private bool visible;
        private ICommand okCommand;

        public ErrorViewModel(Exception e)
        {
            if (e != null)
            {
                message = e.Message;
                visible = true;
            }
        }

        public string Message
        {
            get { return message ?? string.Empty; }
        }

        public Visibility ErrorVisible
        {
            get { return visible ? Visibility.Visible : Visibility.Collapsed; }
        }

        public ICommand OkCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new ViewUtils.DelegateCommand(OnOkCommand);
                }

                return okCommand;
            }
        }

        private void OnOkCommand()
        {
            visible = false;
            OnPropertyChanged("ErrorVisible");
        }
    }
}
