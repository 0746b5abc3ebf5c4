using MediaController.Common;
using Xunit;

namespace MediaController.Tests
{
    public class SoundEffectTests
    {
        // SOUND_EFFECT indexes DefineClass.SOUND_FILE_NAME, so each sound the code plays must sit
        // at the position of its own file.
        [Fact]
        public void EachSoundEffectTheCodePlaysMapsToItsOwnFile()
        {
            Assert.EndsWith(@"\sound\program_on.wav", DefineClass.GetSoundPath(SOUND_EFFECT.PROGRAM_ON));
            Assert.EndsWith(@"\sound\appmode_grow_up.wav", DefineClass.GetSoundPath(SOUND_EFFECT.APPMODE_GROW_UP));
            Assert.EndsWith(@"\sound\appmode_grow_down.wav", DefineClass.GetSoundPath(SOUND_EFFECT.APPMODE_GROW_DOWN));
            Assert.EndsWith(@"\sound\move_to_left_space.wav", DefineClass.GetSoundPath(SOUND_EFFECT.MOVE_TO_LEFT_SPACE));
        }
    }
}
