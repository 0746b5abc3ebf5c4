using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MediaController.Views
{
    /// <summary>
    /// On-screen message over the main window. Each message replaces the one shown before it.
    /// </summary>
    public partial class OSD : UserControl
    {
        private const int DEFAULT_SECONDS = 3;

        private DispatcherTimer hideTimer;

        public OSD()
        {
            InitializeComponent();

            hideTimer = new DispatcherTimer();
            hideTimer.Tick += (s, e) =>
            {
                hideTimer.Stop();
                Visibility = Visibility.Collapsed;
            };
        }

        public void ShowOSD(string text)
        {
            ShowOSD(text, DEFAULT_SECONDS);
        }

        /// <summary>
        /// Shows the text for the given number of seconds; -1 keeps it shown until the next message.
        /// </summary>
        public void ShowOSD(string text, int seconds)
        {
            hideTimer.Stop();
            ui_tbkMessage.Text = text;
            Visibility = Visibility.Visible;

            if (seconds != -1)
            {
                hideTimer.Interval = TimeSpan.FromSeconds(seconds);
                hideTimer.Start();
            }
        }
    }
}
