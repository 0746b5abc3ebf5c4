using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System;

namespace MediaController.Views.DeviceControl
{
    public class DummyDevControl : UserControl
    {
        private Rectangle rect;
        private DoubleAnimation widthAni;

        public int iOrder
        {
            get;
            set;
        }

        /// <summary>
        /// DummyDevControl의 새 인스턴스를 초기화합니다.
        /// </summary>
        public DummyDevControl()
        {
            rect = new Rectangle();
            this.Content = rect;
        }

        /// <summary>
        /// Width가격을 변경한다.
        /// </summary>
        /// <param name="newWidth">새로운 Width값</param>
        public void SetWidth(double newWidth)
        {
            widthAni = new DoubleAnimation()
            {
                Duration = TimeSpan.FromSeconds(0.3),
                FillBehavior = FillBehavior.Stop
            };

            try
            {
                // Starts from the current Width, or from 0 while Width was never set (NaN).
                widthAni.From = double.IsNaN(this.Width) ? 0d : this.Width;
            }
            catch (Exception)
            {
                widthAni.From = 0d;
            }

            widthAni.To = newWidth;
            // Each call builds a new animation, so the handler detaches itself on completion.
            widthAni.Completed += new EventHandler(widthAni_Completed);

            // FillBehavior.Stop drops the animated value when the animation ends, so the Completed
            // handler must write To into Width or the control snaps back.
            this.BeginAnimation(UserControl.WidthProperty, widthAni);
        }

        /// <summary>
        /// Width Animation 이 끝나면 Width값을 변경한다.
        /// </summary>
        void widthAni_Completed(object sender, EventArgs e)
        {
            widthAni.Completed -= new EventHandler(widthAni_Completed);
            // This reads the widthAni field, so if SetWidth runs again before completion, the
            // latest call's target width is applied.
            this.Width = (double)widthAni.To;
        }
    }
}
