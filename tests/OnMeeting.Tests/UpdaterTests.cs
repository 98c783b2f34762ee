using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OnMeetingHelpers;
using Xunit;

namespace OnMeeting.Tests
{
    /// <summary>
    /// End to end: the built updater runs as a process (on the test run's display) in a copy of its
    /// build output, against the update server stand-in serving the packages folder.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own app copy and
        /// packages folder.
        /// </summary>
        private readonly string _app = TestFolder.Create();
        private readonly string _packages = TestFolder.Create();
        private readonly List<Process> _processes = new List<Process>();
        /// <summary>
        /// Lines from all started processes in arrival order. The output reader threads add to it,
        /// so it is only touched under its lock.
        /// </summary>
        private readonly List<string> _output = new List<string>();

        public UpdaterTests()
        {
            CopyDirectory(BuildOutput("OnMeetingUpdaterV4/src"), _app);
        }

        public void Dispose()
        {
            // Otherwise the server would keep running and hold its port after the test ends.
            foreach (var process in _processes.Where(p => !p.HasExited))
                process.Kill();
        }

        [Fact]
        public void AppAndSdkUpdate_StopsTheApp_KeepsWhatIsProtected_AndInstallsBothPackages()
        {
            StartServerAndWriteSettings();
            // Unprotected leftovers that the update is expected to delete, and an SDK folder whose
            // old content is expected to be replaced.
            File.WriteAllText(_app + "junk.txt", "old");
            Directory.CreateDirectory(_app + "junkdir");
            Directory.CreateDirectory(_app + "SDK");
            File.WriteAllText(_app + "SDK/old.txt", "old");
            var runningApp = TestFolder.Create() + "OnMeeting";
            // A copy of /bin/sleep named OnMeeting plays the running main app, which the updater
            // is expected to stop; 300 seconds outlasts the 60-second wait.
            File.Copy("/bin/sleep", runningApp);
            var mainApp = Start(runningApp, "300");
            ZipFile.CreateFromDirectory(Folder("app.txt"), _packages + "App.zip");
            PublishSdkPackage();

            Start(_app + "OnMeetingUpdaterV4.exe", "app=2.0.0.0,sdk=1.5.0.0");
            // The new SDKVersion appearing in the settings file marks the end of the run. ReadText
            // gives "" while the file is missing or locked, so polling just retries.
            WaitFor(() => ReadText(_app + "AppSettings.xml").Contains(">1.5.0.0<"));

            Assert.True(mainApp.HasExited);
            Assert.False(File.Exists(_app + "junk.txt"));
            Assert.False(Directory.Exists(_app + "junkdir"));
            Assert.False(File.Exists(_app + "SDK/old.txt"));
            // These came from the copied build output and must survive the clean-up.
            Assert.True(File.Exists(_app + "OnMeetingHelpers.dll"));
            Assert.True(Directory.Exists(_app + "en-US"));
            Assert.True(File.Exists(_app + "app.txt"));
            Assert.True(File.Exists(_app + "SDK/sdk.txt"));
            // The bin.zip nested in SDK.zip is expected to be unpacked into SDK_bin.
            Assert.True(File.Exists(_app + "SDK_bin/engine.dll"));
            Assert.Equal("2.0.0.0", Setting("AppVersion"));
            Assert.Equal("1.5.0.0", Setting("SDKVersion"));
            // The updater posts LanguageCode from its settings, vi-VN here, when it asks for the
            // app link.
            Assert.Contains("POST /LinkDownload/GetLinkDownloadForUpdateApp languageCode=vi-VN", Output());
        }

