/*
 * Checks two things about SettingManager's file handling. Values changed with Set and written with
 * SaveChanges come back from a fresh Load, including a key the file did not have. Loading a folder
 * that has no AppSettings.xml throws, and the message names the folder.
 */
using System;
using System.IO;
using OnMeetingHelpers;
using Xunit;

namespace OnMeeting.Tests
{
    public class SettingManagerTests
    {
        [Fact]
        public void SavedChanges_AreThereOnTheNextLoad()
        {
            var folder = TestFolder.Create();
            File.WriteAllText(folder + "AppSettings.xml",
                "<appSettings><add name=\"AppVersion\">1.0.0.0</add></appSettings>");
            SettingManager.Load(folder, true);

            SettingManager.Set("AppVersion", "2.0.0.0");
            // SDKVersion is absent from the file, so this checks that saving adds new keys as well
            // as updating existing ones.
            SettingManager.Set("SDKVersion", "1.5.0.0");
            SettingManager.SaveChanges(folder, true);
            // Reloading from disk ensures the asserts read what was written, not what is still
            // held in memory.
            SettingManager.Load(folder, true);

            Assert.Equal("2.0.0.0", SettingManager.Get("AppVersion"));
            Assert.Equal("1.5.0.0", SettingManager.Get("SDKVersion"));
        }

        [Fact]
        public void LoadingAFolderWithoutTheFile_FailsWithAMessageNamingTheFolder()
        {
            var folder = TestFolder.Create();

            // xUnit's Assert.Throws requires exactly Exception, so a subclass such as
            // FileNotFoundException would fail this test.
            var exception = Assert.Throws<Exception>(() => SettingManager.Load(folder, true));

            Assert.Contains(folder, exception.Message);
        }
    }
}
