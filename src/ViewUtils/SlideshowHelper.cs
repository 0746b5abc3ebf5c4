/*
 * Counts slideshow seconds with a one-second DispatcherTimer and reports when the set duration has
 * run out, with zero meaning no limit. Start, Pause, Resume and Stop drive the timer. Once the
 * helper has expired, only Reset or a fresh Start clears that state.
 */
namespace MediaController.ViewUtils
{
    using System;
    using System.Windows.Threading;

    public class SlideshowHelper
    {
        public TimeSpan Duration { get; set; }

        public TimeSpan Position
        {
            get
            {
                // An infinite slideshow always reports a position of zero.
                if (Duration.TotalSeconds == 0)
                    return TimeSpan.FromSeconds(0);
                return TimeSpan.FromSeconds(_position);
            }

        }

        public bool bPaused = false;
        public DateTime StartTime = DateTime.Now;
        public DateTime EndTime = DateTime.Now;
        public DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal);
        private int _position;
        private bool fExpired;

        public SlideshowHelper()
        {
            // The timeout from user settings, read as whole seconds.
            Duration = TimeSpan.FromSeconds(Utils.UserSettings.Instance.SlideShowTimeout);
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (s, e) =>
            {
                // Example: with a 5 s duration, the fifth tick makes _position 5, stops the timer
                // and sets the flag. With duration 0 the counter keeps growing, but Position still
                // reads 0.
                if (++_position >= Duration.TotalSeconds)
                {
                    if (Duration.TotalSeconds != 0) // 0 is infinite
                    {
                        timer.Stop();
                        fExpired = true;
                    }
                }
            };
        }

        public SlideshowHelper(int duration)
        {
            Duration = TimeSpan.FromSeconds(duration);
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (s, e) =>
            {
                if (++_position >= Duration.TotalSeconds)
                {
                    if (Duration.TotalSeconds != 0) // 0 is infinite
                    {
                        timer.Stop();
                        fExpired = true;
                    }

                }
                // In infinite mode this undoes the increment and holds _position at 0.
                if (Duration.TotalSeconds == 0)
                {
                    _position--;
                }
            };
        }

        public bool HasExpired()
        {
            return fExpired;
        }

        public void Reset()
        {
            _position = 0;
            fExpired = false;
        }

        public void Start()
        {
            // A paused helper resumes and keeps its count, a running one is left alone, and
            // otherwise the count restarts from 0.
            if (bPaused)
            {
                Resume();
                bPaused = false;
                return;
            }
            if (timer.IsEnabled) return;
            _position = 0;
            fExpired = false;
            timer.Start();
        }

        public void Pause()
        {
            // After expiry these calls do nothing; Pause also marks the helper so that Start
            // resumes it.
            if (fExpired) return;
            timer.Stop();
            bPaused = true;
        }

        public void Resume()
        {
            if (fExpired) return;
            timer.Start();
        }

        internal void Stop()
        {
            if (fExpired) return;
            timer.Stop();
        }
    }
}