        [Fact]
        public void SdkUpdate_LeavesTheAppAndItsVersion()
        {
            StartServerAndWriteSettings();
            // An SDK-only update must leave app files in place.
            File.WriteAllText(_app + "app.txt", "old");
            PublishSdkPackage();

            Start(_app + "OnMeetingUpdaterV4.exe", "sdk=1.5.0.0");
            WaitFor(() => ReadText(_app + "AppSettings.xml").Contains(">1.5.0.0<"));

            Assert.True(File.Exists(_app + "app.txt"));
            Assert.True(File.Exists(_app + "SDK_bin/engine.dll"));
            Assert.Equal("1.0.0.0", Setting("AppVersion"));
        }

        [Fact]
        public void PackageThatIsNotAZip_IsLogged_AndNoVersionIsRecorded()
        {
            StartServerAndWriteSettings();
            // The server still sends this file, but it is not a zip, so a ZipException is expected
            // in the log.
            File.WriteAllText(_packages + "App.zip", "not a zip");

            Start(_app + "OnMeetingUpdaterV4.exe", "app=2.0.0.0");
            WaitFor(() => Log().Contains("ZipException"));

            // The download did happen. GET requests have no body to parse, so languageCode is
            // empty.
            Assert.Contains("GET /Download/App.zip languageCode=", Output());
            Assert.Equal("1.0.0.0", Setting("AppVersion"));
        }

        [Fact]
        public void FailedAppDownload_IsLogged_AndStopsTheUpdate()
        {
            StartServerAndWriteSettings();
            // No App.zip is published, so the server answers the download with 404. The SDK link
            // must then never be requested.
            PublishSdkPackage();

            Start(_app + "OnMeetingUpdaterV4.exe", "app=2.0.0.0,sdk=1.5.0.0");
            WaitFor(() => Log().Contains("WebException"));

            Assert.DoesNotContain(Output(), line => line.Contains("GetLinkDownloadForUpdateSdk"));
            Assert.Equal("1.0.0.0", Setting("SDKVersion"));
        }

        [Fact]
        public void UnreadableProtectList_StopsTheUpdate_BeforeAnythingIsDeleted()
        {
            // Truncated XML. No server or settings are set up, because the update must stop before
            // reaching them.
            File.WriteAllText(_app + "protect_file.xml", "<Items><File>AppSettings.xml</Fil");
            File.WriteAllText(_app + "junk.txt", "old");

            Start(_app + "OnMeetingUpdaterV4.exe", "app=2.0.0.0");
            WaitFor(() => Log().Contains("FrmMain_Shown"));

            Assert.True(File.Exists(_app + "junk.txt"));
        }

        [Fact]
        public void MissingAppSettings_IsLogged()
        {
            // This AppSettings.xml is the one copied from the build output.
            File.Delete(_app + "AppSettings.xml");

            Start(_app + "OnMeetingUpdaterV4.exe", "app=2.0.0.0");

            WaitFor(() => Log().Contains("SettingManager.Load"));
        }

        [Fact]
        public void NoArgument_ExitsAtOnce_AndWritesNothing()
        {
            var before = Directory.GetFileSystemEntries(_app, "*", SearchOption.AllDirectories);

            // With an empty argument the updater must exit within 30 seconds and leave the folder
            // tree unchanged, with no Logger folder either.
            Assert.True(Start(_app + "OnMeetingUpdaterV4.exe", "").WaitForExit(30000));
            Assert.Equal(before, Directory.GetFileSystemEntries(_app, "*", SearchOption.AllDirectories));
        }

        private void StartServerAndWriteSettings()
        {
            // Port 0 lets the system choose a free port; stopping the listener frees it for the
            // server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            Start(BuildOutput("stubs/UpdateServer") + "UpdateServer.exe", port + " \"" + _packages + "\"");
            // Waiting for the server's first line keeps the updater from connecting before the
            // server listens.
            WaitFor(() => Output().Any(line => line.StartsWith("Update server listening")));
            File.WriteAllText(_app + "AppSettings.xml", "<appSettings>" +
                "<add name=\"LanguageCode\">vi-VN</add><add name=\"AppVersion\">1.0.0.0</add>" +
                "<add name=\"SDKVersion\">1.0.0.0</add><add name=\"UrlUpdate\">http://127.0.0.1:" + port + "</add>" +
                "</appSettings>");
        }

