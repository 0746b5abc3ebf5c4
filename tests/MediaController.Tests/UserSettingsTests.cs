/*
 * Checks that UserSettings.Load gives usable defaults when no file exists, and that values written
 * by SaveSettings come back from the next Load. The constructor points XDG_CONFIG_HOME at a new
 * temp folder before any test calls Load, and Dispose restores the old value and deletes the
 * folder, so each test starts with no saved file.
 */
using System;
using System.IO;
using MediaController.Utils;
using Xunit;

namespace MediaController.Tests
{
    // Points the application-data folder (XDG_CONFIG_HOME under Mono) at a temporary folder, so
    // these tests run alone.
    [CollectionDefinition("UserSettings", DisableParallelization = true)]
    public class UserSettingsCollection
    {
    }

    [Collection("UserSettings")]
    public class UserSettingsTests : IDisposable
    {
        private readonly string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        /// <summary>
        /// Random per instance, and xUnit makes one instance per test, so the two tests never share
        /// a folder.
        /// </summary>
        private readonly string configHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public UserSettingsTests()
        {
            Directory.CreateDirectory(configHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
            // Deletes recursively, so anything Load or SaveSettings wrote there goes too.
            Directory.Delete(configHome, true);
        }

        [Fact]
        public void MissingFileGivesDefaultsThatCallersCanUse()
        {
            UserSettings settings = UserSettings.Load();

            Assert.StartsWith(configHome, settings.UserApplicationDirectory);
            Assert.True(Directory.Exists(settings.UserApplicationDirectory));
            // Enum.Parse throws, failing the test, unless the default names a LogLevel in any
            // letter case.
            Enum.Parse(typeof(LogLevel), settings.LogLevel, true);
            // No empty part means no leading, trailing or doubled ';' in the default list.
            Assert.DoesNotContain("", settings.ExcludingClassesFromAggregation.Split(';'));
            Assert.Empty(settings.ServerConfigList);
            Assert.Empty(settings.RendererConfigList);
            Assert.True(settings.InitialAggregationDelay > 0);
        }

        [Fact]
        public void SavedSettingsLoadAgainWithTheirValues()
        {
            UserSettings settings = UserSettings.Load();
            settings.LastCenterDeviceID = "uuid:renderer-1";
            settings.ShowSharingOptions = false;
            settings.SlideShowTimeout = 8;
            settings.ServerConfigList.Add(new DeviceConfig { UniqueDeviceName = "uuid:server-1", DisplayName = "Living room" });
            // The Load below reads back what this writes, and the unchanged exclusion list must
            // survive the round trip too.
            settings.SaveSettings();

            UserSettings loaded = UserSettings.Load();

            Assert.Equal("uuid:renderer-1", loaded.LastCenterDeviceID);
            Assert.False(loaded.ShowSharingOptions);
            Assert.Equal(8, loaded.SlideShowTimeout);
            DeviceConfig server = Assert.Single(loaded.ServerConfigList);
            Assert.Equal("uuid:server-1", server.UniqueDeviceName);
            Assert.Equal("Living room", server.DisplayName);
            Assert.Equal(settings.ExcludingClassesFromAggregation, loaded.ExcludingClassesFromAggregation);
        }
    }
}
