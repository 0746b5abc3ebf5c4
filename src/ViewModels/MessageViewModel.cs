/*
 * Backs a message view: Message holds the text and IconType selects which of three icon
 * visibilities is Visible, leaving the other two Collapsed.
 */
using System.Windows;

using MediaController.Common;

namespace MediaController.ViewModels
{
    class MessageViewModel : ViewModelBase
    {
        string message;
        MsgBoxIconType iconType;

        /// <summary>
        /// A type outside Info, Warning and Question collapses all three icons.
        /// </summary>
        public Visibility              InfoVisibility      { get { return (this.iconType == MsgBoxIconType.Info) ? Visibility.Visible : Visibility.Collapsed; } }

        public Visibility              WarningVisibility   { get { return (this.iconType == MsgBoxIconType.Warning) ? Visibility.Visible : Visibility.Collapsed; } }

        public Visibility              QuestionVisibility  { get { return (this.iconType == MsgBoxIconType.Question) ? Visibility.Visible : Visibility.Collapsed; } }

        public string Message
        {
            get { return this.message; }
            set { this.message = value; OnPropertyChanged("Message"); }
        }

        public MsgBoxIconType IconType
        {
            get { return this.iconType; }
            set 
            { 
                // Notices go out for the three visibility properties derived from iconType; none
                // is raised under the name IconType itself.
                this.iconType = value; 
                OnPropertyChanged("InfoVisibility"); 
                OnPropertyChanged("WarningVisibility"); 
                OnPropertyChanged("QuestionVisibility"); 
            }
        }
    }
}