        /// <summary>Starts a program with its output collected; an .exe runs under Mono when the tests do.</summary>
        private Process Start(string program, string arguments)
        {
            // Mono is detected by its Mono.Runtime type. On Mono an .exe is started as "mono" with
            // the program as its first argument, while native programs such as the sleep copy run
            // directly.
            var onMono = Type.GetType("Mono.Runtime") != null && program.EndsWith(".exe");
            var process = new Process
            {
                StartInfo =
                {
                    FileName = onMono ? "mono" : program,
                    Arguments = onMono ? "\"" + program + "\" " + arguments : arguments,
                    WorkingDirectory = Path.GetDirectoryName(program),
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            process.OutputDataReceived += (sender, e) =>
            {
                // e.Data is null when the stream ends; it is stored as "" so lines never hold
                // null.
                lock (_output) _output.Add(e.Data ?? "");
            };
            process.Start();
            process.BeginOutputReadLine();
            _processes.Add(process);
            return process;
        }

        private List<string> Output()
        {
            // Returns a copy made under the lock, so callers can enumerate it while output still
            // arrives.
            lock (_output) return _output.ToList();
        }

        private string Setting(string key)
        {
            // Reloads the updater's saved settings into this process's SettingManager, replacing
            // whatever it held before.
            SettingManager.Load(_app, true);
            return SettingManager.Get(key);
        }

        private string Log()
        {
            // All files in the Logger folder joined together, or "" before that folder exists.
            return Directory.Exists(_app + "Logger")
                ? string.Concat(Directory.GetFiles(_app + "Logger").Select(ReadText))
                : "";
        }

        private static string ReadText(string path)
        {
            try
            {
                // IOException also covers a missing file or folder and a file still held open by
                // the updater, so all of these read as "" and polling tries again.
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                return "";
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(60);
            while (!condition() && DateTime.Now < deadline)
                Thread.Sleep(200);
            // One last check after the deadline, so a late success still passes and a failure
            // reports "timed out".
            Assert.True(condition(), "timed out");
        }

        /// <summary>A new folder holding one text file per name, each file's text being its name.</summary>
        private static string Folder(params string[] files)
        {
            var folder = TestFolder.Create();
            foreach (var file in files)
                File.WriteAllText(folder + file, file);
            return folder;
        }

        /// <summary>SDK.zip holds sdk.txt and bin.zip, which holds engine.dll.</summary>
        private void PublishSdkPackage()
        {
            var sdk = Folder("sdk.txt");
            // bin.zip is written into the sdk folder before that folder is zipped, so SDK.zip
            // holds sdk.txt and bin.zip.
            ZipFile.CreateFromDirectory(Folder("engine.dll"), sdk + "bin.zip");
            ZipFile.CreateFromDirectory(sdk, _packages + "SDK.zip");
        }

        private static string BuildOutput(string project)
        {
            // BaseDirectory is trimmed so that Parent gives the real parent folder.
            var testOutput = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            var root = testOutput;
            // Walks up to the folder holding OnMeeting.slnx; going past the file system root ends
            // in a NullReferenceException.
            while (!File.Exists(Path.Combine(root.FullName, "OnMeeting.slnx")))
                root = root.Parent;
            // The test output's parent folder is its build configuration. For example,
            // .../tests/OnMeeting.Tests/bin/Debug/net48 gives
            // OnMeetingUpdaterV4/src/bin/Debug/net48/.
            return Path.Combine(root.FullName, project, "bin", testOutput.Parent.Name, "net48") + Path.DirectorySeparatorChar;
        }

        private static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (var directory in Directory.GetDirectories(source))
                CopyDirectory(directory, Path.Combine(target, Path.GetFileName(directory)));
        }
    }
}
