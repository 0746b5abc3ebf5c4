using System;
using MediaController.Common;
using MediaController.ViewModels;
using Xunit;

namespace MediaController.Tests
{
    public class ViewModelTests
    {
        // A track's duration is zero until the renderer reports it; the slider and a seek then
        // take the start, not infinity.
        [Fact]
        public void APositionOnATrackWithoutItsDurationYetIsShownAndSoughtAtTheStart()
        {
            PlayListItemPositionViewModel position = new PlayListItemPositionViewModel(new PlayListItemPosition(TimeSpan.Zero, TimeSpan.Zero));
            double sought = double.NaN;
            position.SeekPosition += p => sought = p;

            position.Position = TimeSpan.FromSeconds(10);
            position.ApplyPositionChange();

            Assert.Equal(0, position.PositionView);
            Assert.Equal(0, sought);

            position.Duration = TimeSpan.FromSeconds(40);

            Assert.Equal(25, position.PositionView);
        }
    }
}
