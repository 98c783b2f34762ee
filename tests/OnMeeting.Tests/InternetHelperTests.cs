/*
 * Checks InternetHelper.HasUpdate against the version that SettingManager holds after loading a
 * temporary AppSettings.xml, and how a key that is absent from that file is treated. The assembly
 * attribute runs every test in this project one after another: SettingManager is used only through
 * static calls, so tests that load different folders would otherwise replace one another's
 * settings, and MachineHelperTests changes a process-wide environment variable.
 */
using System.IO;
using OnMeetingHelpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OnMeeting.Tests
{
    public class InternetHelperTests
    {
        [Fact]
        public void HasUpdate_ComparesTheLoadedVersion_AndTreatsAMissingKeyAs1000()
        {
            var folder = TestFolder.Create();
            File.WriteAllText(folder + "AppSettings.xml",
                "<appSettings><add name=\"AppVersion\">2.5.0.1</add></appSettings>");
            SettingManager.Load(folder, true);

            Assert.True(InternetHelper.HasUpdate("AppVersion", "2.5.0.2"));
            SettingManager.Set("AppVersion", "2.5.0.3");
            Assert.False(InternetHelper.HasUpdate("AppVersion", "2.5.0.2"));
            SettingManager.Set("AppVersion", "2.5.1.0");
            Assert.False(InternetHelper.HasUpdate("AppVersion", "2.5.0.2"));
            Assert.True(InternetHelper.HasUpdate("SDKVersion", "2.5.0.2"));
            Assert.False(InternetHelper.HasUpdate("SDKVersion", "1.0.0.0"));
        }
    }
}
