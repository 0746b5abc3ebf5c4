/*
 * Connects a timeline slider and an optional volume slider to a RendererViewModel. Pressing the
 * left button on the timeline pauses track position updates; releasing rounds the slider value up,
 * writes it as the track position, applies it and resumes updates. Releasing the left button on
 * the volume slider copies its value into Volume.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using MediaController.ViewModels;

namespace MediaController.ViewUtils
{
    public class SliderHeaderControl
    {
        #region Constructor
        /// <summary>
        /// Leaves vm null and attaches no handlers.
        /// </summary>
        public SliderHeaderControl()
        {
            // Do nothing
        }
        public SliderHeaderControl(FrameworkElement elementTimeline, FrameworkElement elementVolumn, RendererViewModel vm)
        {
            this.vm = vm;

            // Down is hooked only for the left button but Up for any button, so a release without
            // a prior press still seeks.
            elementTimeline.PreviewMouseUp += new MouseButtonEventHandler(playhead_slider_PreviewMouseUp);
            elementTimeline.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(playhead_slider_PreviewMouseDown);

            // for robustness, if a parent doesn't have a slider
            if (elementVolumn != null)
            {
                elementVolumn.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(elementVolumn_PreviewMouseLeftButtonUp);
                elementVolumn.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(elementVolumn_PreviewMouseLeftButtonDown);
            }
        }
        #endregion

        private void elementVolumn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void elementVolumn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The sender is cast with as, so the volume element must itself be a Slider for its
            // value to be read.
            if (vm != null)
                vm.Volume = (sender as Slider).Value;
        }

        void playhead_slider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Slider slider = (Slider)sender;
            SeekPosition(slider.Value);
        }



        private void SeekPosition(double value)
        {
            // Rounds up before storing, e.g. 12.3 becomes 13 while 12.0 stays 12.
            value = Math.Ceiling(value);

            if (vm != null)
            {
                vm.CurrentTrack.CurrentPosition.PositionView = value;
                vm.CurrentTrack.CurrentPosition.ApplyPositionChange();
                // Updates paused in playhead_slider_PreviewMouseDown resume only after the new
                // position has been applied.
                vm.DisableTrackPositionUpdates(false);
            }
        }

        private void SetVolumn(double value)
        {
        }

        RendererViewModel vm;

        void playhead_slider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (vm != null)
                vm.DisableTrackPositionUpdates(true);
        }
    }
}
