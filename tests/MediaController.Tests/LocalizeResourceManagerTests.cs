using MediaController.Utils;
using Xunit;

namespace MediaController.Tests
{
    public class LocalizeResourceManagerTests
    {
        // No language assembly is loaded in the tests, so every key comes from the program's table.
        [Theory]
        [InlineData("STR_CONNECTED")]
        [InlineData("STR_NOT_CONNECTED")]
        [InlineData("STR_SETTING_LOCAL_SERVER")]
        [InlineData("STR_WARNING_UPDATING")]
        [InlineData("STR_Z_WARNING_REFRESH_ALL")]
        [InlineData("STR_OSD_COLLECTING_CONTENTS")]
        [InlineData("STR_OSD_COMPLETE_CONTENTS")]
        [InlineData("STR_Z_USERGUIDE")]
        [InlineData("STR_ERR_GENERIC")]
        [InlineData("STR_ERR_PLAY")]
        [InlineData("STR_ERR_PAUSE")]
        [InlineData("STR_ERR_STOP")]
        [InlineData("STR_ERR_SEEK")]
        [InlineData("STR_ERR_VOLUME")]
        [InlineData("STR_ERR_MUTE")]
        [InlineData("STR_ERR_FORMAT")]
        public void KeyUsedByTheCodeIsAnsweredFromTheProgramTable(string key)
        {
            Assert.False(string.IsNullOrEmpty(LocalizeResourceManager.GetString(key)));
        }
    }
}
