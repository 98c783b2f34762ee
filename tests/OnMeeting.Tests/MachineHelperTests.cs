/*
 * Tests two MachineHelper methods that depend on machine state, each putting that state back in a
 * finally block. GetMacAddress runs with its app-data folder redirected through XDG_CONFIG_HOME to
 * an empty temporary folder, and it is called three times. A null id makes and stores an id and
 * returns a file name. Passing that file name returns the id. A null id then finds the stored id
 * again. GetOsFriendlyName is checked by writing the registry's CurrentVersion values directly.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using OnMeetingHelpers;
using Xunit;

namespace OnMeeting.Tests
{
    public class MachineHelperTests
    {
        private const string SecurityKey = "OnMeeting.Tests";
        private const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        [Fact]
        public void GetMacAddress_MakesAnId_ThenReadsItByFileName_ThenFindsItWithoutOne()
        {
            // Mono takes ApplicationData from XDG_CONFIG_HOME.
            var appData = TestFolder.Create();
            // Environment variables are process-wide, so the old value is kept and restored for
            // the tests that run after this one.
            var oldAppData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            try
            {
                // In an empty app-data folder, a null id means nothing is stored yet: save comes
                // back true and the result is the name of a file under TranSData.
                var fileName = MachineHelper.GetMacAddress(null, SecurityKey, out var save);
                Assert.True(save);
                Assert.True(File.Exists(Path.Combine(appData, "TranSData", fileName)));

                var deviceId = MachineHelper.GetMacAddress(fileName, SecurityKey, out save);
                Assert.False(save);
                // The file name is "i_d_" followed by the lowercase MD5 hex of the id, which ties
                // the id back to its file.
                Assert.Equal(fileName, "i_d_" + deviceId.HashMd5());

                // With no file name given, the stored id is still found, and it is not reported as
                // new.
                Assert.Equal(deviceId, MachineHelper.GetMacAddress(null, SecurityKey, out save));
                Assert.False(save);
            }
            finally
            {
                // Restoring null removes the variable when it was not set before.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldAppData);
            }
        }

        [Fact]
        public void GetOsFriendlyName_PrefixesMicrosoft_AndReadsAMissingValueAsEmpty()
        {
            // The registry is left as it was: a key this test creates is removed, values it changes restored.
            var parts = CurrentVersion.Split('\\');
            // The shortest prefix of the CurrentVersion path that is missing under LocalMachine,
            // for example SOFTWARE\Microsoft if only SOFTWARE exists. It is null when the whole
            // path exists, and deleting that prefix's tree removes everything CreateSubKey adds.
            var firstNewKey = Enumerable.Range(1, parts.Length).Select(n => string.Join(@"\", parts.Take(n)))
                .FirstOrDefault(path => Registry.LocalMachine.OpenSubKey(path) == null);
            // CreateSubKey opens the key for writing and creates any missing part of the path.
            using (var key = Registry.LocalMachine.CreateSubKey(CurrentVersion))
            {
                // Kept for restoring. GetValue gives null when the value is absent.
                var productName = key.GetValue("ProductName");
                var csdVersion = key.GetValue("CSDVersion");
                try
                {
                    // Without CSDVersion the expected name is just "Microsoft " plus ProductName.
                    // Passing false keeps DeleteValue from throwing when the value is already
                    // absent.
                    key.DeleteValue("CSDVersion", false);
                    key.SetValue("ProductName", "Windows 10 Pro");
                    Assert.Equal("Microsoft Windows 10 Pro", MachineHelper.GetOsFriendlyName());

                    key.DeleteValue("ProductName");
                    // With no ProductName the result is an empty string, not "Microsoft " on its
                    // own.
                    Assert.Equal("", MachineHelper.GetOsFriendlyName());
                }
                finally
                {
                    if (firstNewKey != null)
                        Registry.LocalMachine.DeleteSubKeyTree(firstNewKey);
                    else
                    {
                        // A value that was absent before stays deleted, so the key ends as it
                        // began.
                        if (productName != null) key.SetValue("ProductName", productName);
                        if (csdVersion != null) key.SetValue("CSDVersion", csdVersion);
                    }
                }
            }
        }
    }
}
