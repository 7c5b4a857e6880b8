/*
 * Checks the game client on disk against a known hash list and shows each result in a colored log.
 * FullCheck runs on a thread-pool thread, walks every file under the Bin64, Engine and Game
 * folders, deletes files not in Data.CLIENT_HASH, and records mismatches in Data.FILES_MD5. When
 * fewer files were seen than the list holds, a second pass over Data.CLIENT_FILES records missing
 * ones. Any damage or absence queues LoadMD5Client.LoadFiles; closing the panel sets
 * Data.IS_VERIF_CLOSE, which the folder scan polls, and log writes are marshalled to the UI thread
 * through logBoxTxt.
 */
using Launcher.Start;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Launcher
{
    public partial class Verification : Window
    {
        /// <summary>
        /// Damaged files found in the folder scan; missing files are counted separately in
        /// countNotFound.
        /// </summary>
        int count;
        /// <summary>
        /// Next key for Data.FILES_MD5, shared by both passes so keys stay unique; for example 2
        /// damaged and 1 missing give keys 0, 1 and 2.
        /// </summary>
        int countError;
        int countNotFound;
        /// <summary>
        /// Files compared in the scan plus files found missing; deleted unlisted files are not
        /// included.
        /// </summary>
        int allFilesCount;
        string dirRoot = "";
        /// <summary>
        /// True while the log is scrolled to the bottom, so new lines keep it pinned there.
        /// </summary>
        bool autoScroll = true;
        /// <summary>
        /// Set once the missing-file pass runs; it decides whether the summary shows the not-found
        /// line.
        /// </summary>
        bool isDeletedCheck = false;

        /// <summary>
        /// Path of the file last examined, named in the error dialog if the check throws.
        /// </summary>
        string checkFileForError;

        readonly string colorGreen = "#FF01FFAE";
        readonly string colorRed = "#FFFF1D46";
        readonly string colorGrey = "#FFC0C0C0";

        public Verification()
        {
            InitializeComponent();
            // The window starts invisible; UpdatePosition shows it and ClosePanel hides it again
            // through opacity.
            Opacity = 0;
        }

        /// <summary>
        /// Blocks game start, places the panel at a fixed offset from the main window, clears the
        /// previous log and then starts FullCheck off the UI thread.
        /// </summary>
        public void UpdatePosition()
        {
            MainWindow.MW.NoCanStartGame();
            Top = MainWindow.MW.Top + 221;
            Left = MainWindow.MW.Left + 356;
            ChangeLanguage();
            logBox.SelectAll();
            logBox.Selection.Text = "";
            Opacity = 1;

            // FullCheck runs on a pool thread, so the UI changes it makes in logBoxTxt and
            // ClosePanel go through Dispatcher.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                this.FullCheck();
            });
        }

        public void ChangeLanguage()
        {
            try
            {
                if (Data.LANGUAGES_GAME == "rus")
                {
                    TextBlockTitle.Text = "Проверка клиента игры";
                    MainWindow.MW.ProcessTxt("Идет проверка файлов игры");
                }
                else
                {
                    TextBlockTitle.Text = "Checking the game client";
                    MainWindow.MW.ProcessTxt("The game files are being checked");
                }
            }
            catch (Exception err)
            {
                Log.WriteLog(err.ToString());
            }
        }

        /// <summary>
        /// Both passes key files by the MD5 of their path relative to the working directory, such
        /// as Game\Data\a.dat.
        /// </summary>
        private async void FullCheck()
        {
            if (Data.LANGUAGES_GAME == "rus")
            {
                logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                logBoxTxt("Проверка файлов игры...\r", "White");
            }
            else
            {
                logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                logBoxTxt("Checking game files......\r", "White");
            }

            logBoxTxt("------------------------------------------------\r", colorGrey);
            await Task.Delay(500);

            // The hash list is loaded only once and reused on later checks.
            if (Data.CLIENT_HASH.Count == 0)
            {
                ClientVerification.LoadClientHashList();
            }

            // Cleared before scanning so an earlier close does not stop this run.
            Data.IS_VERIF_CLOSE = false;

            try
            {
                // A fresh dictionary each run; its keys come from countError.
                Data.FILES_MD5 = new Dictionary<int, FilesMD5>();
                count = 0;
                countError = 0;
                allFilesCount = 0;
                countNotFound = 0;

                dirRoot = Environment.CurrentDirectory;

                DirectoryInfo dirBaseInfo = new DirectoryInfo(dirRoot);

                foreach (var dirBase in dirBaseInfo.EnumerateDirectories("*"))
                {
                    if (Data.IS_VERIF_CLOSE)
                        break;

                    // Turns C:\G\Engine into Engine, so only the three named top-level folders are
                    // scanned; files in the root or in other folders are never checked.
                    string dirBaseName = dirBase.FullName.Replace(dirRoot + "\\", "");

                    if (dirBaseName != "Bin64" && dirBaseName != "Engine" && dirBaseName != "Game")
                        continue;

                    foreach (var file in dirBase.EnumerateFiles("*", SearchOption.AllDirectories))
                    {
                        if (Data.IS_VERIF_CLOSE)
                            break;

                        string fileHash;

                        // .npk files are compared by size: the hash is the MD5 of the decimal
                        // length, so a 1048576-byte file hashes the text 1048576.
                        if (file.Name.EndsWith(".npk"))
                            fileHash = Md5Hash.MD5Hash(file.Length.ToString());
                        else
                            fileHash = Md5Hash.GetMd5Hash(file.FullName);

                        // Relative folder, for example Game\Data, which also forms the path for
                        // the delete call below.
                        string directory = file.DirectoryName.Replace(Environment.CurrentDirectory + "\\", "");

                        checkFileForError = directory + "\\" + file.Name;

                        string fileNameMD5 = Md5Hash.MD5Hash(directory + "\\" + file.Name);

                        // Files not in the list are deleted and skipped, so they count neither as
                        // checked nor as damaged.
                        if (!Data.CLIENT_HASH.ContainsKey(fileNameMD5))
                        {
                            Helper.DeleteFile(directory + "\\" + file.Name, 50);
                            continue;
                        }

                        string cfileHash = Data.CLIENT_HASH[fileNameMD5];

                        if (String.Compare(fileHash, cfileHash) != 0)
                        {
                            logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                            logBoxTxt(file.Name, "White");
                            logBoxTxt(" -> ", colorGrey);
                            logBoxTxt("ERROR\r", colorRed);
                            // Add throws on a duplicate key, which cannot happen here because
                            // countError grows after every Add.
                            Data.FILES_MD5.Add(countError, new FilesMD5()
                            {
                                Name = file.Name,
                                NameMD5 = fileNameMD5,
                                Directory = directory,
                            });
                            count++;
                            countError++;
                        }
                        else
                        {
                            logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                            logBoxTxt(file.Name, "White");
                            logBoxTxt(" -> ", colorGrey);
                            logBoxTxt("OK\r", colorGreen);
                        }
                        allFilesCount++;
                    }
                }

                // A close during the scan ends the check without a summary or repair.
                if (Data.IS_VERIF_CLOSE)
                    return;

                // Deleted unlisted files are not counted, so a total below the list size means
                // some listed files may be missing; for example 950 checked against 1000 entries
                // runs this pass.
                if (allFilesCount < Data.CLIENT_HASH.Count)
                {
                    isDeletedCheck = true;

                    logBoxTxt("------------------------------------------------\r", colorGrey);
                    if (Data.LANGUAGES_GAME == "rus")
                    {
                        logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                        logBoxTxt("Проверка удаленных файлов...\r", "White");
                    }
                    else
                    {
                        logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                        logBoxTxt("Checking for deleted files......\r", "White");
                    }

                    logBoxTxt("------------------------------------------------\r", colorGrey);

                    await Task.Delay(1000);

                    // CLIENT_FILES holds relative paths, which File.Exists resolves against the
                    // working directory.
                    ClientVerification.LoadClientFilesList();

                    string[] split;
                    string fileName;

                    for (int i = 0; i < Data.CLIENT_FILES.Count; i++)
                    {
                        // For Game\Data\a.dat the split gives fileName a.dat and, below, dir
                        // Game\Data\ with a trailing separator, so dir + fileName rebuilds the
                        // same key format as the scan.
                        split = Data.CLIENT_FILES[i].Split('\\');
                        fileName = split[split.Length - 1];

                        if (!File.Exists(Data.CLIENT_FILES[i]))
                        {
                            string dir = "";
                            for (int j = 0; j < split.Length - 1; j++)
                            {
                                dir += split[j] + "\\";
                            }
                            string fileNameMD5 = Md5Hash.MD5Hash(dir + fileName);

                            logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                            logBoxTxt(fileName, "White");
                            logBoxTxt(" -> ", colorGrey);
                            logBoxTxt("ERROR\r", colorRed);
                            // Unlike the scan entries, Directory here ends with a separator.
                            Data.FILES_MD5.Add(countError, new FilesMD5()
                            {
                                Name = fileName,
                                NameMD5 = fileNameMD5,
                                Directory = dir,
                            });
                            countNotFound++;
                            countError++;
                            // Missing files are added to the total, so the summary counts them as
                            // checked.
                            allFilesCount++;
                        }
                        else
                        {
                            logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                            logBoxTxt(fileName, "White");
                            logBoxTxt(" -> ", colorGrey);
                            logBoxTxt("OK\r", colorGreen);
                        }
                    }
                }

                logBoxTxt("------------------------------------------------\r", colorGrey);
                if (Data.LANGUAGES_GAME == "rus")
                {
                    logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                    logBoxTxt("Проверка завершена\r", "White");
                    logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                    logBoxTxt("Проверено файлов: " + allFilesCount.ToString() + "\r", "White");
                    logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                    if (count > 0)
                        logBoxTxt("Поврежденных файлов: " + count.ToString() + "\r", colorRed);
                    else
                        logBoxTxt("Поврежденных файлов: " + count.ToString() + "\r", colorGreen);

                    // The not-found line appears only when the missing-file pass ran.
                    if (countNotFound > 0 && isDeletedCheck)
                    {
                        logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                        logBoxTxt("Файлов не найдено: " + countNotFound.ToString(), colorRed);
                    }
                    else if (isDeletedCheck)
                    {
                        logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                        logBoxTxt("Файлов не найдено: " + countNotFound.ToString(), colorGreen);
                    }
                }
                else
                {
                    logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                    logBoxTxt("Verification completed\r", "White");
                    logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                    logBoxTxt("Checked files: " + allFilesCount.ToString() + "\r", colorGreen);
                    logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                    if (count > 0)
                        logBoxTxt("Damaged files: " + count.ToString() + "\r", colorRed);
                    else
                        logBoxTxt("Damaged files: " + count.ToString() + "\r", colorGreen);

                    if (countNotFound > 0 && isDeletedCheck)
                    {
                        logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                        logBoxTxt("No files found: " + countNotFound.ToString(), colorRed);
                    }
                    else if (isDeletedCheck)
                    {
                        logBoxTxt(DateTime.Now.ToString("H:mm:ss") + " ", colorGrey);
                        logBoxTxt("No files found: " + countNotFound.ToString(), colorGreen);
                    }
                }

                await Task.Delay(3000);

                // Repair runs on another pool thread; the panel closes right after queuing it,
                // without waiting.
                if (count > 0 || countNotFound > 0)
                {
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        LoadMD5Client.LoadFiles();
                    });
                }
                else
                {
                    await Task.Delay(3000);

                    if (Data.LANGUAGES_GAME == "rus")
                        MainWindow.MW.ProcessTxt("Проверка файлов игры завершена");
                    else
                        MainWindow.MW.ProcessTxt("Verification of game files completed");

                    await Task.Delay(1000);
                }

                // Reached on both outcomes, so game start is re-enabled here.
                ClosePanel();
            }
            catch (Exception err)
            {
                // On an exception the panel stays open and the dialog names the file last
                // examined.
                Log.WriteLog(err.ToString());

                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка",
                        "Не удалось проверить файл игры: " + checkFileForError + "\r\n\r\n" + err.Message, false);
                else
                    MessageDialog.Display("Error",
                        "Failed to verify game file: " + checkFileForError + "\r\n\r\n" + err.Message, false);
            }
        }

        private void Drag_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Close_Panel(object sender, RoutedEventArgs e)
        {
            ClosePanel();
        }

        /// <summary>
        /// Sets the close flag first so a running scan stops at its next file, then re-enables game
        /// start and hides the window through Dispatcher, since this is also called from the pool
        /// thread.
        /// </summary>
        private void ClosePanel()
        {
            Data.IS_VERIF_CLOSE = true;
            Md5Hash.file.Close();
            Data.IS_VERIF_PANEL_OPEN = false;
            MainWindow.MW.CanStartGame();
            Dispatcher.Invoke(() => Opacity = 0);
        }

        BrushConverter bc;
        TextRange tr;

        /// <summary>
        /// Appends text at the end of the log in the given color, accepting #AARRGGBB strings or
        /// named colors such as White; each step is a separate Dispatcher call sharing the tr
        /// field, and any failure is only logged.
        /// </summary>
        void logBoxTxt(string text, string color)
        {
            try
            {
                bc = new BrushConverter();
                Dispatcher.Invoke(() => tr = new TextRange(logBox.Document.ContentEnd, logBox.Document.ContentEnd));
                Dispatcher.Invoke(() => tr.Text = text);
                Dispatcher.Invoke(() => tr.ApplyPropertyValue(TextElement.ForegroundProperty, bc.ConvertFromString(color)));
            }
            catch (Exception err)
            {
                Log.WriteLog(err.ToString());
            }
        }

        /// <summary>
        /// A scroll with no content growth comes from the user and records whether the view sits at
        /// the bottom; when content grows and that flag is set, the view jumps to the end.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentHeightChange == 0d)
                autoScroll = logBoxScroll.VerticalOffset == logBoxScroll.ScrollableHeight;

            if (autoScroll && e.ExtentHeightChange != 0d)
                logBoxScroll.ScrollToVerticalOffset(logBoxScroll.ExtentHeight);
        }
    }
}
