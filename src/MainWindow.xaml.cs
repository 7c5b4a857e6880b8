/*
 * Drives the launcher's main window: it checks the server for a newer launcher and replaces
 * itself, then hands off to the game client check and shows the result on the Start and
 * verification buttons. The constructor clears leftovers of a previous self-update. Window_Loaded
 * then sets the language and starts the background video check and the update check.
 * CheckForUpdatesLauncher leads either to DownloadNewLauncher, Download_Completed and
 * LauncherReplacement, or to CheckForUpdatesClient. A news carousel is loaded on a pool thread and
 * cycled by a five-second loop. Most state is shared through static Data flags, and many public
 * methods marshal onto the UI thread with Dispatcher.Invoke so pool threads can call them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;

namespace Launcher
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set to this instance by the constructor, so other classes can reach the running window
        /// through the type.
        /// </summary>
        public static MainWindow MW;

        /// <summary>
        /// WebClient for the new launcher archive; DownloadNewLauncher creates it and
        /// Download_Completed disposes it.
        /// </summary>
        private WebClient client;
        /// <summary>
        /// True while the background video is downloading; CheckVideo skips both a second download
        /// and the hash check while it is set.
        /// </summary>
        private bool downloadVideo;
        /// <summary>
        /// Set in Window_Loaded; ChangeLanguage does nothing until it is true.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Title text and image file name of the five news items, filled by LoadNewsXml at indexes
        /// 0 to 4.
        /// </summary>
        private string[] dataInfo, dataImg;
        /// <summary>
        /// Set by ShowNews once images are assigned; SwitchingNews returns at once while it is
        /// false.
        /// </summary>
        private bool newsReady;
        /// <summary>
        /// Set when the auto-switch loop starts, so repeated ShowNews calls after a language change
        /// do not start a second loop.
        /// </summary>
        private bool newsRun;
        /// <summary>
        /// Set while the mouse is over the news area; the auto-switch loop then skips its turn.
        /// </summary>
        private bool stopAutoAnimation;
        /// <summary>
        /// Child windows are built once here and reused: each open path calls Show on the same
        /// instance, and ChangeLanguage and LocationChanged update them.
        /// </summary>
        private readonly Login winLogin = new Login();
        private readonly Setting winSetting = new Setting();
        private readonly Verification winVerif = new Verification();
        private XmlReader xmlReader;
        /// <summary>
        /// One-based index (1 to 5) of the news item now on top; starts at 1 so the first image is
        /// shown without a fade.
        /// </summary>
        private int prevNews = 1;

        /// <summary>
        /// Runs before the window is loaded, so files removed here are gone before any update step
        /// can touch them.
        /// </summary>
        public MainWindow()
        {
            MW = this;
            InitializeComponent();

            // The old copy of the executable and the extracted new file are what
            // LauncherReplacement leaves behind; deleting them on start keeps the next self-update
            // from finding stale files.
            if (File.Exists(Data.PROCESS_LAUNCHER_OLD))
                Helper.DeleteFile(Data.PROCESS_LAUNCHER_OLD);
            if (File.Exists(Data.PROCESS_LAUNCHER))
                Helper.DeleteFile(Data.PROCESS_LAUNCHER);

            GameSetting.CreateConfig();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Must be set before ChangeLanguage, otherwise that call would return without updating
            // any controls.
            isLoaded = true;
            Data.LoadLang(); // Загрузка данных о текущей стране пользователя.
            ChangeLanguage(); // Меняем язык интерфейса согласно текущий страны пользователя.

            // Инициализация и загрузка основного видео фона.
            ThreadPool.QueueUserWorkItem(unused => { CheckVideo(); });

            // Проверка запущенных приложений на ПК пользователя.
            if (Data.SERVER_LAUNCHER == false)
                ChekOpenLauncherOrGame();

            // Считывание внутренней версии установленого лаунчера.
            Data.VER_LAUNCHER = Data.VerLauncher();

            // Выводим данные о версии лаунчера.
            TextVersion.Content = Data.PROCESS_LAUNCHER + " version: " + Data.VER_LAUNCHER;

            // Копирайт и название приложения.
            TextInfo.Content = "© Copyright 2021-" + DateTime.Now.Year + " Northbay Games";

            // Labels the build mode; when both test and admin flags are set, the first branch wins
            // and shows the combined label.
            if (Data.TEST_LAUNCHER && Data.ADMIN_LAUNCHER)
                TextLauncher.Content = "TEST-ADMIN";
            else if (Data.TEST_LAUNCHER)
                TextLauncher.Content = "TEST";
            else if (Data.ADMIN_LAUNCHER)
                TextLauncher.Content = "ADMIN";
            else if (Data.SERVER_LAUNCHER)
                TextLauncher.Content = "SERVER";

            // Стартуем загрузчик.
            CheckForUpdatesLauncher();
        }

        /// <summary>
        /// Ensures the background video exists with the expected hash, then plays it. Runs on a
        /// pool thread, so the video source is set through the dispatcher. The optional wait delays
        /// a recheck: 1000 ms after deleting a bad file, 100 ms after a finished download.
        /// </summary>
        private async void CheckVideo(int wait = 0)
        {
            await Task.Delay(wait);
            try
            {
                var dir = Data.CurrentDirectory("launcherlibs");
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                // Starts a download only when the file is missing and none is running; the flag is
                // set before the async start so an overlapping call does not start another.
                if (!File.Exists(dir + @"\" + Data.VIDEO_FILE) && !downloadVideo)
                {
                    downloadVideo = true;
                    WebClient wc = new WebClient();
                    wc.DownloadFileCompleted += Wc_DownloadVideoCompleted;
                    wc.DownloadFileAsync(new Uri(Data.NEW_LAUNCHER_URL + @"\" + Data.VIDEO_FILE),
                        dir + @"\" + Data.VIDEO_FILE);
                }
                // Skipped while a download runs; Wc_DownloadVideoCompleted clears the flag and
                // calls back here to hash the finished file.
                if (downloadVideo == false)
                {
                    var md5 = Md5Hash.GetMd5Hash(dir + @"\" + Data.VIDEO_FILE);
                    // A hash mismatch deletes the file and rechecks after a second; the recheck
                    // finds the file missing and downloads it again.
                    if (md5 != "461aa76c59c92cca3fc48f29f4dfeaa4")
                    {
                        if (Helper.DeleteFile(dir + @"\" + Data.VIDEO_FILE))
                            CheckVideo(1000);
                    }
                    else
                    {
                        // videoBg is a UI element, and this method runs on a pool thread, so the
                        // assignment is marshalled to the dispatcher.
                        Dispatcher.Invoke(() => { return videoBg.Source = new Uri(dir + @"\" + Data.VIDEO_FILE, UriKind.Absolute); });
                    }
                }
            }
            catch (Exception exception)
            {
                Log.WriteLog(exception.ToString());
            }
        }

        /// <summary>
        /// On error the flag stays true and nothing is retried, so the video is not rechecked until
        /// the next start.
        /// </summary>
        private void Wc_DownloadVideoCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.WriteLog(e.Error.ToString());
                return;
            }
            downloadVideo = false;
            CheckVideo(100);
        }

        #region Проверка запущенных приложений

        /// <summary>
        /// Scans the main window titles of all processes. A game window stops the update with a
        /// dialog, and a count above one for the launcher title means another launcher runs besides
        /// this one.
        /// </summary>
        private void ChekOpenLauncherOrGame()
        {
            Process[] processList = Process.GetProcesses();
            var n = 0;
            for (var i = 0; i < processList.Length; i++)
            {
                var str = processList[i].MainWindowTitle;
                // Processes without a window report an empty title, so they are skipped.
                if (str.Length > 0)
                {
                    if (str == Data.PROCESS_LAUNCHER)
                    {
                        n++;
                    }
                    else if (str == Data.PROCESS_GAME1 || str == Data.PROCESS_GAME2)
                    {
                        // Hides this window before the dialog so only the message is visible.
                        Opacity = 0;
                        if (Data.LANGUAGES_GAME == "rus")
                            MessageDialog.Display("Launcher", "Для обновления клиента игры, необходимо закрыть игру.", true);
                        else
                            MessageDialog.Display("Launcher", "To update the game client, you must close the game.", true);
                    }
                }
                // This check runs after every process. Example: when a second launcher window is
                // found, n becomes 2 and the dialog shows Error: 2.
                if (n > 1)
                {
                    Opacity = 0;
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Launcher", "Launcher уже запущен.\r\n\r\nError: " + n, true);
                    else
                        MessageDialog.Display("Launcher", "Launcher is already running.\r\n\r\nError: " + n, true);
                }
            }
        }

        #endregion

        #region Проверка новой версии лаунчера

        private async void CheckForUpdatesLauncher()
        {
            // First step of the update chain started from Window_Loaded.
            TextUpdaterStatus.Content = Data.LANGUAGES_GAME == "rus" ? "Проверка версии лаунчера..." : "Checking launcher version...";
            // Lets the dispatcher process pending work, such as drawing the status text, before
            // the synchronous network reads below.
            await Task.Delay(1);
            try
            {
                // Reads the version file from the server and takes three keys from it: the
                // launcher version, the client patch version and the server state.
                if (Helper.FileExistsUrl(Data.VER_URL))
                {
                    using WebClient client = new WebClient();
                    using var reader = new StreamReader(client.OpenRead(Data.VER_URL));
                    var ver = reader.ReadToEnd();
                    reader.Dispose();
                    client.Dispose();

                    // Получаем данные о версии обновления лаунчера, игры и статус сервера.
                    Data.SERVER_LAUNCHER_VERSION = IniFile.ReadUrl(ver, "UpdaterVersion");
                    Data.SERVER_CLIENT_VERSION = IniFile.ReadUrl(ver, "PatchFileVersion");
                    Data.SERVER_STATE = IniFile.ReadUrl(ver, "ServerState");

                    // A server state of 0 shows the maintenance notice and stops the chain here,
                    // except for admin and server builds, which go on to the version checks.
                    if (Data.SERVER_STATE == 0 && Data.ADMIN_LAUNCHER == false && Data.SERVER_LAUNCHER == false)
                    {
                        if (Data.LANGUAGES_GAME == "rus")
                            MessageDialog.Display("Внимание!", "На сервере игры проводятся технические работы.\r\nПодробнее в новостях сообщества игры." +
                                                               "\r\n\r\nMaintenance is being carried out\r\non the game server.\r\nRead more in the news of the game community.", true);
                        else
                            MessageDialog.Display("Warning!", "Maintenance is being carried out\r\non the game server." +
                                                              "\r\n\r\nRead more in the news of the game community.", true);
                    }
                    else if (Data.VER_LAUNCHER < Data.SERVER_LAUNCHER_VERSION && Data.SERVER_LAUNCHER == false)
                    {
                        // A server launcher version above the local one starts the self-update
                        // instead of the client check. Server builds never self-update.
                        if (Data.LANGUAGES_GAME == "rus")
                        {
                            TextUpdaterStatus.Content = "Загрузка нового лаунчера...";
                            MessageDialog.Display("Внимание!", "Обнаружена новая версия лаунчера.\r\nLauncher будет автоматически обновлен и перезапущен." +
                                                               "\r\n\r\nA new version of the launcher has been detected.\r\nLauncher will be automatically\r\nupdated and restarted.", false);
                        }
                        else
                        {
                            TextUpdaterStatus.Content = "Loading new launcher...";
                            MessageDialog.Display("Warning!",
                                "A new version of the launcher has been detected." +
                                "\r\n\r\nLauncher will be automatically\r\nupdated and restarted.", false);
                        }
                        DownloadNewLauncher();
                    }
                    else
                    {
                        // Only this branch continues to the game file check; every other branch
                        // ends with a dialog.
                        CheckForUpdatesClient();
                    }
                }
                else
                {
                    // Reached when the version file cannot be found at its URL; the error code
                    // shown is the name of that file.
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Невозможно получить данные версии клиента." +
                                                        "\r\nПроверьте наличие интернет соединения." +
                                                        "\r\n\r\nError: " + Data.FILE_UPDATE_VERSION, true);
                    else
                        MessageDialog.Display("Error", "Unable to get client version data." +
                                                       "\r\nCheck for internet connection." +
                                                       "\r\n\r\nError: " + Data.FILE_UPDATE_VERSION, true);
                }
            }
            catch (Exception e)
            {
                // Network or parse failures end the chain here; the full exception goes to the log
                // and the dialog shows only a short message.
                Log.WriteLog(e.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", "Не удалось установить соединение с сервером." +
                                                    "\r\nПрочтите новости в сообществе игры." +
                                                    "\r\n\r\nError: " + Data.FILE_UPDATE_VERSION, true);
                else
                    MessageDialog.Display("Error", "Failed to establish a connection to the server." +
                                                   "\r\nRead the news in the game community." +
                                                   "\r\n\r\nError: " + Data.FILE_UPDATE_VERSION, true);
            }
        }

        private void DownloadNewLauncher()
        {
            try
            {
                if (Data.LANGUAGES_GAME == "rus")
                    TextUpdaterStatus.Content = "Загрузка нового лаунчера: " + Data.PROCESS_LAUNCHER + " (0/1)";
                else
                    TextUpdaterStatus.Content = "Downloading a new launcher: " + Data.PROCESS_LAUNCHER + " (0/1)";

                // The archive URL is the new-launcher base URL followed by the archive name, and
                // the same name is used as the local target in the working directory.
                string updaterFiles = Data.NEW_LAUNCHER_URL + Data.LAUNCHER_PATCH;
                if (Helper.FileExistsUrl(updaterFiles))
                {
                    // Kept in a field so Download_Completed can dispose it; progress and
                    // completion events drive the rest of the self-update.
                    client = new WebClient();
                    client.DownloadProgressChanged += Download_ProgressChanged;
                    client.DownloadFileCompleted += Download_Completed;
                    client.DownloadFileAsync(new Uri(updaterFiles), Data.LAUNCHER_PATCH);
                }
                else
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Невозможно загрузить новый лаунчер." +
                                                        "\r\nОбратитесь в службу поддержки." +
                                                        "\r\n\r\nError: NewLauncher", true);
                    else
                        MessageDialog.Display("Error", "Unable to download new launcher." +
                                                       "\r\nContact Support." +
                                                       "\r\n\r\nError: NewLauncher", true);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(e.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", "Не удалось загрузить новый лаунчер.", true);
                else
                    MessageDialog.Display("Error", "Failed to load new launcher.", true);
            }
        }

        private void Download_ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // The WebClient raises this with the percent already computed, 0 to 100, which fits
            // the progress bar directly.
            UpdaterProgressBar.Value = e.ProgressPercentage;
            if (Data.LANGUAGES_GAME == "rus")
                TextUpdaterStatus.Content = "Загрузка нового лаунчера: " + Data.PROCESS_LAUNCHER + " (0/1) - " + e.ProgressPercentage + "%";
            else
                TextUpdaterStatus.Content = "Downloading a new launcher: " + Data.PROCESS_LAUNCHER + " (0/1) - " + e.ProgressPercentage + "%";
        }

        /// <summary>
        /// Checks the downloaded archive, extracts it next to the launcher and calls
        /// LauncherReplacement. A missing file or one under 1 MB stops the update with a dialog.
        /// </summary>
        private async void Download_Completed(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                client.Dispose();
                // The error in the event args is not read; a missing file is the only sign of a
                // failed download checked here.
                if (File.Exists(Data.LAUNCHER_PATCH) == false)
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Не удалось загрузить новый лаунчер." +
                                                        "\r\n\r\nError: NewLauncher", true);
                    else
                        MessageDialog.Display("Error", "Failed to load new launcher." +
                                                       "\r\n\r\nError: NewLauncher", true);
                }
                else
                {
                    FileInfo fi = new FileInfo(Data.LAUNCHER_PATCH);
                    // Integer division gives whole megabytes. Example: 921,600 bytes gives 900
                    // then 0, so it is rejected; 1,048,576 bytes gives exactly 1 and passes.
                    long fs = fi.Length / 1024 / 1024;
                    if (fs < 1)
                    {
                        UpdaterProgressBar.Value = 0;
                        // The small file is deleted, so a later attempt starts from a fresh
                        // download.
                        Helper.DeleteFile(Data.LAUNCHER_PATCH);
                        if (Data.LANGUAGES_GAME == "rus")
                        {
                            TextUpdaterStatus.Content = "Ошибка загрузки нового лаунчера";
                            MessageDialog.Display("Ошибка", "Не удалось загрузить новый лаунчер." +
                                                            "\r\n\r\nError: Length " + Data.PROCESS_LAUNCHER + " " + fs, true);
                        }
                        else
                        {
                            TextUpdaterStatus.Content = "Error loading new launcher";
                            MessageDialog.Display("Error", "Failed to load new launcher." +
                                                           "\r\n\r\nError: Length " + Data.PROCESS_LAUNCHER + " " + fs, true);
                        }
                    }
                    else
                    {
                        if (Data.LANGUAGES_GAME == "rus")
                            TextUpdaterStatus.Content = "Загрузка нового лаунчера: " + Data.PROCESS_LAUNCHER + " (1/1)";
                        else
                            TextUpdaterStatus.Content = "Downloading a new launcher: " + Data.PROCESS_LAUNCHER + " (1/1)";
                        // Extracts into the working directory; the archive is expected to contain
                        // the new launcher as a file named PROCESS_LAUNCHER without the .exe
                        // extension, which LauncherReplacement renames.
                        ZipFile.ExtractToDirectory(Data.LAUNCHER_PATCH, Environment.CurrentDirectory + @"\");
                        // Short pauses between extraction, deletion and replacement give file
                        // handles time to be released before the next file operation.
                        await Task.Delay(1000);
                        Helper.DeleteFile(Data.LAUNCHER_PATCH);
                        await Task.Delay(300);
                        LauncherReplacement();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.WriteLog(exception.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", "Не удалось обновить " + Data.PROCESS_LAUNCHER + "." +
                                                    "\r\n\r\n" + exception.Message, true);
                else
                    MessageDialog.Display("Error", "Failed to update " + Data.PROCESS_LAUNCHER + "." +
                                                   "\r\n\r\n" + exception.Message, true);
            }
        }

        /// <summary>
        /// Swaps executables in three steps: move the current .exe to the old name, rename the
        /// extracted file to the .exe name, then start it and close this launcher. Each missing
        /// file shows a dialog, but the later steps still run.
        /// </summary>
        private async void LauncherReplacement()
        {
            try
            {
                TextUpdaterStatus.Content = Data.LANGUAGES_GAME == "rus" ? "Обновление лаунчера..." : "Launcher update...";
                // Moving the current .exe away frees its name for the new file; the moved copy is
                // deleted by the constructor on the next start.
                if (File.Exists(Data.PROCESS_LAUNCHER + ".exe"))
                {
                    File.Move(Data.PROCESS_LAUNCHER + ".exe", Data.PROCESS_LAUNCHER_OLD);
                }
                else
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Не удалось найти " + Data.PROCESS_LAUNCHER + ".exe." +
                                                        "\r\n\r\nError: " + Data.PROCESS_LAUNCHER + ".exe", true);
                    else
                        MessageDialog.Display("Error", "Could not find " + Data.PROCESS_LAUNCHER + ".exe." +
                                                       "\r\n\r\nError: " + Data.PROCESS_LAUNCHER + ".exe", true);
                }

                await Task.Delay(300);
                // The extracted file has no extension; giving it the .exe name makes it the
                // launcher that starts next time.
                if (File.Exists(Data.PROCESS_LAUNCHER))
                {
                    File.Move(Data.PROCESS_LAUNCHER, Data.PROCESS_LAUNCHER + ".exe");
                }
                else
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Не удалось найти " + Data.PROCESS_LAUNCHER + "." +
                                                        "\r\n\r\nError: " + Data.PROCESS_LAUNCHER, true);
                    else
                        MessageDialog.Display("Error", "Could not find " + Data.PROCESS_LAUNCHER + "." +
                                                       "\r\n\r\nError: " + Data.PROCESS_LAUNCHER, true);
                }

                await Task.Delay(300);
                if (File.Exists(Data.PROCESS_LAUNCHER + ".exe"))
                {
                    // The new instance is started before this one closes; CloseLauncher only
                    // restores the old copy if the .exe name is free.
                    Process.Start(Data.PROCESS_LAUNCHER + ".exe");
                    CloseLauncher();
                }
                else
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Не удалось запустить новый лаунчер." +
                                                        "\r\n\r\nError: " + Data.PROCESS_LAUNCHER + ".exe", true);
                    else
                        MessageDialog.Display("Error", "Failed to launch new launcher." +
                                                       "\r\n\r\nError: " + Data.PROCESS_LAUNCHER + ".exe", true);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog(e.ToString());
                // Restores the old executable, overwriting the .exe name, and then retries the
                // whole swap after two seconds. The retry repeats for as long as the swap keeps
                // throwing.
                if (File.Exists(Data.PROCESS_LAUNCHER_OLD)) File.Move(Data.PROCESS_LAUNCHER_OLD, Data.PROCESS_LAUNCHER + ".exe", true);
                await Task.Delay(2000);
                LauncherReplacement();
            }
        }

        #endregion

        #region Проверка новой версии клиента

        private async void CheckForUpdatesClient()
        {
            TextUpdaterStatus.Content = Data.LANGUAGES_GAME == "rus" ? "Проверка файлов игры..." : "Checking game files...";
            // Leaves the status text visible for a second before Client.Check runs.
            await Task.Delay(1000);
            Client.Check();
        }

        /// <summary>
        /// Reads the local client version from the version ini file and compares it with the server
        /// value read in CheckForUpdatesLauncher. Any difference starts Updater.UpdateClient on a
        /// pool thread; a match goes to CanStartGame.
        /// </summary>
        public async void CheckVersionClient()
        {
            // Play and Pause are hidden while checking; every UI change here goes through the
            // dispatcher, so a non-UI thread can call this method.
            Dispatcher.Invoke(() => { return BtnPlay.Visibility = Visibility.Hidden; });
            Dispatcher.Invoke(() => { return BtnPause.Visibility = Visibility.Hidden; });
            ProcessTxt(Data.LANGUAGES_GAME == "rus" ? "Проверка обновлений..." : "Checking for updates...");
            await Task.Delay(1000);

            // Считываем локальную версию клиента.

            if (File.Exists(Data.FILE_VERSION))
            {
                var iniVer = new IniFile(Data.FILE_VERSION);
                // TryParse writes straight into the shared field; on failure it holds 0, the
                // dialog is shown and the comparison below still runs with 0.
                if (int.TryParse(iniVer.Read("CurrentVersion", "Version"), out Data.LOCAL_CLIENT_VERSION) == false)
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Невозможно инициализировать Launcher." +
                                                        "\r\nОбратитесь в службу поддержки." +
                                                        "\r\n\r\nError: " + Data.FILE_VERSION, true);
                    else
                        MessageDialog.Display("Error", "Unable to initialize Launcher." +
                                                       "\r\nContact Support." +
                                                       "\r\n\r\nError: " + Data.FILE_VERSION, true);
                }
            }
            else
            {
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", "Не найден файл " + Data.FILE_VERSION + "." +
                                                    "\r\nПерезапустите " + Data.PROCESS_LAUNCHER + ".", true);
                else
                    MessageDialog.Display("Error", "File not found " + Data.FILE_VERSION + "." +
                                                   "\r\nRestart " + Data.PROCESS_LAUNCHER + ".", true);
            }

            Dispatcher.Invoke(() => { return TextGameVersion.Content = "Game version: " + Data.LOCAL_CLIENT_VERSION; });

            // Сравнение локальной версии с версией на сервере.
            if (Data.LOCAL_CLIENT_VERSION != Data.SERVER_CLIENT_VERSION)
            {
                // The comparison is != and not <, so a local version above the server one also
                // triggers an update.
                ThreadPool.QueueUserWorkItem(unused => { Updater.UpdateClient(); });
            }
            else
            {
                CanStartGame();
            }
        }

        public async void NoCanStartGame()
        {
            // The one-millisecond wait returns control to the caller first, so StartGame goes on
            // to OpenLoginPanel before these controls change.
            await Task.Delay(1);
            Dispatcher.Invoke(() => { return ButtonStartDisabled.Visibility = Visibility.Visible; });
            Dispatcher.Invoke(() => { return ButtonStart.Visibility = Visibility.Hidden; });
            Dispatcher.Invoke(() => { return ButtonVerificationOffRus.Visibility = Visibility.Visible; });
            Dispatcher.Invoke(() => { return ButtonVerificationRus.Visibility = Visibility.Hidden; });
            Dispatcher.Invoke(() => { return ButtonVerificationOffEng.Visibility = Visibility.Visible; });
            Dispatcher.Invoke(() => { return ButtonVerificationEng.Visibility = Visibility.Hidden; });
        }

        /// <summary>
        /// Marks the client ready and shows the Start and verification buttons, unless files are
        /// still loading or a child panel is open.
        /// </summary>
        public void CanStartGame()
        {
            Data.IS_READY = true;
            // IS_READY is set before this early return, so the settings panel can open even while
            // files are loading.
            if (Data.IS_LOAD_FILES) return;

            // Если обнаружены панели с возможностью не готовности, то не отображать кнопку START.
            if (Data.IS_LOGIN_PANEL_OPEN || Data.IS_SETTING_PANEL_OPEN || Data.IS_VERIF_PANEL_OPEN)
            {
                // With a panel open the buttons stay disabled and only the status text changes;
                // the verification panel gets its own message.
                if (Data.IS_VERIF_PANEL_OPEN)
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        ProcessTxt("Идет проверка файлов игры.");
                    else
                        ProcessTxt("The game files are being checked.");
                }
                else
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        ProcessTxt("Обновление не требуется. Нажмите кнопку START.");
                    else
                        ProcessTxt("No update required. Press the START button.");
                }
            }
            else
            {
                // Each enabled button is shown and its disabled twin hidden, the reverse of
                // NoCanStartGame.
                Dispatcher.Invoke(() => { return ButtonStartDisabled.Visibility = Visibility.Hidden; });
                Dispatcher.Invoke(() => { return ButtonStart.Visibility = Visibility.Visible; });
                Dispatcher.Invoke(() => { return ButtonVerificationOffRus.Visibility = Visibility.Hidden; });
                Dispatcher.Invoke(() => { return ButtonVerificationRus.Visibility = Visibility.Visible; });
                Dispatcher.Invoke(() => { return ButtonVerificationOffEng.Visibility = Visibility.Hidden; });
                Dispatcher.Invoke(() => { return ButtonVerificationEng.Visibility = Visibility.Visible; });
                // Runs the redistributable checker each time the buttons are enabled, before the
                // status text is updated.
                InstallRedist();
                if (Data.LANGUAGES_GAME == "rus")
                    ProcessTxt("Обновление не требуется. Нажмите кнопку START.");
                else
                    ProcessTxt("No update required. Press the START button.");
            }
        }

        private void InstallRedist()
        {
            try
            {
                // The checker is started only if the Bin64\Redist folder exists under the current
                // directory; a failure to start is only logged.
                var runFile = Data.CurrentDirectory(@"Bin64\Redist");
                if (Directory.Exists(runFile)) Process.Start(runFile + @"\RedistChecker_64bit.exe");
            }
            catch (Exception e)
            {
                Log.WriteLog(e.ToString());
            }
        }

        #endregion

        private void Mainwin_LocationChanged(object sender, EventArgs e)
        {
            // Keeps the child windows at fixed offsets from the main window. Example: main at Top
            // 100, Left 50 puts login and settings at 298, 288 and verification at 321, 406.
            winLogin.Top = Top + 198;
            winLogin.Left = Left + 238;
            winSetting.Top = Top + 198;
            winSetting.Left = Left + 238;
            winVerif.Top = Top + 221;
            winVerif.Left = Left + 356;
        }

        /// <summary>
        /// The Process* helpers below let updater code on other threads change controls; each call
        /// runs synchronously on the UI thread through Dispatcher.Invoke.
        /// </summary>
        public void ProcessEff(double data)
        {
            Dispatcher.Invoke(() => { return UpdaterProgressBar.Value = data; });
        }

        public void ProcessTxt(string txt)
        {
            Dispatcher.Invoke(() => { return TextUpdaterStatus.Content = txt; });
        }

        public void ProcessVer(string txt)
        {
            Dispatcher.Invoke(() => { return TextGameVersion.Content = txt; });
        }

        public void ProcessPauseVisible()
        {
            Dispatcher.Invoke(() => { return BtnPause.Visibility = Visibility.Visible; });
        }

        public void ProcessPauseVisibleHidden()
        {
            Dispatcher.Invoke(() => { return BtnPlay.Visibility = Visibility.Hidden; });
            Dispatcher.Invoke(() => { return BtnPause.Visibility = Visibility.Hidden; });
        }

        public void ProcessVerificationOn()
        {
            Dispatcher.Invoke(() => { return ButtonVerificationOffRus.Visibility = Visibility.Hidden; });
            Dispatcher.Invoke(() => { return ButtonVerificationRus.Visibility = Visibility.Visible; });
            Dispatcher.Invoke(() => { return ButtonVerificationOffEng.Visibility = Visibility.Hidden; });
            Dispatcher.Invoke(() => { return ButtonVerificationEng.Visibility = Visibility.Visible; });
        }

        /// <summary>
        /// Refuses to close while game files are being updated; otherwise it restores the old
        /// executable if the .exe name is free and closes every window of the application.
        /// </summary>
        public void CloseLauncher()
        {
            if (Data.IS_LAUNCHER_UPDATE_FILES)
            {
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Внимание!", "Невозможно закрыть Launcher.\r\nИдет обновление файлов игры.", false);
                else
                    MessageDialog.Display("Warning!", "Unable to close Launcher.\r\nThe game files are being updated.", false);
            }
            else
            {
                // Covers the case where the swap moved the .exe away but never put a new one in
                // its place, so the next start still finds an executable.
                if (File.Exists(Data.PROCESS_LAUNCHER_OLD) && File.Exists(Data.PROCESS_LAUNCHER + ".exe") == false)
                    File.Move(Data.PROCESS_LAUNCHER_OLD, Data.PROCESS_LAUNCHER + ".exe");

                // Closing all windows, including the hidden child windows, ends the application.
                foreach (Window window in Application.Current.Windows) window.Close();
            }
        }

        private void Drag_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Exit(object sender, RoutedEventArgs e)
        {
            CloseLauncher();
        }

        private void MinimazeLauncher(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void StartGame(object sender, RoutedEventArgs e)
        {
            // Disables Start first, so a second click cannot reach OpenLoginPanel while the login
            // flow runs.
            NoCanStartGame();
            OpenLoginPanel();
        }

        private void Registration(object sender, EventArgs e)
        {
            if (Data.LANGUAGES_GAME == "rus") OpenBrowser(@"https://game-portal.example/?registration=open");
            else OpenBrowser(@"https://game-portal.example/en/?registration=open");
        }

        private void Site(object sender, EventArgs e)
        {
            if (Data.LANGUAGES_GAME == "rus") OpenBrowser(@"https://game-portal.example/");
            else OpenBrowser(@"https://game-portal.example/en/");
        }

        private void News(object sender, EventArgs e)
        {
            if (Data.LANGUAGES_GAME == "rus") OpenBrowser(@"https://game-portal.example/news");
            else OpenBrowser(@"https://game-portal.example/en/news");
        }

        private void Support(object sender, EventArgs e)
        {
            if (Data.LANGUAGES_GAME == "rus") OpenBrowser(@"https://game-portal.example/?support=open");
            else OpenBrowser(@"https://game-portal.example/en/?support=open");
        }

        private void VK(object sender, RoutedEventArgs e)
        {
            if (Data.LANGUAGES_GAME == "rus") OpenBrowser(@"https://vk.com/gameportal");
            else OpenBrowser(@"https://www.facebook.com/groups/gameportal");
        }

        private void ButtonMMOTOP_Click(object sender, RoutedEventArgs e)
        {
            OpenBrowser(@"https://all.mmotop.ru/servers/35529");
        }

        /// <summary>
        /// Opens a URL with the system handler. When Process.Start cannot open a URL directly, it
        /// falls back to a platform command and shows a dialog on other platforms.
        /// </summary>
        private void OpenBrowser(string url)
        {
            try
            {
                // Process.Start with a URL throws when shell execution is off, as it is by default
                // on .NET Core; the catch then uses the platform command.
                Process.Start(url);
            }
            catch
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // cmd treats & as a command separator, so it is escaped. Example: a?x=1&y=2
                    // becomes a?x=1^&y=2 and reaches start as one argument.
                    url = url.Replace("&", "^&");
                    Process.Start(new ProcessStartInfo("cmd", $"/c start {url}")
                    {
                        CreateNoWindow = true
                    });
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Process.Start("xdg-open", url);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    Process.Start("open", url);
                }
                else
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Невозможно открыть браузер.", true);
                    else
                        MessageDialog.Display("Error", "Unable to open browser.", true);
                }
            }
        }

        private void Setting(object sender, EventArgs e)
        {
            // Settings are blocked until CanStartGame has set IS_READY.
            if (!Data.IS_READY)
            {
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Внимание!", "Невозможно открыть настройки.\r\nИдет обновление файлов игры.", false);
                else
                    MessageDialog.Display("Warning!", "Unable to open settings.\r\nThe game files are being updated.", false);
            }
            else if (Data.IS_SETTING_PANEL_OPEN == false)
            {
                // Start is disabled while the settings panel is open; CanStartGame keeps it
                // disabled while the panel flag stays set.
                NoCanStartGame();
                Data.IS_SETTING_PANEL_OPEN = true;
                winSetting.ShowInTaskbar = false;
                winSetting.Owner = this;
                winSetting.Show();
                // Position is updated after Show, since the panel is placed relative to the main
                // window.
                winSetting.UpdatePosition();
            }
        }

        public void OpenLoginPanel()
        {
            // Opens login only when no login is in progress and neither login nor verification is
            // open, so repeated Start clicks reuse the one window.
            if (Data.IS_LOGING == false && Data.IS_LOGIN_PANEL_OPEN == false && Data.IS_VERIF_PANEL_OPEN == false)
            {
                winLogin.ShowInTaskbar = false;
                winLogin.Owner = this;
                winLogin.Show();
                winLogin.UpdatePosition();
            }
        }

        private void ButtonPause_Click(object sender, EventArgs e)
        {
            // The updater reads this shared flag; only the button state changes here.
            Data.PAUSE = true;
            BtnPlay.Visibility = Visibility.Visible;
            BtnPause.Visibility = Visibility.Hidden;
        }

        private void ButtonPlay_Click(object sender, EventArgs e)
        {
            BtnPlay.Visibility = Visibility.Hidden;
            BtnPause.Visibility = Visibility.Visible;
            // Resumes a running client load by clearing the pause flag; if no load is running, the
            // whole client check starts again.
            if (Data.PROCESS_LOAD_CLIENT)
                Data.PAUSE = false;
            else
                CheckForUpdatesClient();
        }

        private void VideoBg_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinding at the end loops the background video.
            videoBg.Position = TimeSpan.FromMilliseconds(0);
        }

        private void ButtonVerifecation_Click(object sender, RoutedEventArgs e)
        {
            ClientVerifecation();
        }

        private void ClientVerifecation()
        {
            if (Data.IS_VERIF_PANEL_OPEN == false)
            {
                // Test builds block verification unless the admin flag is also set.
                if (Data.TEST_LAUNCHER && !Data.ADMIN_LAUNCHER)
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "В тестовом режиме проверка файлов игры не работает.", false);
                    else
                        MessageDialog.Display("Error", "In test mode, verification of game files does not work.", false);
                    return;
                }

                // The flag is set before Show, so CanStartGame and OpenLoginPanel already see the
                // panel as open.
                Data.IS_VERIF_PANEL_OPEN = true;
                winVerif.ShowInTaskbar = false;
                winVerif.Owner = this;
                winVerif.Show();
                winVerif.UpdatePosition();
            }
        }

        private void ButtonRus_Click(object sender, RoutedEventArgs e)
        {
            // Returns early when the language is already selected, so ChangeLanguage and its
            // config write are skipped.
            if (Data.LANGUAGES_GAME == "rus") return;
            Data.LANGUAGES_GAME = "rus";
            ChangeLanguage();
        }

        private void ButtonEng_Click(object sender, RoutedEventArgs e)
        {
            if (Data.LANGUAGES_GAME == "eng") return;
            Data.LANGUAGES_GAME = "eng";
            ChangeLanguage();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Any content other than RU maps to eng.
            var content = ((RadioButton)sender).Content.ToString();
            content = (content == "RU") ? "rus" : "eng";
            if (content == Data.LANGUAGES_GAME) return;
            Data.LANGUAGES_GAME = content;
            ChangeLanguage();
        }

        // Смена языка интерфейса лаунчера.
        public void ChangeLanguage()
        {
            // Does nothing before Window_Loaded, so radio button events raised while the window is
            // built do not touch unloaded controls or write settings.
            if (isLoaded)
            {
                if (Data.LANGUAGES_GAME == "rus")
                {
                    btnRU.IsChecked = true;
                    btnEN.IsChecked = false;
                    MenuRus.Visibility = Visibility.Visible;
                    MenuEng.Visibility = Visibility.Hidden;
                    MenuVerifRus.Visibility = Visibility.Visible;
                    MenuVerifEng.Visibility = Visibility.Hidden;
                    ButtonMMOTOP_RUS.Visibility = Visibility.Visible;
                    ButtonMMOTOP_ENG.Visibility = Visibility.Hidden;

                    // Only this one status message is translated in place; other status texts keep
                    // their language until the next update.
                    if (TextUpdaterStatus.Content.ToString() == "No update required. Press the START button.")
                        ProcessTxt("Обновление не требуется. Нажмите кнопку START.");
                }
                else
                {
                    btnRU.IsChecked = false;
                    btnEN.IsChecked = true;
                    MenuRus.Visibility = Visibility.Hidden;
                    MenuEng.Visibility = Visibility.Visible;
                    MenuVerifRus.Visibility = Visibility.Hidden;
                    MenuVerifEng.Visibility = Visibility.Visible;
                    ButtonMMOTOP_RUS.Visibility = Visibility.Hidden;
                    ButtonMMOTOP_ENG.Visibility = Visibility.Visible;

                    if (TextUpdaterStatus.Content.ToString() == "Обновление не требуется. Нажмите кнопку START.")
                        ProcessTxt("No update required. Press the START button.");
                }

                // News is reloaded in the new language on a pool thread; ShowNews then reuses the
                // running auto-switch loop.
                ThreadPool.QueueUserWorkItem(unused => { LoadNewsXml(); });

                // Only open child windows are told to switch language.
                if (Data.IS_SETTING_PANEL_OPEN == true) winSetting.ChangeLanguage();
                if (Data.IS_LOGIN_PANEL_OPEN == true) winLogin.ChangeLanguage();
                if (Data.IS_VERIF_PANEL_OPEN == true) winVerif.ChangeLanguage();

                // Saves the language choice and writes it into the game client's option file, so
                // both use the same language.
                Data.SaveLang();
                EditConfigFile();
            }
        }

        public void EditConfigFile()
        {
            try
            {
                // Если файл есть, то отредактировать значение языка игрового клиента в поддержку текущего языка приложения.
                if (File.Exists(Data.PRE_OPTION_FILE))
                {
                    // Reads the option file with the process's default encoding and writes it back
                    // with the same one.
                    XmlDocument preOp = new XmlDocument();
                    Encoding winWindowsEncoding = Encoding.Default;
                    using (StreamReader sr = new StreamReader(Data.PRE_OPTION_FILE, winWindowsEncoding))
                        preOp.Load(sr);

                    XmlElement xmlPreOp = preOp.DocumentElement;

                    // Only the first language element is changed; if the file has none, the index
                    // throws and the catch shows the error.
                    XmlNodeList xmlLanguage = xmlPreOp.SelectNodes("language");
                    xmlLanguage[0].Attributes["value"].Value = Data.LANGUAGES_GAME;

                    // The second argument false overwrites the file instead of appending.
                    using (TextWriter writer = new StreamWriter(Data.PRE_OPTION_FILE, false, winWindowsEncoding))
                        preOp.Save(writer);
                }
                // Если файла нет, то создать новый и добавить в папку документы.
                else
                {
                    // Если нет папки ICARUS? то создать.
                    if (!Directory.Exists(Data.MY_DOCUMENTS_FOLDER + @"\ICARUS")) Helper.AddDir(Data.MY_DOCUMENTS_FOLDER + @"\ICARUS");

                    // Если нет папки ICARUS\USER? то создать.
                    if (!Directory.Exists(Data.MY_DOCUMENTS_FOLDER + @"\ICARUS\USER")) Helper.AddDir(Data.MY_DOCUMENTS_FOLDER + @"\ICARUS\USER");

                    // Если нет папки ICARUS\USER\UserConfig? то создать.
                    if (!Directory.Exists(Data.MY_DOCUMENTS_FOLDER + @"\ICARUS\USER\UserConfig")) Helper.AddDir(Data.MY_DOCUMENTS_FOLDER + @"\ICARUS\USER\UserConfig");

                    // Запись с параметрами.
                    var text = "<?xml version=\"1.0\" encoding=\"euc-kr\"?>\r\n";
                    // New file with the current language and fixed default values for the other
                    // options; the three folders above are created first so the write does not
                    // fail for a missing path.
                    text += "<PreOption>\r\n";
                    text += "\t<language value=\"" + Data.LANGUAGES_GAME + "\"/>\r\n";
                    text += "\t<loginservergroup value=\"0\"/>\r\n";
                    text += "\t<ui_reset value=\"1\"/>\r\n";
                    text += "\t<playpromotion value=\"1\"/>\r\n";
                    text += "</PreOption>";
                    // Written with File.WriteAllText's default encoding, whatever the encoding
                    // named in the header.
                    File.WriteAllText(Data.PRE_OPTION_FILE, text);
                }
            }
            catch (Exception e)
            {
                // Failures are logged and shown, but the language change itself has already been
                // saved.
                Log.WriteLog(e.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", e.Message, false);
                else
                    MessageDialog.Display("Error", e.Message, false);
            }
        }

        /// <summary>
        /// Runs on a pool thread: reads the news XML for the current language and collects the info
        /// and img attributes of each news element. Only an exact attribute total leads to
        /// ShowNews; any other result shows the error panel.
        /// </summary>
        private void LoadNewsXml()
        {
            // New arrays on each call; a sixth news element would go past index 4, throw, and end
            // in the error panel.
            dataInfo = new string[5];
            dataImg = new string[5];
            var n = 0;
            int getAttributeCount = 0;

            try
            {
                // Registers code-page encodings, which .NET Core does not include by default, so
                // an XML file declaring a legacy encoding can be read.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // XmlReader.Create with a URL string fetches the document itself.
                xmlReader = Data.LANGUAGES_GAME == "rus" ? XmlReader.Create(Data.BANER_URL) : XmlReader.Create(Data.BANER_EN_URL);
                while (xmlReader.Read())
                {
                    // Adds up AttributeCount for every node read, not just news elements.
                    getAttributeCount = getAttributeCount + xmlReader.AttributeCount;
                    if (xmlReader.HasAttributes && xmlReader.Name == "news")
                    {
                        dataInfo[n] = xmlReader.GetAttribute("info");
                        dataImg[n] = xmlReader.GetAttribute("img");
                        n++;
                    }
                }
                xmlReader.Close();

                // The whole feed is accepted only when that total is exactly 12.
                if (getAttributeCount == 12)
                {
                    ShowNews();
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        return newsError.Content = Data.LANGUAGES_GAME == "rus" ? "Не удалось загрузить новости" : "Failed to load News";
                    });
                    Dispatcher.Invoke(() => { return errorPanel.Visibility = Visibility.Visible; });
                }
            }
            catch (Exception exception)
            {
                Dispatcher.Invoke(() =>
                {
                    return newsError.Content = Data.LANGUAGES_GAME == "rus" ? "Не удалось загрузить новости" : "Failed to load News";
                });
                Dispatcher.Invoke(() => { return errorPanel.Visibility = Visibility.Visible; });
                Log.WriteLog(exception.ToString());
            }
        }

        private void ShowNews()
        {
            // The ?1 query and IgnoreImageCache make WPF fetch each banner again instead of
            // reusing a cached image.
            Dispatcher.Invoke(() => { return img1.Source = new BitmapImage(new Uri(Data.BANER_IMG_URL + dataImg[0] + @"?1", UriKind.Absolute)){CreateOptions = BitmapCreateOptions.IgnoreImageCache}; });
            Dispatcher.Invoke(() => { return img2.Source = new BitmapImage(new Uri(Data.BANER_IMG_URL + dataImg[1] + @"?1", UriKind.Absolute)){CreateOptions = BitmapCreateOptions.IgnoreImageCache}; });
            Dispatcher.Invoke(() => { return img3.Source = new BitmapImage(new Uri(Data.BANER_IMG_URL + dataImg[2] + @"?1", UriKind.Absolute)){CreateOptions = BitmapCreateOptions.IgnoreImageCache}; });
            Dispatcher.Invoke(() => { return img4.Source = new BitmapImage(new Uri(Data.BANER_IMG_URL + dataImg[3] + @"?1", UriKind.Absolute)){CreateOptions = BitmapCreateOptions.IgnoreImageCache}; });
            Dispatcher.Invoke(() => { return img5.Source = new BitmapImage(new Uri(Data.BANER_IMG_URL + dataImg[4] + @"?1", UriKind.Absolute)){CreateOptions = BitmapCreateOptions.IgnoreImageCache}; });
            // Set before the first SwitchingNews call, which would otherwise return without doing
            // anything.
            newsReady = true;
            // Shows the current item again; on the first load prevNews is 1, so this takes the
            // no-fade branch.
            Dispatcher.Invoke(() => SwitchingNews(prevNews));
            // Called from a pool thread; the loop touches controls only through the dispatcher.
            if (newsRun == false) AutoSwitchingNews();
        }

        /// <summary>
        /// Endless loop: every five seconds it checks the radio button of the next item, and that
        /// button's Checked event runs the fade through NewsRadioButton_Checked. Each call ends by
        /// calling itself again after the delay, so the stack does not grow.
        /// </summary>
        private async void AutoSwitchingNews()
        {
            newsRun = true;
            // The delay comes first, so the first switch happens five seconds after the loop
            // starts.
            await Task.Delay(5000);
            try
            {
                // While the mouse is over the news area, each turn waits five more seconds and
                // does nothing.
                if (stopAutoAnimation)
                {
                    AutoSwitchingNews();
                    return;
                }

                // Wraps after the last item. Example: prevNews 5 gives 6, which becomes 1.
                var next = prevNews + 1;
                if (next > 5) next = 1;

                switch (next)
                {
                    case 1:
                        Dispatcher.Invoke(() => { return btnImg1.IsChecked = true; });
                        break;
                    case 2:
                        Dispatcher.Invoke(() => { return btnImg2.IsChecked = true; });
                        break;
                    case 3:
                        Dispatcher.Invoke(() => { return btnImg3.IsChecked = true; });
                        break;
                    case 4:
                        Dispatcher.Invoke(() => { return btnImg4.IsChecked = true; });
                        break;
                    case 5:
                        Dispatcher.Invoke(() => { return btnImg5.IsChecked = true; });
                        break;
                }
            }
            catch (Exception exception)
            {
                Log.WriteLog(exception.ToString());
            }

            // The next round also runs after an exception, so one failed switch does not stop the
            // carousel.
            AutoSwitchingNews();
        }

        /// <summary>
        /// Fades the chosen news image in over the previous one and shows its title. The index is
        /// one-based and must be 1 to 5; the title lookup uses curentNews - 1.
        /// </summary>
        private async void SwitchingNews(int curentNews)
        {
            // Button clicks before ShowNews has run are ignored.
            if (newsReady == false) return;
            try
            {
                if (btnImg.Visibility == Visibility.Hidden)
                    Dispatcher.Invoke(() => { return btnImg.Visibility = Visibility.Visible; });

                if (newsInfo.Visibility == Visibility.Visible)
                    Dispatcher.Invoke(() => { return newsInfo.Visibility = Visibility.Hidden; });
                // Example: item 3 shows dataInfo[2].
                Dispatcher.Invoke(() => { return newsTitle.Content = dataInfo[curentNews - 1]; });

                // A click on the item already shown skips the fade and only makes sure it is
                // visible.
                if (prevNews != curentNews)
                {
                    // All z-indexes are reset to 0 so only the new image sits on top at 1 while it
                    // fades in.
                    Panel.SetZIndex(image1, 0);
                    Panel.SetZIndex(image2, 0);
                    Panel.SetZIndex(image3, 0);
                    Panel.SetZIndex(image4, 0);
                    Panel.SetZIndex(image5, 0);
                    switch (curentNews)
                    {
                        case 1:
                            Panel.SetZIndex(image1, 1);
                            break;
                        case 2:
                            Panel.SetZIndex(image2, 1);
                            break;
                        case 3:
                            Panel.SetZIndex(image3, 1);
                            break;
                        case 4:
                            Panel.SetZIndex(image4, 1);
                            break;
                        case 5:
                            Panel.SetZIndex(image5, 1);
                            break;
                    }

                    // Runs 51 steps (0 to 50), each about 10 ms after the previous, adding 0.02
                    // each time: from 0 the opacity reaches 1.02 after roughly half a second.
                    for (var anime = 0; anime <= 50; anime++)
                    {
                        await Task.Delay(10);
                        switch (curentNews)
                        {
                            case 1:
                                image1.Opacity += 0.02;
                                break;
                            case 2:
                                image2.Opacity += 0.02;
                                break;
                            case 3:
                                image3.Opacity += 0.02;
                                break;
                            case 4:
                                image4.Opacity += 0.02;
                                break;
                            case 5:
                                image5.Opacity += 0.02;
                                break;
                        }

                        // The text panel hidden above comes back at step 20, about 0.2 s into the
                        // fade.
                        if (anime == 20)
                            newsInfo.Visibility = Visibility.Visible;
                    }

                    // Once the new image covers it, the old one is set to 0 so it can fade in
                    // again when it is next chosen.
                    switch (prevNews)
                    {
                        case 1:
                            image1.Opacity = 0.0;
                            break;
                        case 2:
                            image2.Opacity = 0.0;
                            break;
                        case 3:
                            image3.Opacity = 0.0;
                            break;
                        case 4:
                            image4.Opacity = 0.0;
                            break;
                        case 5:
                            image5.Opacity = 0.0;
                            break;
                    }

                    // Saved only after the fade; both the next auto-switch and the next same-item
                    // check use it.
                    prevNews = curentNews;
                }
                else
                {
                    // This branch always sets image1, not the image of curentNews; on first load
                    // that is item 1.
                    Dispatcher.Invoke(() => { return image1.Opacity = 1; });
                }

                // Shows the text again if it is still hidden at the end.
                if (newsInfo.Visibility == Visibility.Hidden)
                    Dispatcher.Invoke(() => { return newsInfo.Visibility = Visibility.Visible; });
            }
            catch (Exception exception)
            {
                Log.WriteLog(exception.ToString());
            }
        }

        private void NewsRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            var radioButton = (RadioButton)sender;
            // The control name picks the item index; names not listed are ignored.
            switch (radioButton.Name)
            {
                case "btnImg1":
                    SwitchingNews(1);
                    break;
                case "btnImg2":
                    SwitchingNews(2);
                    break;
                case "btnImg3":
                    SwitchingNews(3);
                    break;
                case "btnImg4":
                    SwitchingNews(4);
                    break;
                case "btnImg5":
                    SwitchingNews(5);
                    break;
            }
        }

        private void IsMouseEnter(object sender, MouseEventArgs e)
        {
            // Pauses auto-switching while the pointer is over the news area; manual clicks still
            // work.
            stopAutoAnimation = true;
        }
        private void IsMouseLeave(object sender, MouseEventArgs e)
        {
            // Resumes auto-switching; the next switch comes at the loop's next five-second turn.
            stopAutoAnimation = false;
        }
    }
}
