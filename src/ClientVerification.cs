/*
 * Checks installed game files against a server hash list. QuickCheck walks Bin64 and Game\GameData
 * recursively, plus the single gamedatas.npk in Game, and looks up the MD5 of each file's relative
 * path. Files absent from the list are deleted and collected in Data.FILES_DELETED, and files
 * whose hash differs go to Data.FILES_MD5. If either is non-empty, Report sends both to
 * Data.REPORT_URI. The static counters and dictionaries are reset at the start of each QuickCheck.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Launcher
{
	internal class ClientVerification
	{
		private static string dirRoot = "";

		/// <summary>
		/// Next key in Data.FILES_MD5 and count of mismatches; keys run from 0 so Report can index
		/// them.
		/// </summary>
		private static int count = 0;

		private static int countDel = 0;

		/// <summary>
		/// Loads the hash list first when it is empty; errors are logged and shown, and nothing is
		/// retried.
		/// </summary>
		public static void QuickCheck()
		{
			if (Data.CLIENT_HASH.Count == 0)
			{
				LoadClientHashList();
			}
			try
			{
				Data.FILES_MD5 = new Dictionary<int, FilesMD5>();
				Data.FILES_DELETED = new Dictionary<int, FilesMD5>();
				count = countDel = 0;
				dirRoot = Environment.CurrentDirectory + "\\Bin64";
				DirectoryInfo binDirectory = new DirectoryInfo(dirRoot);
				InfoFiles(binDirectory);
				GetChildDirectories(binDirectory);
				dirRoot = Environment.CurrentDirectory + "\\Game\\GameData";
				DirectoryInfo gameDataDirectory = new DirectoryInfo(dirRoot);
				InfoFiles(gameDataDirectory);
				GetChildDirectories(gameDataDirectory);
				dirRoot = Environment.CurrentDirectory + "\\Game";
				// The name filter makes only gamedatas.npk in Game count.
				InfoFiles(new DirectoryInfo(dirRoot), "gamedatas.npk");
				if (count + countDel > 0)
				{
					Report();
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
				if (Data.LANGUAGES_GAME == "rus")
				{
					MessageDialog.Display("Ошибка", "Не удалось проверить файл игры.\r\n\r\n" + ex.Message);
				}
				else
				{
					MessageDialog.Display("Error", "Failed to verify game file.\r\n\r\n" + ex.Message);
				}
			}
		}

		private static void GetChildDirectories(DirectoryInfo rootDirectory)
		{
			foreach (DirectoryInfo item in rootDirectory.GetDirectories())
			{
				InfoFiles(item);
				GetChildDirectories(item);
			}
		}

		/// <summary>
		/// Without fileName every file in the directory is checked; with it, only the file of that
		/// name.
		/// </summary>
		private static void InfoFiles(DirectoryInfo directoryInfo, string fileName = "")
		{
			FileInfo[] files = directoryInfo.GetFiles();
			if (files.Length == 0)
			{
				return;
			}
			foreach (FileInfo fileInfo in files)
			{
				string fileHash;
				string clientHash;
				string directory;
				string fileNameMD5;
				if (fileName.Length > 0 && fileInfo.Name == fileName)
				{
					// For .npk files, only Md5Hash.MD5Hash of the file length as text is compared.
					// Other files are hashed with Md5Hash.GetMd5Hash given the full path.
					fileHash = (fileInfo.Name.EndsWith(".npk") ? Md5Hash.MD5Hash(fileInfo.Length.ToString()) : Md5Hash.GetMd5Hash(fileInfo.FullName));
					// With current directory C:\G, a file in C:\G\Bin64\x gives directory Bin64\x
					// and the lookup key MD5Hash("Bin64\x\name").
					directory = fileInfo.DirectoryName.Replace(Environment.CurrentDirectory + "\\", "");
					fileNameMD5 = Md5Hash.MD5Hash(directory + "\\" + fileInfo.Name);
					if (!Data.CLIENT_HASH.ContainsKey(fileNameMD5))
					{
						// The path is relative, so it resolves against the current directory.
						Helper.DeleteFile(directory + "\\" + fileInfo.Name, 50);
						Data.FILES_DELETED.Add(countDel, new FilesMD5
						{
							Name = fileInfo.Name,
							NameMD5 = fileNameMD5,
							Directory = directory
						});
						countDel++;
					}
					else
					{
						clientHash = Data.CLIENT_HASH[fileNameMD5];
						if (string.Compare(fileHash, clientHash) != 0)
						{
							Data.FILES_MD5.Add(count, new FilesMD5
							{
								Name = fileInfo.Name,
								NameMD5 = fileNameMD5,
								Directory = directory
							});
							count++;
						}
						Data.QUICK_CHECK_CLIENT = false;
						// The loop stops once the named file is found in the list, and
						// QUICK_CHECK_CLIENT is cleared; a named file absent from the list is
						// deleted instead.
						break;
					}
				}
				else if (fileName.Length == 0)
				{
					fileHash = (fileInfo.Name.EndsWith(".npk") ? Md5Hash.MD5Hash(fileInfo.Length.ToString()) : Md5Hash.GetMd5Hash(fileInfo.FullName));
					directory = fileInfo.DirectoryName.Replace(Environment.CurrentDirectory + "\\", "");
					fileNameMD5 = Md5Hash.MD5Hash(directory + "\\" + fileInfo.Name);
					if (!Data.CLIENT_HASH.ContainsKey(fileNameMD5))
					{
						Helper.DeleteFile(directory + "\\" + fileInfo.Name, 50);
						Data.FILES_DELETED.Add(countDel, new FilesMD5
						{
							Name = fileInfo.Name,
							NameMD5 = fileNameMD5,
							Directory = directory
						});
						countDel++;
					}
					else
					{
						clientHash = Data.CLIENT_HASH[fileNameMD5];
						if (string.Compare(fileHash, clientHash) != 0)
						{
							Data.FILES_MD5.Add(count, new FilesMD5
							{
								Name = fileInfo.Name,
								NameMD5 = fileNameMD5,
								Directory = directory
							});
							count++;
						}
					}
				}
			}
		}

		public static void LoadClientHashList()
		{
			try
			{
				using WebClient webClient = new WebClient();
				using StreamReader reader = new StreamReader(webClient.OpenRead(Data.SERVER_CLIENT_FOLDER + "client_hash.ini"));
				string hashList = reader.ReadToEnd();
				Data.CLIENT_HASH = new Dictionary<string, string>();
				string[] lines = hashList.Split('\n');
				for (int i = 0; i < lines.Length; i++)
				{
					// Each line needs at least 65 characters: a 32-character key, one separator at
					// index 32, then a 32-character hash at 33–64; a trailing \r is never read. A
					// duplicate key makes Add throw, and the catch shows an error.
					if (lines[i].Length > 64)
					{
						Data.CLIENT_HASH.Add(lines[i].Substring(0, 32), lines[i].Substring(33, 32));
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
				if (Data.LANGUAGES_GAME == "rus")
				{
					MessageDialog.Display("Ошибка", "Не удалось загрузить Client Hash.\r\nПроверьте наличие интернет соединения.\r\n\r\nError: client_hash.ini", isQueryExit: true);
				}
				else
				{
					MessageDialog.Display("Error", "Failed to load Client Hash.\r\nCheck for internet connection.\r\n\r\nError: client_hash.ini", isQueryExit: true);
				}
			}
		}

		public static void LoadClientFilesList()
		{
			try
			{
				using WebClient webClient = new WebClient();
				using StreamReader reader = new StreamReader(webClient.OpenRead(Data.SERVER_CLIENT_FOLDER + "client_files.ini"));
				string filesList = reader.ReadToEnd();
				Data.CLIENT_FILES = new Dictionary<int, string>();
				string[] lines = filesList.Split('\n');
				string[] words;
                for (int i = 0; i < lines.Length; i++)
				{
					// Lines of 10 characters or fewer are skipped; "12=Bin64\a.dll\r" maps 12 to
					// Bin64\a.dll. A non-numeric key or a duplicate ends the load in the catch.
					if (lines[i].Length > 10)
					{
						words = lines[i].Split('=');
						Data.CLIENT_FILES.Add(Convert.ToInt32(words[0]), words[1].Replace("\r", ""));
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
				if (Data.LANGUAGES_GAME == "rus")
				{
					MessageDialog.Display("Ошибка", "Не удалось загрузить Client Files.\r\nПроверьте наличие интернет соединения.\r\n\r\nError: client_files.ini", isQueryExit: true);
				}
				else
				{
					MessageDialog.Display("Error", "Failed to load Client Files.\r\nCheck for internet connection.\r\n\r\nError: client_files.ini", isQueryExit: true);
				}
			}
		}

		/// <summary>
		/// Joins entries as "dir/name|", e.g. "Bin64/a.dll|Bin64/b.dll|", and sends them with
		/// Data.LOGIN as escaped query parameters. A reply other than OK and any error are only
		/// logged.
		/// </summary>
		private static void Report()
		{
			try
			{
				string filesDeleted = "";
				string filesDamaged = "";
				if (countDel > 0)
				{
					for (int i = 0; i < Data.FILES_DELETED.Count; i++)
					{
						filesDeleted = filesDeleted + Data.FILES_DELETED[i].Directory + "/" + Data.FILES_DELETED[i].Name + "|";
					}
				}
				if (count > 0)
				{
					for (int j = 0; j < Data.FILES_MD5.Count; j++)
					{
						filesDamaged = filesDamaged + Data.FILES_MD5[j].Directory + "/" + Data.FILES_MD5[j].Name + "|";
					}
				}
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Data.REPORT_URI + "?user_id=" + Uri.EscapeDataString(Data.LOGIN) + "&files_del=" + Uri.EscapeDataString(filesDeleted) + "&files_damaged=" + Uri.EscapeDataString(filesDamaged));
				httpWebRequest.Method = "GET";
				httpWebRequest.ContentType = "text/xml; charset=UTF-8";
				httpWebRequest.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0; BOIE9;ENUS)";
				httpWebRequest.Accept = "application/xml";
				httpWebRequest.ContentLength = 0L;
				using StreamReader reader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream(), Encoding.UTF8);
				string response = reader.ReadToEnd();
				if (response != "OK")
				{
					Log.WriteLog("Report: " + response);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
			}
		}
	}
}
