/*
 * Smooths a stream of values so listeners see only settled ones. The first value set is published
 * at once. After that, each SetValue stores a pending value and restarts a timer, so Value changes
 * and PropertyChanged fires only once no new value has arrived for the full interval.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Windows;

namespace MediaController.MediaRenderer
{
    public class ModeratedPropertySink<T> : INotifyPropertyChanged where T : IComparable
    {
        private T _value;
        /// <summary>
        /// Latest value passed to SetValue; it becomes Value only when the timer ticks.
        /// </summary>
        private T _newValue;
        private int _interval;
        private DispatcherTimer _timer;
        private Boolean fFirstValueChange = true;

        public ModeratedPropertySink(int interval)
        {
            _interval = interval;
            // Needs a running WPF Application, since Application.Current is dereferenced here;
            // ticks then run on that application's dispatcher thread.
            _timer = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher);
            _timer.Interval = TimeSpan.FromMilliseconds(interval);
            _timer.Tick += _timer_Tick;

            propertyChanged = delegate { };
        }


        public T Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets called |interval| after the sink stops changing. 
        /// Check the new value for updates. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _timer_Tick(object sender, EventArgs e)
        {
            _timer.Stop();
            // If the pending value went back to the published one before the tick, listeners are
            // not notified.
            if (!Equals(_value, _newValue))
            {
                _value = _newValue;
                propertyChanged(this, new PropertyChangedEventArgs("Value"));
            }
        }

        public void SetValue(T val)
        {
            if (val == null && _value == null) return;

            // Compares with the pending value, not the published one, so repeating a value that is
            // already waiting does not push its timer back.
            if (Equals(val, _newValue)) return;

            if (fFirstValueChange)
            {
                fFirstValueChange = false;
                this._value = val;
                this._newValue = val;
                propertyChanged(this, new PropertyChangedEventArgs("Value"));
                return;
            }
            this._newValue = val;
            // Stop then Start restarts the countdown: with a 300 ms interval and calls 100 and 200
            // ms after the first, one tick at 500 ms publishes the value from 200 ms.
            _timer.Stop();
            _timer.Start();
        }

        private PropertyChangedEventHandler propertyChanged;


        public event PropertyChangedEventHandler PropertyChanged { add { propertyChanged += value; } remove { propertyChanged -= value; } }

    }
}
