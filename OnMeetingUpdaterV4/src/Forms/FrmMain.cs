/*
 * Runs the update on a background task started when the window is shown. It loads settings and the
 * UI language, stops OnMeeting and Zoom, and deletes the old app files and SDK folders. It then
 * downloads App.zip and/or SDK.zip into Temp and unpacks them. The single argument in _data
 * selects the work: a token containing "app" or "sdk" turns that part on, and "type=version"
 * tokens give the versions saved after unpacking. Downloads chain through
 * ClientOnDownloadFileCompleted, which reads _currentstep to fetch the SDK next or extract. On
 * success OnMeeting.exe is restarted and the updater exits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zip;
using OnMeetingHelpers;
using OnMeetingUpdaterV4.Helpers;
using InternetHelper = OnMeetingUpdaterV4.Helpers.InternetHelper;
using OnMeetingUpdaterV4.Resources.Strings;

namespace OnMeetingUpdaterV4.Forms
{
    public partial class FrmMain : FrmTrans
    {
        /// <summary>
        /// The one command-line argument, e.g. "app=1.2,sdk=3.0". Parts are chosen by substring
        /// tests, so any text containing "app" or "sdk" turns that part on.
        /// </summary>
        private readonly string _data;
        /// <summary>
        /// Set to DOWNLOAD_APP or DOWNLOAD_SDK just before each download starts, so the shared
        /// completion handler knows which stage finished.
        /// </summary>
        private string _currentstep;
        /// <summary>
        /// Lower-cased names read from protect_file.xml. Top-level entries of the application
        /// directory whose lower-cased names match are kept during an app update.
        /// </summary>
        private List<string> _protectfiles;
        private List<string> _protectdirectories;

        /// <summary>
        /// Set at the start of the Shown task. SDK_bin receives the nested bin.zip, Temp holds the
        /// downloaded packages, and SDK receives SDK.zip.
        /// </summary>
        private string _sdkPath;
        private string _tempPath;
        private string _sdkDataPath;

        /// <summary>
        /// SetTitle runs here before settings are loaded and again once the language has been
        /// chosen.
        /// </summary>
        public FrmMain(string data)
        {
            InitializeComponent();

            _data = data;
            SetTitle();
            lStatus.Text = Language.FrmMain_Msg_Init;
            progressBar.Style = ProgressBarStyle.Marquee;
        }

        /// <summary>
        /// Status text is set from the background task and from WebClient events, so the change is
        /// marshalled to the UI thread with Invoke, which blocks until it is applied.
        /// </summary>
        private void SetMessage(string msg)
        {
            if (lStatus.InvokeRequired)
            {
                lStatus.Invoke(new MethodInvoker(() =>
                {
                    lStatus.Text = msg;
                }));
            }
            else
            {
                lStatus.Text = msg;
            }
        }

        /// <summary>
        /// Rebuilds both lists on each call. With no protect_file.xml both stay empty and nothing
        /// in the application directory is spared. A load or parse error is logged and rethrown,
        /// reaching the outer catch in FrmMain_Shown before any deletion happens.
        /// </summary>
        private void LoadProtectItems()
        {
            _protectfiles = new List<string>();
            _protectdirectories = new List<string>();

            var protectPath = Program.ApplicationDirectory + "protect_file.xml";
            if (File.Exists(protectPath))
            {
                try
                {
                    var xmlDocument = new XmlDocument();
                    // A null resolver stops the loader from fetching DTDs or other external
                    // resources the file refers to.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(protectPath);

                    // The paths start at the document, so the root element must be Items; blank
                    // entries are skipped.
                    var directories = xmlDocument.SelectNodes("Items/Directory");
                    if (directories != null && directories.Count > 0)
                    {
                        foreach (XmlNode directory in directories)
                        {
                            var item = directory.InnerText;
                            if (!string.IsNullOrEmpty(item))
                            {
                                _protectdirectories.Add(item.ToLower());
                            }
                        }
                    }
                    var files = xmlDocument.SelectNodes("Items/File");
                    if (files != null && files.Count > 0)
                    {
                        foreach (XmlNode file in files)
                        {
                            var item = file.InnerText;
                            if (!string.IsNullOrEmpty(item))
                            {
                                _protectfiles.Add(item.ToLower());
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteLog(e);
                    throw;
                }

            }
        }

        /// <summary>
        /// Switches from the indeterminate marquee to a value bar at 0, which
        /// ClientOnDownloadProgressChanged then fills; called before each download.
        /// </summary>
        private void SetDefaultProgress()
        {
            if (progressBar.InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    progressBar.Style = ProgressBarStyle.Blocks;
                    progressBar.Value = 0;
                }));
            }
            else
            {
                progressBar.Style = ProgressBarStyle.Blocks;
                progressBar.Value = 0;
            }
        }

        private void SetTitle()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    Text = Language.FrmMain_Title;
                }));
            }
            else
            {
                Text = Language.FrmMain_Title;
            }
        }


        /// <summary>
        /// The steps run in this order on a thread-pool task, so the window stays responsive. An
        /// exception not caught inside is logged and shown with no exit callback, so the window
        /// stays open.
        /// </summary>
        private void FrmMain_Shown(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _sdkPath = Program.ApplicationDirectory + "SDK_bin";
                    _tempPath = Program.ApplicationDirectory + "Temp";
                    _sdkDataPath = Program.ApplicationDirectory + "SDK";

                    #region APP_SETTINGS
                    SetMessage(Language.FrmMain_Msg_LoadSettings);
                    SettingManager.Load(Program.ApplicationDirectory, true);

                    SetMessage(Language.FrmMain_Msg_LoadLanguage);

                    // A stored LanguageCode is used as is. Without one, the installed UI culture
                    // is kept only if its name exactly matches a code in Constants.Languages, e.g.
                    // vi-VN is kept while fr-FR becomes en-US.
                    Program.LanguageCode = SettingManager.Get("LanguageCode");
                    if (string.IsNullOrEmpty(Program.LanguageCode))
                    {
                        Program.CultureInfo = CultureInfo.InstalledUICulture;
                        Program.LanguageCode = Program.CultureInfo.Name;
                        if (Constants.Languages.All(l => !l.Code.Equals(Program.CultureInfo.Name)))
                        {
                            Program.LanguageCode = "en-US";
                            Program.CultureInfo = CultureInfo.CreateSpecificCulture(Program.LanguageCode);
                        }
                    }
                    else
                    {
                        Program.CultureInfo = CultureInfo.CreateSpecificCulture(Program.LanguageCode);
                    }

                    SetLanguage();
                    SetTitle();
                    #endregion

                    SetMessage(Language.FrmMain_Msg_ProcessingData);

                    #region KILL_ONMEETING
                    // Each OnMeeting process is stopped and awaited before the app files are
                    // deleted below; an exception from Kill ends the task in the outer catch.
                    var processes = Process.GetProcessesByName("OnMeeting");
                    foreach (var process in processes)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                    #endregion

                    #region UPDATE_APP
                    if (_data.Contains("app"))
                    {
                        // ApplicationDirectory ends with a backslash, so GetDirectoryName only
                        // drops that separator: C:\Apps\Updater\ gives C:\Apps\Updater, the
                        // application directory itself rather than its parent.
                        var parentPath = Path.GetDirectoryName(Program.ApplicationDirectory);
                        if (parentPath != null)
                        {
                            var parentDirectory = new DirectoryInfo(parentPath);
                            if (parentDirectory.Exists)
                            {
                                #region DELETE_FILE
                                LoadProtectItems();

                                // Every top-level folder and file not named in the protect lists
                                // is deleted, compared in lower case so protection ignores case. A
                                // failed delete is logged and that entry is left in place.
                                var directories = parentDirectory.GetDirectories();
                                foreach (var directory in directories)
                                {
                                    var directoryName = directory.Name.ToLower();
                                    if (!_protectdirectories.Contains(directoryName))
                                    {
                                        try
                                        {
                                            directory.Delete(true);
                                        }
                                        catch (Exception exception)
                                        {
                                            Logger.WriteLog(exception);
                                        }
                                    }
                                }

                                var files = parentDirectory.GetFiles();
                                foreach (var file in files)
                                {
                                    var fileName = file.Name.ToLower();
                                    if (!_protectfiles.Contains(fileName))
                                    {
                                        try
                                        {
                                            file.Delete();
                                        }
                                        catch (Exception exception)
                                        {
                                            Logger.WriteLog(exception);
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                    #endregion

                    #region KILL_ZOOM
                    processes = Process.GetProcessesByName("Zoom");
                    foreach (var process in processes)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                    #endregion

                    #region UPDATE_SDK
                    // No local catch here, so a folder that cannot be deleted aborts the update
                    // through the outer catch.
                    if (_data.Contains("sdk"))
                    {
                        if (Directory.Exists(_sdkPath))
                        {
                            Directory.Delete(_sdkPath, true);
                        }

                        if (Directory.Exists(_sdkDataPath))
                        {
                            Directory.Delete(_sdkDataPath, true);
                        }
                    }
                    #endregion

                    #region INIT_TEMP_DIRECTORY
                    // Temp is deleted and recreated so nothing from an earlier run remains;
                    // ExtractZip unpacks App.zip and SDK.zip just because they exist, so a
                    // leftover would be unpacked again.
                    try
                    {
                        if (Directory.Exists(_tempPath))
                        {
                            Directory.Delete(_tempPath, true);
                        }
                        Directory.CreateDirectory(_tempPath);

                    }
                    catch (Exception exception)
                    {
                        Logger.WriteLog(exception);
                        // Unlike the outer catch, this alert gets Application.Exit as its
                        // callback.
                        ShowErrorAlert(string.Format(Language.Msg_ErrorWithContent, exception), Application.Exit);
                        return;
                    }
                    #endregion

                    #region START_DOWNLOAD
                    // Only one download starts here. When both parts are requested the app comes
                    // first and the SDK is chained from ClientOnDownloadFileCompleted. With
                    // neither token nothing downloads and ExtractZip is never reached.
                    if (_data.Contains("app"))
                    {
                        DownloadApp();
                    }
                    else if (_data.Contains("sdk"))
                    {
                        DownloadSdk();
                    }
                    #endregion
                }
                catch (Exception exception)
                {
                    Logger.WriteLog(exception);
                    ShowErrorAlert(string.Format(Language.Msg_ErrorWithContent, exception), null);
                }
            });
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        /// <summary>
        /// Runs after the last download completes. Any failure is logged and the alert's callback
        /// exits the updater.
        /// </summary>
        private void ExtractZip()
        {
            if (progressBar.InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
               {
                   progressBar.Style = ProgressBarStyle.Marquee;
               }));
            }
            else
            {
                progressBar.Style = ProgressBarStyle.Marquee;
            }

            SetMessage(Language.FrmMain_Msg_UnzipData);

            // Tokens without '=' (a bare "app") are dropped; the rest are split at '=' and only
            // the first two pieces kept, so "app=1.2" gives Type app, Version 1.2.
            var words = _data.Split(',');
            var versions = words.Where(str => !string.IsNullOrEmpty(str) && str.Contains("="))
                .Select(str => new { Type = str.Split('=')[0], Version = str.Split('=')[1] }).ToList();

            try
            {
                #region WRITE_FILE
                var appPackagePath = _tempPath + Constants.BackSlash + "App.zip";
                // Extracted straight into the application directory, replacing any same-named
                // files, protected ones included; AppVersion is set only if an app=... token was
                // given.
                if (File.Exists(appPackagePath))
                {
                    using (var zipArchive = ZipFile.Read(appPackagePath))
                    {
                        zipArchive.ExtractAll(Program.ApplicationDirectory, ExtractExistingFileAction.OverwriteSilently);
                    }

                    var app = versions.FirstOrDefault(d => d.Type.Equals("app"));
                    if (app != null)
                    {
                        SettingManager.Set("AppVersion", app.Version);
                    }
                }

                var sdkPackagePath = _tempPath + Constants.BackSlash + "SDK.zip";
                // SDK.zip must contain bin.zip, whose contents go to SDK_bin; a missing bin.zip
                // throws into the unzip failure path.
                if (File.Exists(sdkPackagePath))
                {
                    using (var zipArchive = ZipFile.Read(sdkPackagePath))
                    {
                        zipArchive.ExtractAll(_sdkDataPath, ExtractExistingFileAction.OverwriteSilently);
                    }

                    using (var zipArchive = ZipFile.Read(_sdkDataPath + "\\bin.zip"))
                    {
                        zipArchive.ExtractAll(_sdkPath, ExtractExistingFileAction.OverwriteSilently);
                    }

                    var sdk = versions.FirstOrDefault(d => d.Type.Equals("sdk"));
                    if (sdk != null)
                    {
                        SettingManager.Set("SDKVersion", sdk.Version);
                    }
                }

                SettingManager.SaveChanges(Program.ApplicationDirectory, false);
                #endregion
            }
            catch (Exception e)
            {
                Logger.WriteLog(e);
                ShowErrorAlert(Language.FrmMain_Msg_UnzipFailed, Application.Exit);
                return;
            }

            // Any OnMeeting process now running is stopped before the new executable starts and
            // the updater exits.
            ShowInformationAlert(Language.FrmMain_Msg_UpdateSuccess, () =>
            {
                var processes = Process.GetProcessesByName("OnMeeting");
                foreach (var process in processes)
                {
                    process.Kill();
                    process.WaitForExit();
                }

                new Process()
                {
                    StartInfo =
                    {
                        FileName = Program.ApplicationDirectory + "OnMeeting.exe",
                        UseShellExecute = false
                    },
                    EnableRaisingEvents = true
                }.Start();
                Application.Exit();
            });
        }

        /// <summary>
        /// Asks the server for the package URL; an empty answer, which SendPostRequest also returns
        /// on any error, falls back to UrlUpdate + /Download/SDK.zip. The download runs
        /// asynchronously into Temp\SDK.zip and this method returns at once.
        /// </summary>
        private void DownloadSdk()
        {
            SetMessage(Language.FrmMain_Msg_DownloadingSDK);
            SetDefaultProgress();
            _currentstep = "DOWNLOAD_SDK";
            try
            {
                var link = InternetHelper.SendPostRequest("/LinkDownload/GetLinkDownloadForUpdateSdk", null);
                if (string.IsNullOrEmpty(link))
                {
                    link = Program.UrlUpdate + "/Download/SDK.zip";
                }
                Logger.WriteLog(link);
                using (var webClient = new WebClient())
                {
                    // A proxy is set only when ProxyDomain is configured, with credentials from
                    // the ProxyUsername and ProxyPassword settings.
                    var proxyDomain = SettingManager.Get("ProxyDomain");
                    if (!string.IsNullOrEmpty(proxyDomain))
                    {
                        var netCredential = new NetworkCredential
                        {
                            UserName = SettingManager.Get("ProxyUsername"),
                            Password = SettingManager.Get("ProxyPassword"),
                            Domain = proxyDomain
                        };
                        webClient.Proxy = new WebProxy() { Credentials = netCredential };
                    }

                    webClient.DownloadProgressChanged += ClientOnDownloadProgressChanged;
                    webClient.DownloadFileCompleted += ClientOnDownloadFileCompleted;
                    webClient.DownloadFileAsync(new Uri(link), _tempPath + Constants.BackSlash + "SDK.zip");
                }
            }
            catch
            {
                // Only errors raised while starting the download land here; failures during the
                // transfer reach ClientOnDownloadFileCompleted instead.
                ShowErrorAlert(Language.FrmMain_Msg_DownloadAppFailed, Application.Exit);
            }
        }

        /// <summary>
        /// Same flow as DownloadSdk, but for the app link endpoint and Temp\App.zip.
        /// </summary>
        private void DownloadApp()
        {
            SetMessage(Language.FrmMain_Msg_DownloadingApp);
            SetDefaultProgress();
            _currentstep = "DOWNLOAD_APP";
            try
            {
                var link = InternetHelper.SendPostRequest("/LinkDownload/GetLinkDownloadForUpdateApp", null);
                if (string.IsNullOrEmpty(link))
                {
                    link = Program.UrlUpdate + "/Download/App.zip";
                }
                Logger.WriteLog(link);
                using (var webClient = new WebClient())
                {
                    var proxyDomain = SettingManager.Get("ProxyDomain");
                    if (!string.IsNullOrEmpty(proxyDomain))
                    {
                        var netCredential = new NetworkCredential
                        {
                            UserName = SettingManager.Get("ProxyUsername"),
                            Password = SettingManager.Get("ProxyPassword"),
                            Domain = proxyDomain
                        };
                        webClient.Proxy = new WebProxy() { Credentials = netCredential };
                    }

                    webClient.DownloadProgressChanged += ClientOnDownloadProgressChanged;
                    webClient.DownloadFileCompleted += ClientOnDownloadFileCompleted;
                    webClient.DownloadFileAsync(new Uri(link), _tempPath + Constants.BackSlash + "App.zip");
                }
            }
            catch
            {
                ShowErrorAlert(Language.FrmMain_Msg_DownloadAppFailed, Application.Exit);
            }
        }

        /// <summary>
        /// An error or cancellation logs and exits after an alert. Otherwise, with _data "app,sdk",
        /// app completion starts DownloadSdk and SDK completion leads to ExtractZip; an app-only
        /// request extracts right after the app.
        /// </summary>
        private void ClientOnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
            {
                Logger.WriteLog(e.Error);
                ShowErrorAlert(Language.FrmMain_Msg_DownloadAppFailed, Application.Exit);
                return;
            }

            if (_currentstep.Equals("DOWNLOAD_APP"))
            {
                if (_data.Contains("sdk"))
                    DownloadSdk();
                else
                    ExtractZip();
            }
            else if (_currentstep.Equals("DOWNLOAD_SDK"))
            {
                ExtractZip();
            }
        }

        /// <summary>
        /// TotalBytesToReceive is -1 when the server sends no length, and ProgressBar values are
        /// ints, so unknown sizes and sizes over int.MaxValue (about 2 GB) leave the bar unchanged
        /// rather than overflow the cast.
        /// </summary>
        private void ClientOnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (e.TotalBytesToReceive <= 0 || e.TotalBytesToReceive > int.MaxValue)
            {
                return;
            }

            if (progressBar.InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    progressBar.Maximum = (int)e.TotalBytesToReceive;
                    progressBar.Value = (int)e.BytesReceived;
                }));
            }
            else
            {
                progressBar.Maximum = (int)e.TotalBytesToReceive;
                progressBar.Value = (int)e.BytesReceived;
            }
        }
    }
}
