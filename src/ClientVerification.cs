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

		private static int count = 0;

		private static int countDel = 0;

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
				count = (countDel = 0);
				dirRoot = Environment.CurrentDirectory + "\\Bin64";
				DirectoryInfo directoryInfo = new DirectoryInfo(dirRoot);
				InfoFiles(directoryInfo);
				GetChildDirectories(directoryInfo);
				dirRoot = Environment.CurrentDirectory + "\\Game\\GameData";
				DirectoryInfo directoryInfo2 = new DirectoryInfo(dirRoot);
				InfoFiles(directoryInfo2);
				GetChildDirectories(directoryInfo2);
				dirRoot = Environment.CurrentDirectory + "\\Game";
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

		private static void InfoFiles(DirectoryInfo directoryInfo, string fileName = "")
		{
			FileInfo[] files = directoryInfo.GetFiles();
			if (files.Length == 0)
			{
				return;
			}
			foreach (FileInfo fileInfo in files)
			{
				string text;
				string md5Hash;
				string text2;
				string text3;
				if (fileName.Length > 0 && fileInfo.Name == fileName)
				{
					text = (fileInfo.Name.EndsWith(".npk") ? Md5Hash.MD5Hash(fileInfo.Length.ToString()) : Md5Hash.GetMd5Hash(fileInfo.FullName));
					text2 = fileInfo.DirectoryName.Replace(Environment.CurrentDirectory + "\\", "");
					text3 = Md5Hash.MD5Hash(text2 + "\\" + fileInfo.Name);
					if (!Data.CLIENT_HASH.ContainsKey(text3))
					{
						Helper.DeleteFile(text2 + "\\" + fileInfo.Name, 50);
						Data.FILES_DELETED.Add(countDel, new FilesMD5
						{
							Name = fileInfo.Name,
							NameMD5 = text3,
							Directory = text2
						});
						countDel++;
					}
					else
					{
						md5Hash = Data.CLIENT_HASH[text3];
						if (string.Compare(text, md5Hash) != 0)
						{
							Data.FILES_MD5.Add(count, new FilesMD5
							{
								Name = fileInfo.Name,
								NameMD5 = text3,
								Directory = text2
							});
							count++;
						}
						Data.QUICK_CHECK_CLIENT = false;
						break;
					}
				}
				else if (fileName.Length == 0)
				{
					text = (fileInfo.Name.EndsWith(".npk") ? Md5Hash.MD5Hash(fileInfo.Length.ToString()) : Md5Hash.GetMd5Hash(fileInfo.FullName));
					text2 = fileInfo.DirectoryName.Replace(Environment.CurrentDirectory + "\\", "");
					text3 = Md5Hash.MD5Hash(text2 + "\\" + fileInfo.Name);
					if (!Data.CLIENT_HASH.ContainsKey(text3))
					{
						Helper.DeleteFile(text2 + "\\" + fileInfo.Name, 50);
						Data.FILES_DELETED.Add(countDel, new FilesMD5
						{
							Name = fileInfo.Name,
							NameMD5 = text3,
							Directory = text2
						});
						countDel++;
					}
					else
					{
						md5Hash = Data.CLIENT_HASH[text3];
						if (string.Compare(text, md5Hash) != 0)
						{
							Data.FILES_MD5.Add(count, new FilesMD5
							{
								Name = fileInfo.Name,
								NameMD5 = text3,
								Directory = text2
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
				string text = reader.ReadToEnd();
				Data.CLIENT_HASH = new Dictionary<string, string>();
				string[] array = text.Split(new char[1] { '\n' });
				for (int i = 0; i < array.Length; i++)
				{
					if (array[i].Length > 64)
					{
						Data.CLIENT_HASH.Add(array[i].Substring(0, 32), array[i].Substring(33, 32));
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
				string text = reader.ReadToEnd();
				Data.CLIENT_FILES = new Dictionary<int, string>();
				string[] array = text.Split(new char[1] { '\n' });
				string[] array2;
                for (int i = 0; i < array.Length; i++)
				{
					if (array[i].Length > 10)
					{
						array2 = array[i].Split(new char[1] { '=' });
						Data.CLIENT_FILES.Add(Convert.ToInt32(array2[0]), array2[1].Replace("\r", ""));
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

		private static void Report()
		{
			try
			{
				string text = "";
				string text2 = "";
				if (countDel > 0)
				{
					for (int i = 0; i < Data.FILES_DELETED.Count; i++)
					{
						text = text + Data.FILES_DELETED[i].Directory + "/" + Data.FILES_DELETED[i].Name + "|";
					}
				}
				if (count > 0)
				{
					for (int j = 0; j < Data.FILES_MD5.Count; j++)
					{
						text2 = text2 + Data.FILES_MD5[j].Directory + "/" + Data.FILES_MD5[j].Name + "|";
					}
				}
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Data.REPORT_URI + "?user_id=" + Uri.EscapeDataString(Data.LOGIN) + "&files_del=" + Uri.EscapeDataString(text) + "&files_damaged=" + Uri.EscapeDataString(text2));
				httpWebRequest.Method = "GET";
				httpWebRequest.ContentType = "text/xml; charset=UTF-8";
				httpWebRequest.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0; BOIE9;ENUS)";
				httpWebRequest.Accept = "application/xml";
				httpWebRequest.ContentLength = 0L;
				using StreamReader reader = new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream(), Encoding.GetEncoding(65001));
				string text3 = reader.ReadToEnd();
				if (text3 != "OK")
				{
					Log.WriteLog("Report: " + text3);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog(ex.ToString());
			}
		}
	}
}
