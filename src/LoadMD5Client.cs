/*
 * Downloads and unpacks the game files listed in Data.FILES_MD5, one at a time, keeping the
 * current index, counters and paths in static fields. LoadFiles starts the download of the current
 * entry on a thread pool thread, and the downloader's events then drive the sequence. Completion
 * extracts the archive and moves to the next entry, while errors wait a second and call LoadFiles
 * again for the same entry. When the counter passes the list length, the state is reset and the
 * launcher is allowed to start the game. Data.IS_LOAD_FILES stays true for the whole run.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;

namespace Launcher{
    internal class LoadMD5Client{

        /// <summary>
        /// Zero-based index into Data.FILES_MD5 of the entry being handled.
        /// </summary>
        private static int loadFileId = 0;
        /// <summary>
        /// One-based number shown to the user. It stays one ahead of loadFileId and is what gets
        /// compared with the list length to detect the end.
        /// </summary>
        private static int countTotalLoadFiles = 1;
        /// <summary>
        /// Tick count of the previous progress event, zero until the first event; used only for the
        /// speed display.
        /// </summary>
        private static int prevTicks = 0;

        private static string fileName, fileNameMD5, outFileDirectory;
        private static int countLoadFilesAll;
        private static string outFile;

        public static async void LoadFiles() {
            Data.IS_LOAD_FILES = true;
            try{
                String url = "";
                countLoadFilesAll = Data.FILES_MD5.Count;
                MainWindow.MW.NoCanStartGame();
                // With three entries, the counter is 4 after the third completes and this branch
                // ends the run; an empty list ends it on the first call. Resetting both counters
                // makes a later call start from the first entry again.
                if (countTotalLoadFiles > countLoadFilesAll)
                {
                    loadFileId = 0;
                    countTotalLoadFiles = 1;

                    await Task.Delay(1000);
                    MainWindow.MW.ProcessPauseVisibleHidden();
                    if (Data.LANGUAGES_GAME == "rus")
                        MainWindow.MW.ProcessTxt("Загрузка файлов игры завершена");
                    else
                        MainWindow.MW.ProcessTxt("Game files download complete");
                    await Task.Delay(2000);
                    Data.IS_LOAD_FILES = false;
                    MainWindow.MW.CanStartGame();
                    return;
                }
                fileName = Data.FILES_MD5[loadFileId].Name;
                fileNameMD5 = Data.FILES_MD5[loadFileId].NameMD5;
                outFileDirectory = Data.FILES_MD5[loadFileId].Directory;

                await Task.Delay(1);
                MainWindow.MW.ProcessEff(0);
                if (Data.LANGUAGES_GAME == "rus")
                    MainWindow.MW.ProcessTxt("Загрузка файлов игры: " + fileName + " (" + countTotalLoadFiles.ToString() + "/" + countLoadFilesAll.ToString() + ") - 0% 0,00 МБ/с");
                else
                    MainWindow.MW.ProcessTxt("Downloading game files: " + fileName + " (" + countTotalLoadFiles.ToString() + "/" + countLoadFilesAll.ToString() + ") - 0% 0,00 MB/s");

                await Task.Delay(200);

                // Entries lacking a name or hash are skipped: both counters advance and LoadFiles
                // recurses at once.
                if (fileName.Length > 0 && fileNameMD5.Length > 0){
                    // On the server each archive is stored under its hash with a ".client"
                    // extension, while the local archive takes the file's name.
                    url = Data.SERVER_CLIENT_FOLDER_MD5 + fileNameMD5 + ".client";
                    outFile = Environment.CurrentDirectory + "\\" + fileName + ".client";
                    // Both the archive path and the final extracted path must resolve inside the
                    // current directory; otherwise the exception reaches the catch below, which
                    // retries this entry.
                    EnsureInsideGameFolder(outFile);
                    EnsureInsideGameFolder(Environment.CurrentDirectory + "\\" + outFileDirectory + "\\" + fileName);

                    if (url != "") {
                        // When the URL check fails, only a message is shown and LoadFiles is not
                        // called again.
                        if (Helper.FileExistsUrl(url)) {
                            MainWindow.MW.ProcessPauseVisible();
                            // StartDownload blocks until the file is done, so it runs on a pool
                            // thread, and the event handlers run on that thread too.
                            ThreadPool.QueueUserWorkItem((unused) => {
                                IxlelinFileDownloader ifd = new IxlelinFileDownloader(url, outFile);
                                ifd.ProgressChanged += Wc_DownloadProgressChanged;
                                ifd.FileCompleted += Wc_DownloadFileCompleted;
                                ifd.FileError += Wc_DownloadFileError;
                                ifd.StartDownload();
                            });
                        }else{
                            if (Data.LANGUAGES_GAME == "rus")
                                MessageDialog.Display("Ошибка", "Невозможно загрузить файл.\r\nПроверьте наличие интернет соединения.", true);
                            else
                                MessageDialog.Display("Error", "Unable to download file.\r\nCheck if you have an internet connection.", true);
                        }
                    }
                }else{
                    countTotalLoadFiles++;
                    loadFileId++;
                    LoadFiles();
                }
            }
            catch (Exception e) {
                Log.WriteLog(e.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", e.Message, false);
                else
                    MessageDialog.Display("Error", e.Message, false);
                await Task.Delay(1000);
                // Any exception retries the current entry after one second, because the counters
                // were not advanced.
                LoadFiles();
            }
        }

        /// <summary>
        /// Throws IOException unless the fully resolved path lies under the current directory. The
        /// root gets a trailing separator, so with root "C:\Game" a path like "C:\Game2\x" is
        /// rejected, and "C:\Game\..\x" resolves to "C:\x" and fails too. The comparison ignores
        /// case, and the root itself passes.
        /// </summary>
        private static void EnsureInsideGameFolder(string path) {
            string root = Path.GetFullPath(Environment.CurrentDirectory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) &&
                !(full + Path.DirectorySeparatorChar).Equals(root, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Path is outside the game folder: " + path);
        }

        /// <summary>
        /// Retries the same entry after one second; the name shown comes from the static field, not
        /// from the event.
        /// </summary>
        private static async void Wc_DownloadFileError(object sender, DownloadFileErrorArgs e) {
            if (Data.LANGUAGES_GAME == "rus")
                MainWindow.MW.ProcessTxt("Ошибка загрузки файла: " + fileName);
            else
                MainWindow.MW.ProcessTxt("File upload error: " + fileName);
            await Task.Delay(1000);
            LoadFiles();
        }
        private static async void Wc_DownloadProgressChanged(object sender, DownloadProgressChangedArgs e) {
            int curTicks = Environment.TickCount;
            try{
                if (prevTicks == 0)
                    prevTicks = curTicks;
                // Speed is the bytes of the last fragment over the milliseconds since the previous
                // event: 1048576 bytes after 500 ms gives 2.00 MB/s. The first event has no
                // interval, so it shows zero.
                int ticksPassed = (curTicks - prevTicks);
                string speed;
                if (Data.LANGUAGES_GAME == "rus"){
                    speed = ticksPassed > 0 ? (Convert.ToDouble(e.BytesRead) / 1024.0 / 1024.0 / ticksPassed * 1000.0).ToString("0.00") + " МБ/с" : "0,00 МБ/с";
                }else{
                    speed = ticksPassed > 0 ? (Convert.ToDouble(e.BytesRead) / 1024.0 / 1024.0 / ticksPassed * 1000.0).ToString("0.00") + " MB/s" : "0,00 MB/s"; 
                }
                prevTicks = curTicks;
                MainWindow.MW.ProcessEff(e.ProgressPercentage);
                if (Data.LANGUAGES_GAME == "rus"){
                    // The stored text always carries a zero speed; the downloader shows it while
                    // paused.
                    Data.LOAD_CLIENT_INFO = "Загрузка файлов игры: " + fileName + "(" + countTotalLoadFiles.ToString() + " / " + countLoadFilesAll.ToString() + ") - " + e.ProgressPercentage.ToString("0") + "% 0,00 МБ/с";
                    MainWindow.MW.ProcessTxt("Загрузка файлов игры: " + fileName + " (" + countTotalLoadFiles.ToString() + "/" + countLoadFilesAll.ToString() + ") - " + String.Format("{0}% {1}", e.ProgressPercentage.ToString("0"), speed));
                }else{
                    Data.LOAD_CLIENT_INFO = "Downloading game files: " + fileName + "(" + countTotalLoadFiles.ToString() + " / " + countLoadFilesAll.ToString() + ") - " + e.ProgressPercentage.ToString("0") + "% 0,00 MB/s"; 
                    MainWindow.MW.ProcessTxt("Downloading game files: " + fileName + " (" + countTotalLoadFiles.ToString() + "/" + countLoadFilesAll.ToString() + ") - " + String.Format("{0}% {1}", e.ProgressPercentage.ToString("0"), speed));
                }
            }catch (Exception ex) {
                Log.WriteLog(ex.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", ex.Message, false);
                else
                    MessageDialog.Display("Error", ex.Message, false);
                await Task.Delay(1000);
                LoadFiles();
            }
        }
        private static async void Wc_DownloadFileCompleted(object sender, DownloadFileCompletedArgs e){
            MainWindow.MW.ProcessEff(100);
            if (Data.LANGUAGES_GAME == "rus")
                MainWindow.MW.ProcessTxt("Загрузка файлов игры: " + fileName + " (" + countTotalLoadFiles.ToString() + "/" + countLoadFilesAll.ToString() + ") - 100%");
            else
                MainWindow.MW.ProcessTxt("Downloading game files: " + fileName + " (" + countTotalLoadFiles.ToString() + "/" + countLoadFilesAll.ToString() + ") - 100%");
            await Task.Delay(1000);
            try {
                if (outFile.Length > 0) {
                    if (File.Exists(outFile)){
                        string outFilePath = Environment.CurrentDirectory + "\\" + outFileDirectory + "\\" + fileName;
                        EnsureInsideGameFolder(outFilePath);
                        EnsureInsideGameFolder(Environment.CurrentDirectory + "\\" + outFileDirectory);
                        // The old target is removed first, because extraction fails when a file of
                        // the same name already exists in the directory.
                        if (File.Exists(outFilePath))
                            Helper.DeleteFile(outFilePath, 50);
                        ZipFile.ExtractToDirectory(outFile, Environment.CurrentDirectory + "\\" + outFileDirectory);
                        // The archive is deleted only after extraction succeeds; then the next
                        // entry starts.
                        Helper.DeleteFile(outFile, 50);
                        
                        countTotalLoadFiles++;
                        loadFileId++;
                        LoadFiles();
                    }else {
                        if (Data.LANGUAGES_GAME == "rus")
                            MessageDialog.Display("Ошибка", "Файл не найден.\r\n\r\nError: " + outFile, false);
                        else
                            MessageDialog.Display("Error", "File not found.\r\n\r\nError: " + outFile, false);
                        await Task.Delay(1000);
                        // If the archive is missing, the same entry is downloaded again after one
                        // second.
                        LoadFiles();
                    }
                }else {
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Файл не определен для загрузки.", false);
                    else
                        MessageDialog.Display("Error", "The file is not defined for download.", false);
                    await Task.Delay(1000);
                    LoadFiles();
                }
            }catch(Exception ex) {
                Log.WriteLog(ex.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", "Не удалось загрузить файл.\r\n" + fileName + "\r\n" + ex.Message, false);
                else
                    MessageDialog.Display("Error", "Failed to upload file.\r\n" + fileName + "\r\n" + ex.Message, false);
                await Task.Delay(1000);
                LoadFiles();
            }
        }
    }
}
