/*
 * Brings the game folder up to date from a file list read from Data.CLIENT_XML_URL. Check parses
 * the list into FILES. ChekClientFiles counts the entries missing on disk and picks the first one.
 * LoadClienFiles downloads it on a pool thread, and Wc_DownloadFileCompleted unpacks or renames it
 * and scans again, so files arrive one at a time. When a scan finds nothing missing after earlier
 * downloads, LoadVersionFile fetches entry 0, then MainWindow.CheckVersionClient runs. Every step
 * shares the static fields below, and most failures show a dialog and restart from Check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Launcher
{
	internal class Client
	{
		/// <summary>
		/// Current position shown as n in "(n/total)"; Check resets it to 1 and each finished file
		/// increases it.
		/// </summary>
		private static int countTotalLoadFiles = 1;

		/// <summary>
		/// Name of the entry being downloaded; status texts and error dialogs show it.
		/// </summary>
		private static string loadFile;

		/// <summary>
		/// Index of the first missing entry found by the last scan, or -1 if that scan found none.
		/// </summary>
		private static int loadFileId;

		private static int countLoadFiles;

		/// <summary>
		/// Local path of the current download; the completion handlers read it back to extract or
		/// move the file.
		/// </summary>
		private static string outFile;

		/// <summary>
		/// Type of the current entry; it decides the URL, the local name and the step after
		/// completion.
		/// </summary>
		private static string outFileType;

		private static string outFileDirectory;

		/// <summary>
		/// Tick count at the previous progress event; 0 means no event yet.
		/// </summary>
		private static int prevTicks = 0;

		private static bool isFirstCheck;

		/// <summary>
		/// Total missing files counted by the first scan after Check; it is the denominator in
		/// progress texts and tells whether anything was downloaded.
		/// </summary>
		private static int countLoadFilesAll;

		/// <summary>
		/// Keys run 0, 1, 2… in document order, so loops index entries by position.
		/// </summary>
		public static Dictionary<int, Files> FILES;

		/// <summary>
		/// Returns path unchanged if its full form lies under the current directory, otherwise
		/// throws IOException. One trailing separator is added to the root: with C:\Game current,
		/// C:\GameOther\x fails and C:\Game\x passes, and C:\Game\..\x resolves to C:\x and fails.
		/// Case is ignored.
		/// </summary>
		private static string InsideCurrentDirectory(string path)
		{
			string root = Path.GetFullPath(Environment.CurrentDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException("Path is outside the game folder: " + path);
			}
			return path;
		}

		/// <summary>
		/// Resets the counters, turns every File element into an entry (a missing attribute becomes
		/// an empty string) and starts the scan. On an error it logs, shows a dialog and calls
		/// itself again.
		/// </summary>
		public static void Check()
		{
			try
			{
				isFirstCheck = true;
				countLoadFilesAll = 0;
				countTotalLoadFiles = 1;
				int fileId = 0;
				XmlDocument xmlDocument = new XmlDocument();
				FILES = new Dictionary<int, Files>();
				xmlDocument.Load(Data.CLIENT_XML_URL);
				// GetElementsByTagName matches File elements at any depth, in document order.
				foreach (XmlNode fileNode in xmlDocument.GetElementsByTagName("File"))
				{
					string name = "";
					string type = "";
					string directory = "";
					if (fileNode.Attributes["Name"] != null)
					{
						name = fileNode.Attributes["Name"].Value;
					}
					if (fileNode.Attributes["Type"] != null)
					{
						type = fileNode.Attributes["Type"].Value;
					}
					if (fileNode.Attributes["Directory"] != null)
					{
						directory = fileNode.Attributes["Directory"].Value;
					}
					// Every element gets a key, even one with empty attributes, so keys stay
					// contiguous; the scan skips such entries.
					FILES.Add(fileId, new Files
					{
						Name = name,
						Type = type,
						Directory = directory
					});
					fileId++;
				}
				ChekClientFiles();
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
				if (Data.LANGUAGES_GAME == "rus")
				{
					MessageDialog.Display("Ошибка", "Не удалось загрузить Client.xml.\r\n\r\n" + ex.Message);
				}
				else
				{
					MessageDialog.Display("Error", "Failed to load Client.xml.\r\n\r\n" + ex.Message);
				}
				Check();
			}
		}

		/// <summary>
		/// Checks zip entries as an extracted folder named after the entry and all others as the
		/// file Name.Type, under Directory when it is set. It runs again after each finished
		/// download and picks the next missing entry.
		/// </summary>
		private static async void ChekClientFiles()
		{
			countLoadFiles = 0;
			loadFileId = -1;
			try
			{
				if (FILES.Count > 0)
				{
					for (int i = 0; i < FILES.Count; i++)
					{
						// Entries without a name or type are never downloaded.
						if (FILES[i].Name.Length <= 0 || FILES[i].Type.Length <= 0)
						{
							continue;
						}
						// Example: Name "Maps", Type "zip" and no Directory count as missing when
						// the folder <current>\Maps does not exist.
						if (FILES[i].Directory.Length == 0 && FILES[i].Type == "zip")
						{
							if (!Directory.Exists(Environment.CurrentDirectory + "\\" + FILES[i].Name))
							{
								if (loadFileId == -1)
								{
									loadFileId = i;
								}
								countLoadFiles++;
							}
						}
						else if (FILES[i].Directory.Length == 0 && FILES[i].Type != "zip")
						{
							if (!File.Exists(Environment.CurrentDirectory + "\\" + FILES[i].Name + "." + FILES[i].Type))
							{
								if (loadFileId == -1)
								{
									loadFileId = i;
								}
								countLoadFiles++;
							}
						}
						else if (FILES[i].Directory.Length > 0 && FILES[i].Type == "zip")
						{
							if (!Directory.Exists(Environment.CurrentDirectory + "\\" + FILES[i].Directory + "\\" + FILES[i].Name))
							{
								if (loadFileId == -1)
								{
									loadFileId = i;
								}
								countLoadFiles++;
							}
						}
						else if (FILES[i].Directory.Length > 0 && !File.Exists(Environment.CurrentDirectory + "\\" + FILES[i].Directory + "\\" + FILES[i].Name + "." + FILES[i].Type))
						{
							if (loadFileId == -1)
							{
								loadFileId = i;
							}
							countLoadFiles++;
						}
					}
				}
				// Nothing missing: if this run downloaded files, the entry-0 archive is fetched
				// too, then after one second control passes to CheckVersionClient.
				if (countLoadFiles <= 0)
				{
					if (countLoadFilesAll > 0)
					{
						LoadVersionFile();
					}
					if (countLoadFilesAll > 0)
					{
						if (Data.LANGUAGES_GAME == "rus")
						{
							MainWindow.MW.ProcessTxt("Загрузка файлов игры завершена");
						}
						else
						{
							MainWindow.MW.ProcessTxt("Game files download complete");
						}
					}
					await Task.Delay(1000);
					MainWindow.MW.CheckVersionClient();
				}
				else
				{
					// Only the first scan after Check prompts and fixes the total; later rescans
					// go straight to the next file.
					if (isFirstCheck)
					{
						// Russian noun form: 1 gives файл, 2 to 4 give файла, more than 4 give
						// файлов, e.g. 3 missing reads "3 файла".
						string files = "файл";
						if (countLoadFiles > 1 && countLoadFiles <= 4)
						{
							files = "файла";
						}
						else if (countLoadFiles > 4)
						{
							files = "файлов";
						}
						// A set Data.PAUSE suppresses this one prompt and is then cleared.
						if (Data.PAUSE)
						{
							Data.PAUSE = false;
						}
						else
						{
							await Task.Delay(1000);
							if (Data.LANGUAGES_GAME == "rus")
							{
								MessageDialog.Display("Внимание!", "Необходимо загрузить " + countLoadFiles + " " + files + " игры.\r\nНажмите ОК, чтобы продолжить.");
							}
							else
							{
								MessageDialog.Display("Warning!", "Need to download " + countLoadFiles + " game files.\r\nClick OK to continue.");
							}
						}
						countLoadFilesAll = countLoadFiles;
						isFirstCheck = false;
					}
					MainWindow.MW.ProcessPauseVisible();
					LoadClienFiles();
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
				if (Data.LANGUAGES_GAME == "rus")
				{
					MessageDialog.Display("Ошибка", "Не удалось проверить файлы игры.\r\n\r\n" + ex.Message);
				}
				else
				{
					MessageDialog.Display("Error", "Failed to verify game files.\r\n\r\n" + ex.Message);
				}
				Check();
			}
		}

		/// <summary>
		/// Fetches entry 0 as Name.client after deleting any old Name.client and Name.Type files;
		/// Wc_DownloadFileCompletedVersion extracts it. An error before the download starts logs,
		/// shows a dialog and calls this method again.
		/// </summary>
		private static void LoadVersionFile()
		{
			try
			{
				loadFile = FILES[0].Name;
				outFileType = FILES[0].Type;
				MainWindow.MW.ProcessEff(0.0);
				if (Data.LANGUAGES_GAME == "rus")
				{
					MainWindow.MW.ProcessTxt("Загрузка клиента игры: " + loadFile + " (1/1) - 0%");
				}
				else
				{
					MainWindow.MW.ProcessTxt("Downloading the game client: " + loadFile + " (1/1) - 0%");
				}
				if (loadFile.Length > 0 && outFileType.Length > 0)
				{
					string url = Data.CLIENT_URL + loadFile + ".client";
					outFile = InsideCurrentDirectory(Environment.CurrentDirectory + "\\" + loadFile + ".client");
					string localFile = InsideCurrentDirectory(Environment.CurrentDirectory + "\\" + loadFile + "." + outFileType);
					if (File.Exists(outFile))
					{
						Helper.DeleteFile(outFile, 50);
					}
					if (File.Exists(localFile))
					{
						Helper.DeleteFile(localFile, 50);
					}
					// Download events call back into this class and read the shared static fields.
					ThreadPool.QueueUserWorkItem(delegate
					{
						IxlelinFileDownloader ixlelinFileDownloader = new IxlelinFileDownloader(url, outFile);
						ixlelinFileDownloader.ProgressChanged += Wc_DownloadProgressChanged;
						ixlelinFileDownloader.FileCompleted += Wc_DownloadFileCompletedVersion;
						ixlelinFileDownloader.FileError += Wc_DownloadFileError;
						ixlelinFileDownloader.StartDownload();
					});
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
				if (Data.LANGUAGES_GAME == "rus")
				{
					MessageDialog.Display("Ошибка", "Не удалось загрузить файл.\r\n" + loadFile + "\r\n\r\n" + ex.Message);
				}
				else
				{
					MessageDialog.Display("Error", "Failed to upload file.\r\n" + loadFile + "\r\n\r\n" + ex.Message);
				}
				LoadVersionFile();
			}
		}

		/// <summary>
		/// Extracts the archive into the game folder and deletes it; on success it neither rescans
		/// nor calls CheckVersionClient. An unset or missing outFile sends control back to Check.
		/// </summary>
		private static void Wc_DownloadFileCompletedVersion(object sender, DownloadFileCompletedArgs e)
		{
			MainWindow.MW.ProcessEff(100);
			if (Data.LANGUAGES_GAME == "rus")
			{
				MainWindow.MW.ProcessTxt("Загрузка клиента игры: " + loadFile + " (1/1) - 100%");
			}
			else
			{
				MainWindow.MW.ProcessTxt("Downloading the game client: " + loadFile + " (1/1) - 100%");
			}
			try
			{
				if (outFile.Length > 0)
				{
					if (File.Exists(outFile))
					{
						// This ExtractToDirectory overload throws IOException if an extracted file
						// already exists, which the catch turns into a dialog and a new Check.
						ZipFile.ExtractToDirectory(outFile, Environment.CurrentDirectory + "\\");
						Helper.DeleteFile(outFile, 50);
						return;
					}
					if (Data.LANGUAGES_GAME == "rus")
					{
						MessageDialog.Display("Ошибка", "Файл не найден.\r\n\r\nError: " + outFile);
					}
					else
					{
						MessageDialog.Display("Error", "File not found.\r\n\r\nError: " + outFile);
					}
					Check();
				}
				else
				{
					if (Data.LANGUAGES_GAME == "rus")
					{
						MessageDialog.Display("Ошибка", "Файл не определен для загрузки.");
					}
					else
					{
						MessageDialog.Display("Error", "File not defined for download.");
					}
					Check();
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
				if (Data.LANGUAGES_GAME == "rus")
				{
					MessageDialog.Display("Ошибка", "Не удалось загрузить файл.\r\n" + loadFile + "\r\n" + ex.Message);
				}
				else
				{
					MessageDialog.Display("Error", "Failed to upload file.\r\n" + loadFile + "\r\n" + ex.Message);
				}
				Check();
			}
		}

		/// <summary>
		/// Builds the URL and local path for FILES[loadFileId] and starts its download. With
		/// Directory "Data", an npk entry is fetched as Data/Name.npk but saved as
		/// Data\Name.client, a zip is fetched and saved as Name.client, and other types keep
		/// Name.Type. At the root, zip and ini travel as Name.client and others as Name.Type.
		/// </summary>
		private static void LoadClienFiles()
		{
			try
			{
				string url = "";
				loadFile = FILES[loadFileId].Name;
				outFileType = FILES[loadFileId].Type;
				outFileDirectory = FILES[loadFileId].Directory;
				MainWindow.MW.ProcessEff(0.0);
				if (Data.LANGUAGES_GAME == "rus")
				{
					MainWindow.MW.ProcessTxt("Загрузка клиента игры: " + loadFile + " (" + countTotalLoadFiles + "/" + countLoadFilesAll + ") - 0% 0,00 МБ/с");
				}
				else
				{
					MainWindow.MW.ProcessTxt("Downloading the game client: " + loadFile + " (" + countTotalLoadFiles + "/" + countLoadFilesAll + ") - 0% 0,00 MB/s");
				}
				if (loadFile.Length > 0 && outFileType.Length > 0)
				{
					if (outFileDirectory.Length == 0 && (outFileType == "zip" || outFileType == "ini"))
					{
						url = Data.CLIENT_URL + loadFile + ".client";
						outFile = InsideCurrentDirectory(Environment.CurrentDirectory + "\\" + loadFile + ".client");
					}
					else if (outFileDirectory.Length == 0)
					{
						url = Data.CLIENT_URL + loadFile + "." + outFileType;
						outFile = InsideCurrentDirectory(Environment.CurrentDirectory + "\\" + loadFile + "." + outFileType);
					}
					else
					{
						string targetDirectory = InsideCurrentDirectory(Environment.CurrentDirectory + "\\" + outFileDirectory);
						// The return value is discarded; the call only throws if the final
						// Name.Type path leaves the game folder.
						InsideCurrentDirectory(Environment.CurrentDirectory + "\\" + outFileDirectory + "\\" + loadFile + "." + outFileType);
						if (!Directory.Exists(targetDirectory))
						{
							Helper.AddDir(targetDirectory, 50);
						}
						if (outFileType == "npk" || outFileType == "pak")
						{
							url = Data.CLIENT_URL + outFileDirectory + "/" + loadFile + "." + outFileType;
							outFile = InsideCurrentDirectory(Environment.CurrentDirectory + "\\" + outFileDirectory + "\\" + loadFile + ".client");
						}
						else if (outFileType == "zip")
						{
							url = Data.CLIENT_URL + outFileDirectory + "/" + loadFile + ".client";
							outFile = InsideCurrentDirectory(Environment.CurrentDirectory + "\\" + outFileDirectory + "\\" + loadFile + ".client");
						}
						else
						{
							url = Data.CLIENT_URL + outFileDirectory + "/" + loadFile + "." + outFileType;
							outFile = InsideCurrentDirectory(Environment.CurrentDirectory + "\\" + outFileDirectory + "\\" + loadFile + "." + outFileType);
						}
					}
					if (url != "")
					{
						ThreadPool.QueueUserWorkItem(delegate
						{
							IxlelinFileDownloader ixlelinFileDownloader = new IxlelinFileDownloader(url, outFile);
							ixlelinFileDownloader.ProgressChanged += Wc_DownloadProgressChanged;
							ixlelinFileDownloader.FileCompleted += Wc_DownloadFileCompleted;
							ixlelinFileDownloader.FileError += Wc_DownloadFileError;
							ixlelinFileDownloader.StartDownload();
						});
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
				if (Data.LANGUAGES_GAME == "rus")
				{
					MessageDialog.Display("Ошибка", "Не удалось загрузить файл " + loadFile + "\r\n\r\n" + ex.Message);
				}
				else
				{
					MessageDialog.Display("Error", "Failed to upload file " + loadFile + "\r\n\r\n" + ex.Message);
				}
				Check();
			}
		}

		/// <summary>
		/// Logs the failure, shows it in the status line and a dialog, then restarts from Check,
		/// which reloads the list and rescans.
		/// </summary>
		private static void Wc_DownloadFileError(object sender, DownloadFileErrorArgs e)
		{
			Log.WriteLog(e.Error.ToString());
			if (Data.LANGUAGES_GAME == "rus")
			{
				MainWindow.MW.ProcessTxt("Ошибка загрузки файла: " + loadFile);
				MessageDialog.Display("Ошибка", "Не удалось загрузить файл " + loadFile + "\r\n\r\n" + e.Error.Message);
			}
			else
			{
				MainWindow.MW.ProcessTxt("File upload error: " + loadFile);
				MessageDialog.Display("Error", "Failed to upload file " + loadFile + "\r\n\r\n" + e.Error.Message);
			}
			Check();
		}

		/// <summary>
		/// Speed is e.BytesRead in MiB divided by the milliseconds since the previous event, times
		/// 1000: 524288 bytes after 500 ms gives 0.5 / 500 * 1000 = 1.00. On the first event
		/// prevTicks is 0, so ticksPassed is 0 and 0,00 is shown.
		/// </summary>
		private static void Wc_DownloadProgressChanged(object sender, DownloadProgressChangedArgs e)
		{
			int curTicks = Environment.TickCount;
			try
			{
				if (prevTicks == 0)
				{
					prevTicks = curTicks;
				}
				int ticksPassed = curTicks - prevTicks;
				string speed = ((Data.LANGUAGES_GAME == "rus") ? ((ticksPassed > 0) ? (Convert.ToDouble(e.BytesRead) / 1024.0 / 1024.0 / ticksPassed * 1000.0).ToString("0.00") + " МБ/с" : "0,00 МБ/с") : ((ticksPassed <= 0) ? "0,00 MB/s" : (Convert.ToDouble(e.BytesRead) / 1024.0 / 1024.0 / ticksPassed * 1000.0).ToString("0.00") + " MB/s"));
				prevTicks = curTicks;
				MainWindow.MW.ProcessEff(e.ProgressPercentage);
				// A file named Version shows as 1/1 and clears Data.LOAD_CLIENT_INFO; other files
				// store the status text there with speed fixed at 0,00.
				if (loadFile == "Version")
				{
					Data.LOAD_CLIENT_INFO = "";
					if (Data.LANGUAGES_GAME == "rus")
					{
						MainWindow.MW.ProcessTxt("Загрузка клиента игры: " + loadFile + " (1/1) - " + string.Format("{0}% {1}", e.ProgressPercentage.ToString("0"), speed));
					}
					else
					{
						MainWindow.MW.ProcessTxt("Downloading the game client: " + loadFile + " (1/1) - " + string.Format("{0}% {1}", e.ProgressPercentage.ToString("0"), speed));
					}
				}
				else if (Data.LANGUAGES_GAME == "rus")
				{
					Data.LOAD_CLIENT_INFO = string.Concat("Загрузка клиента игры: ", loadFile, "(", countTotalLoadFiles, " / ", countLoadFilesAll, ") - ", e.ProgressPercentage.ToString("0"), "% ", "0,00 МБ/с");
					MainWindow.MW.ProcessTxt("Загрузка клиента игры: " + loadFile + " (" + countTotalLoadFiles + "/" + countLoadFilesAll + ") - " + string.Format("{0}% {1}", e.ProgressPercentage.ToString("0"), speed));
				}
				else
				{
					Data.LOAD_CLIENT_INFO = string.Concat("Downloading the game client: ", loadFile, "(", countTotalLoadFiles, " / ", countLoadFilesAll, ") - ", e.ProgressPercentage.ToString("0"), "% ", "0,00 MB/s");
					MainWindow.MW.ProcessTxt("Downloading the game client: " + loadFile + " (" + countTotalLoadFiles + "/" + countLoadFilesAll + ") - " + string.Format("{0}% {1}", e.ProgressPercentage.ToString("0"), speed));
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
				if (Data.LANGUAGES_GAME == "rus")
				{
					MessageDialog.Display("Ошибка", ex.Message);
				}
				else
				{
					MessageDialog.Display("Error", ex.Message);
				}
				Check();
			}
		}

		/// <summary>
		/// Follows the naming of LoadClienFiles: root zip and ini archives extract into the game
		/// folder, zip archives with a Directory extract there, and npk or pak files are renamed
		/// from .client to their real extension. Then the counter advances and the scan runs again.
		/// </summary>
		private static async void Wc_DownloadFileCompleted(object sender, DownloadFileCompletedArgs e)
		{
			MainWindow.MW.ProcessEff(100.0);
			if (Data.LANGUAGES_GAME == "rus")
			{
				MainWindow.MW.ProcessTxt("Загрузка клиента игры: " + loadFile + " (" + countTotalLoadFiles + "/" + countLoadFilesAll + ") - 100%");
			}
			else
			{
				MainWindow.MW.ProcessTxt("Downloading the game client: " + loadFile + " (" + countTotalLoadFiles + "/" + countLoadFilesAll + ") - 100%");
			}
			await Task.Delay(100);
			try
			{
				if (outFile.Length > 0)
				{
					if (File.Exists(outFile))
					{
						if (outFileDirectory == "" && (outFileType == "zip" || outFileType == "ini"))
						{
							ZipFile.ExtractToDirectory(outFile, Environment.CurrentDirectory + "\\");
							Helper.DeleteFile(outFile, 50);
						}
						else if (outFileType == "zip")
						{
							ZipFile.ExtractToDirectory(outFile, InsideCurrentDirectory(Environment.CurrentDirectory + "\\" + outFileDirectory + "\\"));
							Helper.DeleteFile(outFile, 50);
						}
						else if (outFileType == "npk" || outFileType == "pak")
						{
							// File.Move throws IOException if the target exists, which lands in
							// the catch and restarts Check.
							File.Move(outFile, InsideCurrentDirectory(Environment.CurrentDirectory + "\\" + outFileDirectory + "\\" + loadFile + "." + outFileType));
						}
						countTotalLoadFiles++;
						ChekClientFiles();
						return;
					}
					if (Data.LANGUAGES_GAME == "rus")
					{
						MessageDialog.Display("Ошибка", "Файл не найден.\r\n\r\nError: " + outFile);
					}
					else
					{
						MessageDialog.Display("Error", "File not found.\r\n\r\nError: " + outFile);
					}
					// A missing downloaded file ends the download loop here and hands over to
					// CheckVersionClient without retrying.
					MainWindow.MW.CheckVersionClient();
					return;
				}
				if (Data.LANGUAGES_GAME == "rus")
				{
					MessageDialog.Display("Ошибка", "Файл не определен для загрузки.");
				}
				else
				{
					MessageDialog.Display("Error", "File not defined for download.");
				}
				MainWindow.MW.CheckVersionClient();
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
				if (Data.LANGUAGES_GAME == "rus")
				{
					MessageDialog.Display("Ошибка", "Не удалось загрузить файл.\r\n" + loadFile + "\r\n" + ex.Message);
				}
				else
				{
					MessageDialog.Display("Error", "Failed to upload file.\r\n" + loadFile + "\r\n" + ex.Message);
				}
				Check();
			}
		}
	}
}
