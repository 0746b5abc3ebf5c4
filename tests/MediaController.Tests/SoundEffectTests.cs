using System.IO;
using MediaController.Common;
using Xunit;

namespace MediaController.Tests
{
    public class SoundEffectTests
    {
        [Theory]
        [InlineData(SOUND_EFFECT.PROGRAM_ON, "program_on.wav")]
        [InlineData(SOUND_EFFECT.APPMODE_GROW_UP, "appmode_grow_up.wav")]
        [InlineData(SOUND_EFFECT.APPMODE_GROW_DOWN, "appmode_grow_down.wav")]
        [InlineData(SOUND_EFFECT.MOVE_TO_LEFT_SPACE, "move_to_left_space.wav")]
        public void SoundEffectMapsToItsOwnFile(SOUND_EFFECT sound, string fileName)
        {
            string path = DefineClass.GetSoundPath(sound);

            Assert.EndsWith(@"\sound\" + fileName, path);
        }
    }
}
