/*
 * Hosts a horizontally scrolling carousel of renderer device controls in which one control is
 * centered and wide and its neighbours are narrower. Renderers_CollectionChanged copies additions
 * and removals from the DeviceSelectorViewModel into the panel and listRenderer. Each change ends
 * in ArrangeRenderer, which sizes and layers every child by how far its iOrder is from
 * DeviceControl.iCenterRenderer, then passes the centered device to the view model. Mouse handlers
 * turn a press and move into a drag, an edge overscroll through translate.X, and a fling
 * animation. A 3-second timer then reselects the centered control, which renumbers the orders and
 * animates the scroll to it.
 */
using System;

namespace MediaController.Views
{
    using MediaController.Common;
    using MediaController.Utils;
    using MediaController.ViewModels;
    using MediaController.ViewUtils;
    using MediaController.Views.DeviceControl;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Timer = System.Timers.Timer;

    public partial class DeviceSelector : UserControl
    {
        /// <summary>
        /// Device controls in the order they were added. An index into this list is also the index
        /// of that device's radio button and sets the auto-scroll target in devControl_Selected.
        /// The DummyDevControl placeholders are in the panel but never in this list.
        /// </summary>
        LinkedList<DeviceControl.DeviceControl> listRenderer = new LinkedList<DeviceControl.DeviceControl>();

        private int[] zindex = { 1, 2, 3, 2, 1 };
        /// <summary>
        /// Filled in DeviceSelector_SizeChanged: index 0 for a distance of two or more from center,
        /// index 1 for a distance of one, index 2 for the center slot.
        /// </summary>
        private double[] widthOfRenderer = new double[5];
        /// <summary>
        /// Length in seconds of the auto-scroll animation that follows a selection.
        /// </summary>
        private double AniDuration = 0.3;
        /// <summary>
        /// Set when ArrangeRenderer is asked to run while autoScrollAni is active. An animation's
        /// Completed handler then clears it and runs the layout again without animation.
        /// </summary>
        private bool bWasAnimating;

        /// <summary>
        /// Fractions of the control's width. Two near slots, two middle slots and one center slot
        /// add up to the full width: at 1400 pixels the slots are 100, 200 and 800 pixels.
        /// </summary>
        private const double RENDERER_NEAR__WIDTH_RATIO = 0.07142857142857142;
        private const double RENDERER_MIDDLE_WIDTH_RATIO = 0.14285714285714285;
        private const double RENDERER_CENTER_WIDTH_RATIO = 0.5714285714285714;

        private int totalRendererCount;
        private double rendererLeftOut;
        private double rendererRightOut;
        private double heightOfRenderer;
        private double topOfRenderer;

        private string strUniqNameOfCenter = null;

        /// <summary>
        /// Recentering delay. It is restarted after drags, flings and resizes, stopped on mouse
        /// movement, and stopped by TimerElapsed after it fires once.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Bound on translate.X below which OnHorizontalScrollChanged keeps nudging the content at
        /// either scroll end.
        /// </summary>
        private static int elasticMarginValue = 10;

        /// <summary>
        /// ptPrev is the previous drag sample and ptDown the press position. Both are in window
        /// coordinates.
        /// </summary>
        private Point ptPrev;
        private Point ptDown;

        /// <summary>
        /// Timestamp of the previous sample, used to derive speedX.
        /// </summary>
        private DateTime prevTime;

        /// <summary>
        /// bDown marks a press that may still become a drag. bDragging marks a press that has moved
        /// past the tap threshold. speedX holds the last horizontal speed.
        /// </summary>
        private bool bDown = false;
        private bool bDragging = false;
        private double speedX = 0;

        /// <summary>
        /// Only autoScrollAni makes ArrangeRenderer defer. Each of the three is set back to null by
        /// its own Completed handler.
        /// </summary>
        private DoubleAnimation restoreTranslateAni;
        private DoubleAnimation fluidAni;
        private DoubleAnimation autoScrollAni;

        public DeviceSelector()
        {
            InitializeComponent();

            this.Loaded += this.DeviceSelector_Loaded;
            this.SizeChanged += this.DeviceSelector_SizeChanged;
            // Requires Application.Current.MainWindow to be non-null when this control is
            // constructed.
            Application.Current.MainWindow.Closing += MainWindow_Closing;

            //ui/bug fix
            this.PreviewMouseLeftButtonDown += DeviceSelector_PreviewMouseLeftButtonDown;
            // Preview events tunnel, so these handlers see the mouse before child controls handle
            // it and can follow a drag that starts over any device control.
            this.PreviewMouseLeftButtonUp += DeviceSelector_PreviewMouseLeftButtonUp;
            this.PreviewMouseMove += DeviceSelector_PreviewMouseMove;

            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
            // TimerElapsed goes through Dispatcher.Invoke. The timer is not started until a drag,
            // fling or resize.
            timer = new System.Timers.Timer(3000);
            timer.Elapsed += new System.Timers.ElapsedEventHandler(TimerElapsed);
        }

