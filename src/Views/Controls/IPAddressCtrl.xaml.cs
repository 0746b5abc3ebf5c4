/*
 * Limits typing in the four octet boxes of an IP address entry to decimal digits. Once the control
 * loads, each box's PreviewTextInput goes to one shared handler. That handler marks the input
 * handled, which drops it, when any character is not a digit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MediaController.Views.Controls
{
    public partial class IPAddressCtrl : UserControl
    {
        public IPAddressCtrl()
        {
            InitializeComponent();

            this.Loaded += IPAddressCtrl_Loaded;
        }

        #region Event
        private void IPAddressCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            ui_textboxAClass.PreviewTextInput += ui_textBoxClass_PreviewTextInput;
            ui_textboxBClass.PreviewTextInput += ui_textBoxClass_PreviewTextInput;
            ui_textboxCClass.PreviewTextInput += ui_textBoxClass_PreviewTextInput;
            ui_textboxDClass.PreviewTextInput += ui_textBoxClass_PreviewTextInput;
        }

        private void ui_textBoxClass_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true keeps the TextBox from inserting the text, so input such as
            // "1a" is rejected whole.
            e.Handled = !AreAllValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// An empty string returns true. Char.IsDigit also accepts non-ASCII decimal digits, so
        /// those characters pass as well.
        /// </summary>
        private bool AreAllValidNumericChars(string str)
        {
            bool ret = true;

            int count = str.Length;
            for (int i = 0; i < count; i++)
            {
                char c = str[i];
                ret &= Char.IsDigit(c);
            }
            return ret;
        }
        #endregion
    }
}
