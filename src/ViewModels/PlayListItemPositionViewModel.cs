/*
 * Wraps a PlayListItemPosition for binding, exposing its duration and position as TimeSpans plus a
 * derived percentage, PositionView. Setting Duration or Position writes through to the wrapped
 * object, recomputes the percentage and raises change notifications. Setting PositionView only
 * stores the value; ApplyPositionChange then hands it to SeekPosition subscribers. The wrapped
 * object is held by reference, so changes made to it elsewhere are not reflected in PositionView
 * until one of the setters runs.
 */
using System;
using MediaController.Common;

namespace MediaController.ViewModels
{
    public class PlayListItemPositionViewModel : ViewModelBase
    {
        /// <summary>
        /// Receives the requested position as a percentage of the duration, taken from
        /// PositionView.
        /// </summary>
        public delegate void SeekPositionEventHandler( double position );
        public event SeekPositionEventHandler SeekPosition;

        private PlayListItemPosition _PlayListItemPosition;

        public TimeSpan Duration
        {
            get
            {
                return _PlayListItemPosition.Duration;
            }
            set
            {
                // Assigning the current value raises no notifications and skips the recalculation.
                if ( _PlayListItemPosition.Duration != value )
                {
                    _PlayListItemPosition.Duration = value;
                    CalculatePosition( );
                    OnPropertyChanged( "Duration" );
                    OnPropertyChanged( "PositionView" );
                }
            }
        }

        public TimeSpan Position
        {
            get
            {
                return _PlayListItemPosition.Position;
            }
            set
            {
                if ( _PlayListItemPosition.Position != value )
                {
                    _PlayListItemPosition.Position = value;
                    CalculatePosition();
                    OnPropertyChanged( "Position" );
                    // PositionView changes with Position, so both notifications are raised, as in
                    // the Duration setter.
                    OnPropertyChanged( "PositionView" );
                }
            }
        }

        private double _position;
        /// <summary>
        /// The percentage is stored separately from the wrapped position. Setting it directly
        /// leaves Position unchanged, so the two differ until the next Position or Duration change
        /// recalculates it.
        /// </summary>
        public double PositionView
        {
            get
            {
                return _position;
            }
            set
            {
                if ( _position != value )
                {
                    _position = value;
                    OnPropertyChanged( "PositionView" );
                }
            }
        }

        /// <summary>
        /// The wrapped object must be non-null, since every getter and setter reads it.
        /// PositionView starts at 0 until a setter runs.
        /// </summary>
        public PlayListItemPositionViewModel( PlayListItemPosition playListItemPosition )
        {
            _PlayListItemPosition = playListItemPosition;
        }

        public void ApplyPositionChange()
        {
            // With no subscribers, the call does nothing.
            if ( SeekPosition != null )
            {
                SeekPosition( PositionView );
            }
        }

        private void CalculatePosition()
        {
            // An unknown (MinValue) or zero duration gives 0.
            if ( Duration <= TimeSpan.Zero )
            {
                _position = 0;
            }
            else
            {
                double duration = Duration.TotalSeconds;
                double position = this.Position.TotalSeconds;
                // Example: 30 s of 120 s gives 25.
                _position = position/duration*100;
                return;
            }
        }
    }
}
