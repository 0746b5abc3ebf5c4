/*
 * Turns a double click on a flow text block into the QuickAddToPlayList command of its
 * LibraryContainerViewModel data context. Press handlers count the presses, the release handler
 * checks time and position, and leaving the control resets the state.
 */
namespace MediaController.ViewUtils
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using MediaController.Common;
    using MediaController.ViewModels;
    using MediaController.Views;
    using MediaController.Utils;

    public class QuickAddToViewBehavior : Behavior<UC_FlowTextBlock>
    {
        /// <summary>
        /// ptDown and mouseFirstDown belong to the first press of a pair; bClicking marks that a
        /// first press happened and bDbClicking that a second followed.
        /// </summary>
        private Point ptDown;
        private bool bClicking = false;
        private bool bDbClicking = false;
        private DateTime mouseFirstDown;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseDown += new MouseButtonEventHandler(AssociatedObject_MouseDown);
            AssociatedObject.MouseUp += new MouseButtonEventHandler(AssociatedObject_MouseUp);
            AssociatedObject.MouseLeave += new MouseEventHandler(AssociatedObject_MouseLeave);
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseDown -= new MouseButtonEventHandler(AssociatedObject_MouseDown);
            AssociatedObject.MouseUp -= new MouseButtonEventHandler(AssociatedObject_MouseUp);
            AssociatedObject.MouseLeave -= new MouseEventHandler(AssociatedObject_MouseLeave);
        }

        private void AssociatedObject_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // This is measured from the first press, so the whole double click must end within 500
            // ms. A slow release, including the first click's own, clears the state so the next
            // press starts a new pair.
            if (DateTime.Now.Subtract(mouseFirstDown).TotalMilliseconds > 500)
            {
                bClicking = false;
                bDbClicking = false;
                return;
            }
            // The second release must land within 2 px of the first press on both axes.
            if (!IsInTappedThreshold(ptDown, e.GetPosition(null)))
            {
                bClicking = false;
                bDbClicking = false;
                return;
            }
           
            // The first click's release, if it is in time and in place, keeps the state and waits
            // for a second press.
            if (bDbClicking == true)
            {
                (AssociatedObject.DataContext as LibraryContainerViewModel).QuickAddToPlayList.Execute(null);
                bClicking = false;
                bDbClicking = false;
            }
        }

        private void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press while a pair is open counts as the second click, however late it comes; the
            // 500 ms check on release rejects late ones.
            if (bClicking == false)
            {
                bClicking = true;
                bDbClicking = false;
                ptDown = e.GetPosition(null);
                mouseFirstDown = DateTime.Now;
            }
            else
            {
                bDbClicking = true;
            }
        }

        private void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            bClicking = false;
            bDbClicking = false;
        }

        private static bool IsInTappedThreshold(Point ptBefore, Point ptAfter)
        {
            int iWidthThreshold = 2;    // movement needed in order to drag items
            int iHeightThreshold = 2;
            if ((ptAfter.X < (ptBefore.X - iWidthThreshold)) || (ptAfter.X > (ptBefore.X + iWidthThreshold)))
            {
                return false;
            }
            else if ((ptAfter.Y < (ptBefore.Y - iHeightThreshold)) || (ptAfter.Y > (ptBefore.Y + iHeightThreshold)))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
