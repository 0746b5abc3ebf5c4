/*
 * Holds a media item's duration and current playback position as two mutable TimeSpan values. The
 * constructor sets both, and the properties then change each one separately, with no checks on
 * range or order.
 */
using System;

namespace MediaController.Common
{
    public class PlayListItemPosition
    {
        private TimeSpan _Duration;
        public TimeSpan Duration
        {
            get
            {
                return _Duration;
            }
            set
            {
                _Duration = value;
            }
        }

        private TimeSpan _Position;
        public TimeSpan Position
        {
            get
            {
                return _Position;
            }
            set
            {
                _Position = value;
            }
        }

        public PlayListItemPosition( TimeSpan duration, TimeSpan position )
        {
            _Duration = duration;
            _Position = position;
        }
    }
}
