/*
 * Attached to a TextBox, this behavior remembers the text each time the box gains focus. If the
 * box is empty when it loses focus, that text is put back, and pressing Return moves focus to the
 * previous element. OnAttached and OnDetaching hook and unhook the same three handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace MediaController.ViewUtils
{
    public class TextBoxBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Holds the text captured at the latest GotFocus, and is restored on LostFocus only if the
        /// box is empty by then.
        /// </summary>
        string origValue;

        public TextBoxBehavior() { }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.KeyDown += AssociatedObject_KeyDown;
            this.AssociatedObject.GotFocus += AssociatedObject_GotFocus;
            this.AssociatedObject.LostFocus += AssociatedObject_LostFocus;
        }

        void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.AssociatedObject.Text))
                this.AssociatedObject.Text = origValue;
            else
                return;
        }

        void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            origValue = this.AssociatedObject.Text;
        }

        void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            // Moving focus away raises LostFocus, so Return also runs the restore-if-empty check.
            if ((e.Key == Key.Return) && (e.IsDown))
                this.AssociatedObject.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
            this.AssociatedObject.GotFocus -= AssociatedObject_GotFocus;
            this.AssociatedObject.LostFocus -= AssociatedObject_LostFocus;
        }
    }
}
