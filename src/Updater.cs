/*
 * Brings the local game client up to the server version by downloading each numbered patch archive
 * in turn, checking it against an MD5 list read from patch_hash.ini, and extracting it into the
 * working directory. If an archive places a temp folder, that folder's contents are handed to
 * SahData.PatchFiles, and each applied patch bumps and saves the local version. The static
 * counters are shared with the download progress handler to build the status text. A hash mismatch
 * stops the loop and makes UpdateClient start itself again, which resumes from the first patch not
 * yet applied.
 */
using Launcher.Start;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Launcher
{
    internal class Updater
    {
        /// <summary>
        /// Runs as async void, so callers cannot await it; progress and results reach the user only
        /// through MainWindow.MW and message dialogs.
        /// </summary>
        public static async void UpdateClient()
        {
            // Stays false if the hash list could not be read, which turns off the per-patch MD5
            // check further down.
            bool is_load_patch_hash = false;
            // Set when a downloaded patch fails its MD5 check; after the loop it triggers a full
            // restart of UpdateClient.
            bool error_load_patch = false;

            await Task.Delay(1);
            MainWindow.MW.ProcessEff(0);

            try
            {
                using WebClient _wc = new WebClient();

                using StreamReader hashReader = new StreamReader
                    (
                        _wc.OpenRead(Data.SERVER_PATH_FOLDER + "patch_hash.ini")
                    );
                string UrlHashFile = hashReader.ReadToEnd();

                // One slot per server version: slot i-1 holds the expected hash of patch i, which
                // matches the lookup Data.PATCH_HASH[updateNumber - 1] below.
                Data.PATCH_HASH = new string[Data.SERVER_CLIENT_VERSION];

                for (int i = 1; i <= Data.SERVER_CLIENT_VERSION; i++)
                {
                    // D4 zero-pads the number, so i = 7 reads the entry for ps0007.patch into slot
                    // 6.
                    Data.PATCH_HASH[i - 1] = IniFile.ReadUrlStrMD5(UrlHashFile, "ps" + i.ToString("D4") + ".patch");
                }

                _wc.Dispose();
                // Reached only when every hash was read without an exception.
                is_load_patch_hash = true;
            }
            catch (Exception err)
            {
                Log.WriteLog(err.ToString());

                // The warning dialog is suppressed when TEST_LAUNCHER is set; the update itself
                // goes on without hash checking either way.
                if (!Data.TEST_LAUNCHER)
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Не удалось загрузить Patch Hash.\r\nОбновление не пройдет проверку на наличие ошибок.\r\n\r\nError: patch_hash.ini", false);
                    else
                        MessageDialog.Display("Error", "Failed to load Patch Hash.\r\nThe update will not pass error checking.\r\n\r\nError: patch_hash.ini", false);
                }
            }

            // One client is reused for all patches, so the event handlers are attached once; it is
            // disposed on each exit path below.
            WebClient wc = new WebClient();
            wc.DownloadProgressChanged += Wc_DownloadProgressChanged;
            wc.DownloadFileCompleted += Wc_DownloadFileCompleted;

            // Example: local 5 and server 8 give newUpdateCount 3, and the loop fetches patches 6,
            // 7 and 8 while currentUpdate counts 1 to 3 for the progress text. currentUpdate is
            // reset only before the retry call below.
            newUpdateCount = Data.SERVER_CLIENT_VERSION - Data.LOCAL_CLIENT_VERSION;
            int updateNumber = Data.LOCAL_CLIENT_VERSION + 1;

            while (updateNumber <= Data.SERVER_CLIENT_VERSION)
            {
                currentUpdate++;
                bool patched = false;

                try
                {
                    string patchName = "ps" + updateNumber.ToString("D4") + ".patch";
                    string patchUrlPath = Data.SERVER_PATH_FOLDER + patchName;

                    // If the server does not report the patch, a dialog is shown and the loop
                    // moves on to the next number without bumping the local version.
                    if (Helper.FileExistsUrl(patchUrlPath))
                    {
                        // Clears a leftover archive and temp folder first, so the existence check
                        // after the download only sees this patch and the temp folder only holds
                        // this patch's files.
                        if (File.Exists(patchPath))
                        {
                            Helper.DeleteFile(patchPath, 50);
                        }

                        if (Directory.Exists(dirTemp))
                        {
                            Helper.DeleteDir(dirTemp, 50);
                        }

                        // The download is asynchronous; polling IsBusy every 250 ms keeps the UI
                        // free while the progress handlers update it.
                        wc.DownloadFileAsync(new Uri(patchUrlPath), patchPath);

                        while (wc.IsBusy)
                        {
                            await Task.Delay(250);
                        }

                        if (File.Exists(patchPath))
                        {
                            if (is_load_patch_hash)
                            {
                                // Any difference between the computed MD5 and the expected entry
                                // counts as corruption.
                                if (String.Compare(Md5Hash.GetMd5Hash(patchPath), Data.PATCH_HASH[updateNumber - 1]) != 0)
                                {
                                    error_load_patch = true;
                                    await Task.Delay(1);

                                    if (Data.LANGUAGES_GAME == "rus")
                                        MainWindow.MW.ProcessTxt("Файл с обновлением поврежден");
                                    else
                                        MainWindow.MW.ProcessTxt("The update file is corrupted");

                                    await Task.Delay(2000);

                                    if (Data.LANGUAGES_GAME == "rus")
                                        MainWindow.MW.ProcessTxt("Повторная загрузка файла");
                                    else
                                        MainWindow.MW.ProcessTxt("Reloading a file");

                                    await Task.Delay(2000);
                                    // Leaves the whole patch loop with patched still false, so the
                                    // local version stays at the last good patch and the retry at
                                    // the end downloads this same patch again.
                                    break;
                                }
                                else
                                {
                                    error_load_patch = false;
                                }
                            }

                            await Task.Delay(1);

                            string newFilesPatch;
                            string newFilesDir;

                            using (ZipArchive archive = ZipFile.Open(patchPath, ZipArchiveMode.Read))
                            {
                                // The trailing separator makes the prefix test below match only
                                // paths inside the root, so a root of C:\Game\ does not accept
                                // C:\Game2\x.
                                string gameRootDir = Path.GetFullPath(Environment.CurrentDirectory + "\\");

                                foreach (var entry in archive.Entries)
                                {
                                    // GetFullPath resolves any .. segments in the entry name
                                    // before the containment test.
                                    newFilesPatch = Path.GetFullPath(Path.Combine(gameRootDir, entry.FullName));

                                    // Entries that resolve outside the game root are skipped
                                    // rather than extracted.
                                    if (!newFilesPatch.StartsWith(gameRootDir, StringComparison.OrdinalIgnoreCase))
                                    {
                                        continue;
                                    }

                                    newFilesDir = Path.GetDirectoryName(newFilesPatch);

                                    if (!Directory.Exists(newFilesDir))
                                    {
                                        Directory.CreateDirectory(newFilesDir);
                                    }

                                    // An existing file at the target is deleted first;
                                    // ExtractToFile is also told to overwrite.
                                    if (File.Exists(newFilesDir + "\\" + entry.Name))
                                    {
                                        Helper.DeleteFile(newFilesDir + "\\" + entry.Name, 50);
                                    }

                                    // Entries with an empty Name are folder entries whose FullName
                                    // ends in a slash; their folder was already created above, so
                                    // there is nothing to extract.
                                    if (entry.Name != "")
                                    {
                                        entry.ExtractToFile(newFilesPatch, true);
                                    }
                                }
                            }

                            // The archive is removed once its entries are written.
                            Helper.DeleteFile(patchPath, 50);

                            DirectoryInfo dir = new DirectoryInfo(dirTemp);

                            // A temp folder exists only if the archive placed one; its subfolders
                            // are processed first, then the folder itself, before it is removed.
                            if (dir.Exists)
                            {
                                await Task.Delay(1);
                                // Setting this flag keeps AnimationGameUpdate looping;
                                // IncrementLocalClientVersion clears it, which ends the animation.
                                Data.IS_LAUNCHER_UPDATE_FILES = true;
                                AnimationGameUpdate();

                                foreach (var subDir in dir.GetDirectories())
                                {
                                    SahData.PatchFiles(subDir);
                                }
                                
                                SahData.PatchFiles(dir);
                                Helper.DeleteDir(dirTemp, 50);
                            }

                            // Only a patch that reaches here is counted; the finally block then
                            // bumps the version.
                            patched = true;
                        }
                        else
                        {
                            Data.IS_LAUNCHER_UPDATE_FILES = false;

                            if (Data.LANGUAGES_GAME == "rus")
                                MessageDialog.Display("Ошибка", "Не удалось загрузить патч.\r\n\r\nError: " + patchPath, true);
                            else
                                MessageDialog.Display("Error", "Failed to load patch.\r\n\r\nError: " + patchPath, true);
                        }
                    }
                    else
                    {
                        Data.IS_LAUNCHER_UPDATE_FILES = false;

                        if (Data.LANGUAGES_GAME == "rus")
                            MessageDialog.Display("Ошибка", "Невозможно получить обновление.\r\nПроверьте наличие интернет соединения.", true);
                        else
                            MessageDialog.Display("Error", "Unable to get update.\r\nPlease check your internet connection.", true);
                    }
                }
                catch (Exception err)
                {
                    Log.WriteLog(err.ToString());
                    Data.IS_LAUNCHER_UPDATE_FILES = false;

                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Не удалось обновить файлы игры.\r\nСделайте полную проверку клиента игры.\r\n\r\nError: " + Data.ERR_FILE_NAME, false);
                    else
                        MessageDialog.Display("Error", "Failed to update game files.\r\nMake a full check of the game client.\r\n\r\nError: " + Data.ERR_FILE_NAME, false);

                    // On any exception the remaining patches are abandoned, the verification panel
                    // is opened and the method returns; finally still runs, but patched is false.
                    MainWindow.MW.ProcessVerificationOn();
                    wc.Dispose();
                    return;
                }
                finally
                {
                    if (patched)
                    {
                        IncrementLocalClientVersion();
                    }
                }

                updateNumber++;
            }

            wc.Dispose();

            // The recursive call is not awaited; the new run reloads the hash list and resumes
            // from LOCAL_CLIENT_VERSION + 1, the patch that failed its check.
            if (error_load_patch)
            {
                currentUpdate = 0;
                UpdateClient();
            }
            else
            {
                await Task.Delay(1);

                if (Data.LANGUAGES_GAME == "rus")
                    MainWindow.MW.ProcessTxt("Обновление завершено");
                else
                    MainWindow.MW.ProcessTxt("Update completed");                

                MainWindow.MW.CanStartGame();
            }
        }

        /// <summary>
        /// Shared with Wc_DownloadProgressChanged: the number of patches in this run and the
        /// position of the current one.
        /// </summary>
        static int newUpdateCount = 0;
        static int currentUpdate = 0;

        /// <summary>
        /// Fixed download target in the working directory; deleted before each download and after
        /// extraction.
        /// </summary>
        static readonly string patchPath = Environment.CurrentDirectory + "\\" + "icarus-patch";
        /// <summary>
        /// Folder a patch archive may create; its contents go to SahData.PatchFiles.
        /// </summary>
        static readonly string dirTemp = Environment.CurrentDirectory + "\\" + "temp";

        /// <summary>
        /// Increments the in-memory version before writing it to Data.FILE_VERSION, so if the write
        /// fails the in-memory number is already ahead and only a dialog reports it. Clearing
        /// IS_LAUNCHER_UPDATE_FILES stops the file-update animation.
        /// </summary>
        private static void IncrementLocalClientVersion()
        {
            try
            {
                Data.LOCAL_CLIENT_VERSION++;
                IniFile ini = new IniFile(Data.FILE_VERSION);
                ini.Write("CurrentVersion", Data.LOCAL_CLIENT_VERSION.ToString(), "Version");
                MainWindow.MW.ProcessVer("Game version: " + Data.LOCAL_CLIENT_VERSION.ToString());

                Data.IS_LAUNCHER_UPDATE_FILES = false;
            }
            catch (Exception err)
            {
                Log.WriteLog(err.ToString());

                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", err.Message, true);
                else
                    MessageDialog.Display("Error", err.Message, true);
            }
        }

        /// <summary>
        /// Cycles the status text through three dot stages every 300 ms, then calls itself again
        /// without awaiting; the loop ends at the first check after IS_LAUNCHER_UPDATE_FILES
        /// becomes false.
        /// </summary>
        private static async void AnimationGameUpdate()
        {
            if (Data.IS_LAUNCHER_UPDATE_FILES)
            {
                MainWindow.MW.ProcessTxt("Обновление файлов.");
                await Task.Delay(300);
                MainWindow.MW.ProcessTxt("Обновление файлов..");
                await Task.Delay(300);
                MainWindow.MW.ProcessTxt("Обновление файлов...");
                await Task.Delay(300);
                MainWindow.MW.ProcessTxt("Обновление файлов");
                await Task.Delay(300);
                AnimationGameUpdate();
            }
        }

        /// <summary>
        /// Converts bytes to megabytes with two decimals, so 5,242,880 received bytes shows as
        /// 5.00, next to the current patch number and the total for this run.
        /// </summary>
        static void Wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            MainWindow.MW.ProcessEff(e.ProgressPercentage);

            if (Data.LANGUAGES_GAME == "rus")
            {
                MainWindow.MW.ProcessTxt(
                    "Загрузка обновления " + string.Format("{0} из {1} - {2} МБ / {3} МБ", currentUpdate, newUpdateCount,
                    (e.BytesReceived / 1024d / 1024d).ToString("0.00"), (e.TotalBytesToReceive / 1024d / 1024d).ToString("0.00"))
                );
            }
            else
            {
                MainWindow.MW.ProcessTxt(
                    "Downloading update " + string.Format("{0} of {1} - {2} MB / {3} MB", currentUpdate, newUpdateCount,
                    (e.BytesReceived / 1024d / 1024d).ToString("0.00"), (e.TotalBytesToReceive / 1024d / 1024d).ToString("0.00"))
                );
            }
        }

        /// <summary>
        /// Sets the bar to full when the download ends, which WebClient also reports for failed or
        /// cancelled downloads.
        /// </summary>
        static void Wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            MainWindow.MW.ProcessEff(100);
        }
    }
}