        /// <summary>
        /// Saves the centered renderer's unique name, or an empty string when none is centered.
        /// AddNewRenderer uses it to make that device the center again in the next session.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //renderer
            RendererViewModel centerRenderer = ((this.DataContext as DeviceSelectorViewModel).CenterRenderer);
            if (centerRenderer != null)
            {
                UserSettings.Instance.LastCenterDeviceID = centerRenderer.UniqueDeviceName;
            }
            else
            {
                UserSettings.Instance.LastCenterDeviceID = string.Empty;
            }
        }

        /// <summary>
        /// Runs the timer's recentering right away. Called with no arguments, TimerElapsed still
        /// marshals to the UI thread and stops the timer.
        /// </summary>
        public void TranslateToCenterRenderer()
        {
            TimerElapsed(null, null);
        }

        private void TimerElapsed(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Invoke waits until the UI thread has run the lookup, so listRenderer and the
            // controls are only touched on that thread.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                foreach (DeviceControl.DeviceControl d in listRenderer)
                {
                    if (d != null)
                    {
                        // Only the first control with bCenter set is reselected. Selecting it
                        // renumbers the orders and animates the scroll so it lands in the center
                        // slot.
                        if (d.bCenter == true)
                        {
                            devControl_Selected(d, null);
                            break;
                        }
                    }
                }
            }));
            timer.Stop();
        }

        /// <summary>
        /// True when both axes moved at most 4 pixels. A press at (10,10) released at (13,14) is a
        /// tap; released at (15,10) it is not.
        /// </summary>
        private static bool IsInTappedThreshold(Point ptDown, Point ptUp)
        {
            int diffareaRangeInPixel = 4;
            if (Math.Abs(ptDown.X - ptUp.X) > diffareaRangeInPixel || Math.Abs(ptDown.Y - ptUp.Y) > diffareaRangeInPixel)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks up the visual tree from o until it finds an ImageButton named ui_btnListDrag,
        /// returning null once it passes the root. A press on that button must not start a carousel
        /// drag.
        /// </summary>
        private ImageButton GetDragButton(DependencyObject o)
        {
            if (o == null)
                return null;

            if ((o is ImageButton) && (o as ImageButton).Name.Equals("ui_btnListDrag"))
                return o as ImageButton;

            return this.GetDragButton(VisualTreeHelper.GetParent(o));
        }

        /// <summary>
        /// Only clears bDown, so later moves are ignored until the next press. bDragging and any
        /// mouse capture are left as they are.
        /// </summary>
        public void CancelDrag()
        {
            bDown = false;
        }

        void DeviceSelector_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each press resets the drag flag and the speed, so a fling never uses the speed of an
            // earlier gesture.
            bDragging = false;

            speedX = 0;

            prevTime = DateTime.Now;

            HitTestResult hitTest = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            if (hitTest != null)
            {
                // A press on an element for which Helper.FindParent finds a scroll bar, column
                // header or slider type is left to that control and never starts a drag.
                if (Helper.FindParent(hitTest.VisualHit, (new System.Type[] { typeof(System.Windows.Controls.Primitives.ScrollBar), 
                    typeof(System.Windows.Controls.GridViewColumnHeader), typeof(System.Windows.Controls.Slider) })) != null)
                {
                    bDown = false;
                    return;
                }
            }

            if (this.GetDragButton(e.OriginalSource as DependencyObject) != null)
            {
                bDown = false;
                return;
            }

            bDown = true;

            // Positions are taken relative to the window root, so they are not shifted by the
            // content scrolling or translating under the pointer.
            ptDown = ptPrev = e.GetPosition(null);
        }

        void DeviceSelector_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bDown = false;

            // Only a real drag is finished here; after a tap, only bDown is cleared.
            if (bDragging)
            {
                bDragging = false;

                // Starts the recentering countdown. A fling below stops it again, and
                // fluidAni_Completed restarts it.
                timer.Start();

                //for a state where the touch (mouse) is held at the hardcorner, touch is still onscreen, but the drag has not executed
                this.ReleaseMouseCapture();

                // A fling runs only when there was horizontal speed and no overscroll offset.
                // Otherwise any overscroll is dropped back to zero at once.
                if (Math.Abs(speedX) > 0 && translate.X == 0)
                {
                    timer.Stop();
                    this.FluidAnimation(speedX);
                }
                else
                {
                    translate.X = 0;
                }
            }
        }

        void DeviceSelector_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // if touch not registered, return without job done
            if (!bDown)
                return;

            timer.Stop();

            Point ptCurr = e.GetPosition(null);
            DateTime timeCurr = DateTime.Now;

            // Once the pointer leaves the 4-pixel tap box, the gesture becomes a drag. The mouse
            // is captured so that moves outside the control still reach this handler.
            if (!bDragging && !IsInTappedThreshold(ptDown, ptCurr))
            {
                bDragging = true;
                if (!IsMouseCaptured)
                {
                    CaptureMouse();
                }
            }
            //not triggered yet, return with no job done
            if (!bDragging)
                return;

            if (IsMouseCaptured)
            {
                double dx = ptCurr.X - ptPrev.X;

                // Speed is dx divided by the elapsed ticks, times 1000. Equal timestamps keep the
                // last speed rather than divide by zero.
                if (timeCurr != prevTime)
                    speedX = dx / (timeCurr.Ticks - prevTime.Ticks) * 1000;

                // A rightward move (positive dx) lowers the offset, so the content follows the
                // pointer.
                double offsetX = scrollLayoutRoot.HorizontalOffset - dx;

                // Overscroll limit in pixels for translate.X while dragging past either end.
                int marginOfElasticScroll = 20;

                //scroll limiter (to left)
                if (offsetX < 0)
                {
                    // Past the left end the scroll stays at 0 and the content shifts right through
                    // translate.X, capped at +20. For example, dx of 15 and then 10 gives 15 and
                    // then 20.
                    scrollLayoutRoot.ScrollToHorizontalOffset(0);

                    translate.X = translate.X + dx;

                    if (translate.X > marginOfElasticScroll)
                        translate.X = marginOfElasticScroll;
                }
                //scroll limiter (to right)
                else if (offsetX > scrollLayoutRoot.ScrollableWidth)
                {
                    // Past the right end the scroll stays at the right edge and the content shifts
                    // left, capped at -20.
                    scrollLayoutRoot.ScrollToRightEnd();

                    translate.X = translate.X + dx;

                    if (translate.X < -marginOfElasticScroll)
                        translate.X = -marginOfElasticScroll;
                }
                else
                {
                    // Inside the scroll range, a translate offset beyond 30 pixels keeps growing.
                    // Otherwise the offset is dropped and the scroll viewer moves instead.
                    if ((int)Math.Abs(translate.X) > 30)
                    {
                        translate.X = translate.X + dx;
                    }
                    else
                    {
                        translate.X = 0;
                        scrollLayoutRoot.ScrollToHorizontalOffset(offsetX);
                    }
                }
            }

            // Updated on every drag step, so each dx and speedX covers a single move.
            ptPrev = ptCurr;
            prevTime = timeCurr;
        }

        /// <summary>
        /// Zero-length animation of HorizontalScroll from -translate.X to 0. Its Completed handler
        /// resets translate.X and runs any layout that was deferred.
        /// </summary>
        private void RestoreTranslateAnimation()
        {
            this.restoreTranslateAni = new DoubleAnimation();
            this.restoreTranslateAni.From = -translate.X;
            this.restoreTranslateAni.To = 0;
            this.restoreTranslateAni.Duration = TimeSpan.FromSeconds(0);
            this.restoreTranslateAni.DecelerationRatio = 1;
            this.restoreTranslateAni.Completed += this.restoreTranslateAni_Completed;

            this.BeginAnimation(DeviceSelector.HorizontalScrollProperty, this.restoreTranslateAni);
        }

        void restoreTranslateAni_Completed(object sender, EventArgs e)
        {
            // Unsubscribes before the field is cleared, so the discarded animation keeps no
            // handler.
            this.restoreTranslateAni.Completed -= this.restoreTranslateAni_Completed;

            translate.X = 0;

            this.restoreTranslateAni = null;

            if (this.bWasAnimating == true)
            {
                this.bWasAnimating = false;
                ArrangeRenderer(false);
            }
        }

        /// <summary>
        /// Duration is |speedX| × 1500 ms, and distance is duration × speedX × 30, against the
        /// offset. For example, speedX 0.5 gives 750 ms and lowers the offset by 11250, which
        /// OnHorizontalScrollChanged stops at the left end.
        /// </summary>
        private void FluidAnimation(double speedX)
        {
            int t = 1500;
            int d = 30;

            double time = Math.Abs(speedX * t);
            this.fluidAni = new DoubleAnimation() { Duration = TimeSpan.FromMilliseconds(time), DecelerationRatio = 1 };

            this.fluidAni.From = scrollLayoutRoot.HorizontalOffset;
            double fluidDistance = scrollLayoutRoot.HorizontalOffset - time * speedX * d;
            this.fluidAni.To = fluidDistance;

            this.fluidAni.DecelerationRatio = 1;
            this.fluidAni.Completed += this.fluidAni_Completed;

            this.BeginAnimation(DeviceSelector.HorizontalScrollProperty, this.fluidAni);
        }

        private void fluidAni_Completed(object sender, EventArgs e)
        {
            this.fluidAni.Completed -= this.fluidAni_Completed;

            // Commits the animation's target as the scroll viewer's real offset, clears the
            // overscroll and restarts the recentering countdown.
            scrollLayoutRoot.ScrollToHorizontalOffset((double)this.fluidAni.To);
            translate.X = 0;

            this.fluidAni = null;

            timer.Start();

            if (this.bWasAnimating == true)
            {
                this.bWasAnimating = false;
                ArrangeRenderer(false);
            }
        }

        void DeviceSelector_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size layoutRootSize = e.NewSize;

            //view size changed -> renderer ui also changed.

            this.widthOfRenderer[0] = RENDERER_NEAR__WIDTH_RATIO * layoutRootSize.Width;
            this.widthOfRenderer[1] = RENDERER_MIDDLE_WIDTH_RATIO * layoutRootSize.Width;
            this.widthOfRenderer[2] = RENDERER_CENTER_WIDTH_RATIO * layoutRootSize.Width;

            this.heightOfRenderer = layoutRootSize.Height;

            timer.Stop();
            timer.Start();
            this.ArrangeRenderer(false);
        }

        /// <summary>
        /// Adds DummyDevControl instances to DeviceSelector, listens to DeviceSelectorViewModel.Renderers changes.
        /// </summary>
        private void DeviceSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs only once because the handler unsubscribes itself, so reloading adds no further
            // placeholders. The view model's collection is subscribed to before discovery starts,
            // so renderers found at once still raise handled events.
            this.Loaded -= this.DeviceSelector_Loaded;

            // Two leading and two trailing placeholders with orders 0, 1, 3 and 4. Devices are
            // later inserted between them, before the last two children.
            this.stackpanelLayoutRoot.Children.Add(new DummyDevControl() { iOrder = 0 });
            this.stackpanelLayoutRoot.Children.Add(new DummyDevControl() { iOrder = 1 });
            this.stackpanelLayoutRoot.Children.Add(new DummyDevControl() { iOrder = 3 });
            this.stackpanelLayoutRoot.Children.Add(new DummyDevControl() { iOrder = 4 });

            (this.DataContext as DeviceSelectorViewModel).Renderers.CollectionChanged += this.Renderers_CollectionChanged;
            (this.DataContext as DeviceSelectorViewModel).StartFindRenderer();
        }

        /// <summary>
        /// Adds and removes DeviceControl instances from DeviceSelector.
        /// </summary>
        private void Renderers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first item of each Add or Remove event is handled. Any other action just
            // reruns the layout.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        RendererViewModel newRenderer = null;
                        bool bFind = false;
                        //find the added model in the viewmodel.
                        foreach (RendererViewModel r in (this.DataContext as DeviceSelectorViewModel).Renderers)
                        {
                            // Matches by UniqueDeviceName to pick up the instance held in
                            // Renderers. If nothing matches, the method returns without arranging.
                            if (r.UniqueDeviceName.Equals(((e.NewItems.SyncRoot as object[])[0] as RendererViewModel).UniqueDeviceName))
                            {
                                newRenderer = r;
                                bFind = true;
                                break;
                            }
                        }
                        if (!bFind)
                            return;
                        //find the viewmodel in the divectrl.
                        AddNewRenderer(newRenderer);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        //find the removed model in the viewmodel.
                        RendererViewModel oldRenderer = (e.OldItems.SyncRoot as object[])[0] as RendererViewModel;
                        // Removal is found by the old item's unique name, so that instance need
                        // not still be in Renderers.
                        RemoveOldRenderer(oldRenderer);
                    }
                    break;
            }
            // Runs without animation, so the widths jump straight to their new slot sizes.
            ArrangeRenderer(false);
        }

        /// <summary>
        /// Either refreshes a control already shown for this unique name, such as a pinned renderer
        /// kept by RemoveOldRenderer, or creates a new control, appends it after the last device
        /// and adds a radio button for it.
        /// </summary>
        private void AddNewRenderer(RendererViewModel newRenderer)
        {
            DeviceControl.DeviceControl target = null;
            foreach (object d in this.stackpanelLayoutRoot.Children)
            {
                if (d is DeviceControl.DeviceControl)
                {
                    if ((d as DeviceControl.DeviceControl).strUniqName == newRenderer.UniqueDeviceName)
                    {
                        target = d as DeviceControl.DeviceControl;
                        break;
                    }
                }
            }
            if (target != null)
            {
                // Operational is only ever raised here. A renderer reported as not operational
                // leaves the existing flag unchanged.
                if (newRenderer.IsOperational)
                    target.Operational = true;

                DeviceControl.DeviceControl findDevCtrl = listRenderer.Find(target).Value;
                if (findDevCtrl != null)
                {
                    findDevCtrl.Operational = target.Operational;
                    // Points the existing control and its playlist at this view-model instance.
                    findDevCtrl.SetDataContext(newRenderer);

                    Binding b = new Binding();
                    b.Source = newRenderer.PlayList;
                    findDevCtrl.uC_PlayList.itemsCtrl.SetBinding(ItemsControl.ItemsSourceProperty, b);
                }
                return;
            }

            DeviceControl.DeviceControl devControl = new DeviceControl.DeviceControl(newRenderer);
            devControl.strUniqName = newRenderer.UniqueDeviceName;

            devControl.ui_tbkRenderer.Text = newRenderer.Name;
            // For a LOCAL renderer, the main window's shared MediaElement moves into this
            // control's preview area, and the window records this control as its local viewer.
            if (newRenderer.RenderType == RENDERERTYPE.LOCAL)
            {
                MediaElement mediaElement = (System.Windows.Application.Current.MainWindow as PeakMain).mediaelementLocal;
                (System.Windows.Application.Current.MainWindow as PeakMain).localplaycontentviewer = devControl;
                devControl.contentPreviewer.ui_bdrMediaElementArea.Children.Add(mediaElement);

                newRenderer.Init(mediaElement);
            }

            devControl.Operational = newRenderer.IsOperational;

            bool isNewCenterDevice = false;
            // Marks the device that was centered when the window last closed.
            if (UserSettings.Instance.LastCenterDeviceID != null)
            {
                if (UserSettings.Instance.LastCenterDeviceID.Equals(devControl.strUniqName))
                    isNewCenterDevice = true;
            }

            Binding playListBinding = new Binding();
            playListBinding.Source = newRenderer.PlayList;
            devControl.uC_PlayList.itemsCtrl.SetBinding(ItemsControl.ItemsSourceProperty, playListBinding);

            int iOrderZeroBase = 0;
            LinkedListNode<DeviceControl.DeviceControl> lastNode = this.listRenderer.Last;
            if (lastNode == null) //first to be counted list
                iOrderZeroBase = DeviceControl.DeviceControl.iCenterRenderer;
            else
                iOrderZeroBase = lastNode.Value.iOrder + 1;

            // The first device takes the center order, and each later one takes the last device's
            // order plus one. The two trailing placeholders are then renumbered to the next two
            // orders so the numbering stays contiguous.
            devControl.iOrder = iOrderZeroBase;

            (this.stackpanelLayoutRoot.Children[this.stackpanelLayoutRoot.Children.Count - 2] as DummyDevControl).iOrder = iOrderZeroBase + 1;
            (this.stackpanelLayoutRoot.Children[this.stackpanelLayoutRoot.Children.Count - 1] as DummyDevControl).iOrder = iOrderZeroBase + 2;

            devControl.Selected += this.devControl_Selected;

            this.listRenderer.AddLast(devControl);
            // Inserted before the two trailing placeholders, so between the placeholders the panel
            // order matches listRenderer order.
            this.stackpanelLayoutRoot.Children.Insert(this.stackpanelLayoutRoot.Children.Count - 2, devControl);
            if (isNewCenterDevice)
            {
                // Shifting every child by the same offset makes the restored device the center.
                // For example, the third device has order center+2, so every order drops by 2.
                int centerRenderOffset = iOrderZeroBase - DeviceControl.DeviceControl.iCenterRenderer;
                foreach (object d in this.stackpanelLayoutRoot.Children)
                {
                    if (d is DeviceControl.DeviceControl)
                    {
                        (d as DeviceControl.DeviceControl).iOrder -= centerRenderOffset;
                    }
                    else
                    {
                        (d as DummyDevControl).iOrder -= centerRenderOffset;
                    }
                }
            }
            
            // One radio button per device. SetCenterRenderer checks the button at the centered
            // device's listRenderer index.
            this.ui_stpSelectedDeviceNumber.Children.Add(new RadioButton() { Style = Application.Current.Resources["ui_stlSelectedDeviceNumber"] as Style });
        }

        private void RemoveOldRenderer(RendererViewModel oldRenderer)
        {
            DeviceControl.DeviceControl target = null;
            foreach (object d in this.stackpanelLayoutRoot.Children)
            {
                if (d is DeviceControl.DeviceControl)
                {
                    if ((d as DeviceControl.DeviceControl).strUniqName == oldRenderer.UniqueDeviceName)
                    {
                        target = d as DeviceControl.DeviceControl;
                        break;
                    }
                }
            }
            if (target == null)
                return;

            int iTargetOrderZeroBase = target.iOrder;
            // A pinned renderer stays on screen as a non-operational control and keeps its order
            // and radio button.
            if (oldRenderer.IsPinned)
            {
                target.Operational = false;

                DeviceControl.DeviceControl findDevCtrl = listRenderer.Find(target).Value;
                findDevCtrl.Operational = false;

                return;
            }
            target.Selected -= this.devControl_Selected;
            
            this.stackpanelLayoutRoot.Children.Remove(target);
            this.listRenderer.Remove(target);
            // Removes the first radio button rather than a particular one. The buttons are
            // identical, so only their count matters.
            this.ui_stpSelectedDeviceNumber.Children.RemoveAt(0);

            // With no devices left there is nothing to renumber.
            if (this.listRenderer.Count == 0)
                return;

            #region change rest of device's order
            // At or left of center, children left of the gap shift right by one, so the center
            // slot is refilled from the left. Right of center, children right of the gap shift
            // left. For example, removing the center device moves its left neighbour, order
            // center-1, into the center.
            if (iTargetOrderZeroBase <= DeviceControl.DeviceControl.iCenterRenderer)
            {
                foreach (object d in this.stackpanelLayoutRoot.Children)
                {
                    if (d is DeviceControl.DeviceControl)
                    {
                        if ((d as DeviceControl.DeviceControl).iOrder < iTargetOrderZeroBase)
                            (d as DeviceControl.DeviceControl).iOrder += 1;
                    }
                    else
                    {
                        if ((d as DummyDevControl).iOrder < iTargetOrderZeroBase)
                            (d as DummyDevControl).iOrder += 1;
                    }
                }
            }
            else
            {
                foreach (object d in this.stackpanelLayoutRoot.Children)
                {
                    if (d is DeviceControl.DeviceControl)
                    {
                        if ((d as DeviceControl.DeviceControl).iOrder > iTargetOrderZeroBase)
                            (d as DeviceControl.DeviceControl).iOrder -= 1;
                    }
                    else
                    {
                        if ((d as DummyDevControl).iOrder > iTargetOrderZeroBase)
                            (d as DummyDevControl).iOrder -= 1;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Makes the sender the center device, renumbers every child around it, animates the widths
        /// and then animates the scroll to it. It also runs from TimerElapsed with a null event
        /// argument.
        /// </summary>
        private void devControl_Selected(object sender, RoutedEventArgs e)
        {
            // Every device's order is shifted by the sender's distance from center, so the sender
            // gets the center order. Placeholders are fixed by the renumbering below.
            int iOrderStepChange = 0;
            //rename iOrder value
            iOrderStepChange = (sender as DeviceControl.DeviceControl).iOrder - DeviceControl.DeviceControl.iCenterRenderer;
            foreach (DeviceControl.DeviceControl d in listRenderer)
            {
                d.iOrder -= iOrderStepChange;
            }

            //change order of child.
            int iCenterControlElementIndex = 0;
            // Finds the panel index of the centered device, counting placeholders as well.
            foreach (UIElement d in this.stackpanelLayoutRoot.Children)
            {
                if (d is DeviceControl.DeviceControl)
                {
                    DeviceControl.DeviceControl dev = d as DeviceControl.DeviceControl;
                    if (dev.iOrder == DeviceControl.DeviceControl.iCenterRenderer)
                    {
                        break;
                    }
                }
                iCenterControlElementIndex++;
            }
            int iCurrentOrder = DeviceControl.DeviceControl.iCenterRenderer;
            // Renumbers every child outward from that index, so placeholders also get contiguous
            // orders. With panel [P,P,A,B,C,P,P] and C selected, indices 3 to 0 get center-1 to
            // center-4, and indices 5 and 6 get center+1 and center+2.
            for (int i = iCenterControlElementIndex; i >= 0; i--)
            {
                if (this.stackpanelLayoutRoot.Children[i] is DeviceControl.DeviceControl)
                    (this.stackpanelLayoutRoot.Children[i] as DeviceControl.DeviceControl).iOrder = iCurrentOrder--;
                else
                    (this.stackpanelLayoutRoot.Children[i] as DummyDevControl).iOrder = iCurrentOrder--;
            }

            iCurrentOrder = DeviceControl.DeviceControl.iCenterRenderer + 1;
            for (int i = iCenterControlElementIndex + 1; i < this.stackpanelLayoutRoot.Children.Count; i++)
            {
                if (this.stackpanelLayoutRoot.Children[i] is DeviceControl.DeviceControl)
                    (this.stackpanelLayoutRoot.Children[i] as DeviceControl.DeviceControl).iOrder = iCurrentOrder++;
                else
                    (this.stackpanelLayoutRoot.Children[i] as DummyDevControl).iOrder = iCurrentOrder++;
            }

            // Arranged before the new autoScrollAni is assigned, because ArrangeRenderer defers
            // while that field is non-null.
            this.ArrangeRenderer();
            
            // FillBehavior.Stop drops the animated value when the animation ends, so the Completed
            // handler commits the final offset.
            this.autoScrollAni = new DoubleAnimation() { Duration = TimeSpan.FromSeconds(AniDuration), FillBehavior = FillBehavior.Stop, DecelerationRatio = 1 };
            this.autoScrollAni.From = scrollLayoutRoot.HorizontalOffset;

            //scroll to devControl_Selected target
            int iReadableOrder = 0;
            // The scroll target is the sender's listRenderer index times the near width. For
            // example, the third device scrolls to 2 × the near width.
            foreach (DeviceControl.DeviceControl d in listRenderer)
            {
                if((sender as DeviceControl.DeviceControl).strUniqName.Equals(d.strUniqName))
                    break;
                iReadableOrder++;
            }
            this.autoScrollAni.To = widthOfRenderer[0] * iReadableOrder;
      
            this.autoScrollAni.Completed += this.autoScrollAni_Completed;

            this.BeginAnimation(DeviceSelector.HorizontalScrollProperty, this.autoScrollAni);

            // Cleared so that devices arriving later cannot take the center from the user's
            // choice.
            UserSettings.Instance.LastCenterDeviceID = string.Empty;//we don't need this anymore
        }

        private void autoScrollAni_Completed(object sender, EventArgs e)
        {
            // Commits To as the real offset if the animation is still recorded, then reruns any
            // layout that was deferred while it ran.
            if (this.autoScrollAni != null)
            {
                this.autoScrollAni.Completed -= this.autoScrollAni_Completed;

                scrollLayoutRoot.ScrollToHorizontalOffset((double)this.autoScrollAni.To);
            }

            this.autoScrollAni = null;

            if (this.bWasAnimating == true)
            {
                this.bWasAnimating = false;
                this.ArrangeRenderer(false);
            }
        }

        /// <summary>
        /// Finds the device at the center order and its listRenderer index, checks the radio button
        /// at that index and sets the matching view model as CenterRenderer. It returns quietly
        /// when there are no devices or none is centered.
        /// </summary>
        private void SetCenterRenderer()
        {
            if (listRenderer.Count <= 0)
                return;

            string strUniqName = null;
            int iradio = 0;
            foreach (DeviceControl.DeviceControl d in this.listRenderer)
            {
                if (d.iOrder == DeviceControl.DeviceControl.iCenterRenderer)
                {
                    strUniqName = d.strUniqName;
                    break;
                }
                ++iradio;
            }

            if (strUniqName == null)
                return;

            (this.ui_stpSelectedDeviceNumber.Children[iradio] as RadioButton).IsChecked = true;

            foreach (RendererViewModel r in (this.DataContext as DeviceSelectorViewModel).Renderers)
            {
                if (r.UniqueDeviceName.Equals(strUniqName))
                {
                    (this.DataContext as DeviceSelectorViewModel).CenterRenderer = r;//call notifychanged
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing before the panel exists or while auto-scrolling. In the second case,
        /// bWasAnimating makes a Completed handler run it again.
        /// </summary>
        private void ArrangeRenderer(bool bAnimate)
        {
            if (this.stackpanelLayoutRoot == null)
            {
                return;
            }
            if (this.autoScrollAni != null)
            {
                this.bWasAnimating = true;
                return;
            }
            foreach (object d in this.stackpanelLayoutRoot.Children)
            {
                int iLength = 0;
                if (d is DeviceControl.DeviceControl)
                    iLength = Math.Abs((d as DeviceControl.DeviceControl).iOrder - DeviceControl.DeviceControl.iCenterRenderer);
                else
                    iLength = Math.Abs((d as DummyDevControl).iOrder - DeviceControl.DeviceControl.iCenterRenderer);

                double dblWidthOfRenderer;
                // Distance 0 gets the center width, distance 1 the middle width, and anything
                // further the near width.
                switch (iLength)
                {
                    case 1:
                        dblWidthOfRenderer = this.widthOfRenderer[1];
                        break;
                    case 0:
                        dblWidthOfRenderer = this.widthOfRenderer[2];
                        break;
                    default /*2,3,4*/:
                        dblWidthOfRenderer = this.widthOfRenderer[0];
                        break;
                }
                if (d is DeviceControl.DeviceControl)
                {
                    DeviceControl.DeviceControl conrollerView = d as DeviceControl.DeviceControl;

                    if (bAnimate)
                        conrollerView.SetWidth(dblWidthOfRenderer);
                    else
                        conrollerView.Width = dblWidthOfRenderer;

                    // Z-order is the child count minus the distance, so the center is on top and
                    // each step out sits lower. With 7 children the center gets 7 and its
                    // neighbours 6. A device control's shadows get the same value.
                    Panel.SetZIndex(conrollerView, this.stackpanelLayoutRoot.Children.Count - iLength);
                    Panel.SetZIndex(conrollerView.ui_bdrLeftShadow, this.stackpanelLayoutRoot.Children.Count - iLength);
                    Panel.SetZIndex(conrollerView.ui_bdrRightShadow, this.stackpanelLayoutRoot.Children.Count - iLength);

                    conrollerView.Height = this.heightOfRenderer;
                }
                else
                {
                    DummyDevControl conrollerView = d as DummyDevControl;

                    if (bAnimate)
                        conrollerView.SetWidth(dblWidthOfRenderer);
                    else
                        conrollerView.Width = dblWidthOfRenderer;

                    Panel.SetZIndex(conrollerView, this.stackpanelLayoutRoot.Children.Count - iLength);

                    conrollerView.Height = this.heightOfRenderer;
                }
            }
            // The centered device is passed to the view model after every completed layout.
            this.SetCenterRenderer();
        }

        /// <summary>
        /// Animated variant, called only after a selection.
        /// </summary>
        private void ArrangeRenderer()
        {
            this.ArrangeRenderer(true);
        }

        /// <summary>
        /// Applies an animated HorizontalScroll value to the scroll viewer. Past either end it pins
        /// the scroll there and moves translate.X 2 pixels per change while within
        /// elasticMarginValue, which gives a small bounce on overshoot.
        /// </summary>
        private static void OnHorizontalScrollChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DeviceSelector deviceSelector = obj as DeviceSelector;
            double newValue = (double)e.NewValue;

            // Values are truncated to int, so -0.5 counts as 0 and is not treated as past the left
            // end.
            if ((int)newValue < 0)
            {
                deviceSelector.scrollLayoutRoot.ScrollToHorizontalOffset(0);

                if (Math.Abs(deviceSelector.translate.X) <= DeviceSelector.elasticMarginValue)
                {
                    deviceSelector.translate.X += 2;
                }
            }
            else if ((int)(newValue - deviceSelector.scrollLayoutRoot.ScrollableWidth) > 0)
            {
                deviceSelector.scrollLayoutRoot.ScrollToRightEnd();

                if (Math.Abs(deviceSelector.translate.X) <= DeviceSelector.elasticMarginValue)
                {
                    deviceSelector.translate.X -= 2;
                }
            }
            else {

                // A value that truncates to 0 does not scroll.
                if ((int)newValue != 0)
                {
                    deviceSelector.scrollLayoutRoot.ScrollToHorizontalOffset(newValue);
                }
            }
        }

        /// <summary>
        /// ScrollViewer's HorizontalOffset is read-only, so animations target this private property
        /// and the callback forwards each value through ScrollToHorizontalOffset.
        /// </summary>
        private static readonly DependencyProperty HorizontalScrollProperty = DependencyProperty.Register("HorizontalScroll", typeof(double), typeof(DeviceSelector), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnHorizontalScrollChanged)));
    }
}
