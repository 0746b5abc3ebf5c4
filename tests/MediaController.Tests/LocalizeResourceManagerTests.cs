using MediaController.Utils;
using Xunit;

namespace MediaController.Tests
{
    public class LocalizeResourceManagerTests
    {
        // No language assembly is loaded in the tests, so the key comes from the program's table.
        [Fact]
        public void WithoutLanguageAssemblyKeyIsAnsweredFromTheProgramTable()
        {
            Assert.Null(LocalizeResourceManager.CurrentUIResource);
            Assert.False(string.IsNullOrEmpty(LocalizeResourceManager.GetString("STR_NOT_CONNECTED")));
        }
    }
}
