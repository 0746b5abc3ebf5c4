/*
 * View model for an error message that shows when created with a message and hides itself after
 * five seconds or when dismissed. The constructor stores the message, makes the error visible and
 * starts a one-shot timer whose callback sets ErrorVisible back to Hidden on a thread-pool thread.
 * ErrorVisible and TagLineVisible are always opposite, so the view shows either the error or the
 * tag line. Dispose stops and releases the timer.
 */
#region

using System;
using System.Windows;
using System.Threading;

#endregion

namespace MediaController.ViewModels
{
    /// <summary>
    /// ViewModel for the error message display.
    /// </summary>
    public class InformationErrorViewModel : ViewModelBase, IDisposable
    {
        #region Constructors

        
        public InformationErrorViewModel(string message)
        {
            // With a null message no timer is created, the error stays Hidden and Message returns
            // an empty string.
            if (message !=null)
            {
                _ExceptionMessage = message;
                ErrorVisible = Visibility.Visible;

                // The due time is five seconds and the period is a negative tick count, so the
                // callback fires once.
                this._displayTimeout =
                    new Timer(
                        delegate
                        {
                            ErrorVisible = Visibility.Hidden;
                        },
                        null, new TimeSpan(0, 0, 0, 5),
                        new TimeSpan(-1));
            }
        }
        #endregion Constructors

        #region Private methods
        /// <summary>
        /// Called when oK button is pressed.
        /// </summary>
        private void OnOkCommand()
        {
            // Hides the error without waiting for the timer.
            ErrorVisible = Visibility.Hidden;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Only an explicit Dispose touches the timer; the finalizer passes false and
                // leaves it alone. The disposed flag makes repeated calls do nothing.
                if (disposing && this._displayTimeout != null)
                {
                    // The timer is stopped before it is disposed.
                    this._displayTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                    this._displayTimeout.Dispose();
                    this._displayTimeout = null;
                }

                disposed = true;
            }
        }

        ~InformationErrorViewModel()
        {
            // Do not re-create Dispose clean-up code here
            // Calling Dispose(false)
            Dispose(false);
        }
        #endregion

        #region Fields

        /// <summary>
        /// Exception Message.
        /// </summary>
        private string _ExceptionMessage;

        /// <summary>
        /// to display message for some duration
        /// </summary>
        private Timer _displayTimeout;

        /// <summary>
        /// disposed
        /// </summary>
        private bool disposed;

        #endregion Fields

        #region Public Properties

        /// <summary>
        /// Gets the Exception Message object.
        /// </summary>
        public string Message
        {
            get
            {
                if (_ExceptionMessage != null)
                    return _ExceptionMessage;
                else
                    return string.Empty;
            }
        }


        private Visibility _errorVisible = Visibility.Hidden;
        /// <summary>
        /// Gets or sets the visibility of the error message.
        /// </summary>
        public Visibility ErrorVisible
        {
            get
            {
                return _errorVisible;
            }
            set
            {
                // Returning early on an unchanged value avoids redundant change notifications.
                if (_errorVisible == value) return;

                _errorVisible = value;

                OnPropertyChanged("ErrorVisible");
                // TagLineVisible is derived from ErrorVisible, so its change is raised here as
                // well.
                OnPropertyChanged("TagLineVisible");
            }
        }

        public Visibility TagLineVisible
        {
            get
            {
                if (ErrorVisible == Visibility.Visible)
                    return Visibility.Hidden; 
                else
                    return Visibility.Visible;
            }
        }

        #endregion Public Properties
    }
}
