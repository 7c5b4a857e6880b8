/*
 * Reads and writes Windows INI files through the kernel32 private-profile functions, and parses
 * "key=value" text held in strings. Instance methods act on one file whose full path is fixed when
 * the object is built. When no section is given, the assembly name is used as the section. The
 * static helpers work on plain strings or download a file, and share no state with instances.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Net;

namespace Launcher {
    class IniFile{
        readonly String path;
        readonly String name = Assembly.GetExecutingAssembly().GetName().Name;
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern Int64 WritePrivateProfileString(String section, String key, String value, String file_path);
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern Int32 GetPrivateProfileString(String section, String key, String _default, StringBuilder ret_val, Int32 size, String file_path);

        /// <summary>
        /// A relative path, or the default "&lt;assembly name&gt;.ini", is resolved against the
        /// current directory here, so later changes of directory don't move the file.
        /// </summary>
        public IniFile(String ini_path = null) => path = new FileInfo(ini_path ?? name + ".ini").FullName;
        public static int ReadUrl(string txt, string key)
        {
            string[] lines = txt.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                // A match counts only at the very start of a line, and the first matching line
                // wins; with no match the method returns -1.
                if (lines[i].IndexOf(key + "=") == 0)
                {
                    int keyL = key.Length + 1;
                    return Convert.ToInt32(lines[i].Substring(keyL));
                }
            }
            return -1;
        }
        public static String ReadUrlStrMD5(String txt, String key)
        {
            String result = "";
            String[] lines = txt.Split('\n');
            for (Int32 z = 0; z < lines.Length; z++)
            {
                if (lines[z].IndexOf(key + "=") == 0)
                {
                    Int32 keyL = key.Length + 1;
                    result = lines[z].Substring(keyL);
                    // Values longer than 32 characters lose their last character, such as a '\r'
                    // left when CRLF text is split on '\n'; a missing key gives "".
                    if (result.Length <= 32)
                        return result;
                    else
                        return result.Remove(result.Length - 1);
                }
            }
            return "";
        }
        public String Read(String key, String section = null){
	        // Values are cut to the 255-character buffer, and a missing key reads as the empty
	        // default.
	        var ret = new StringBuilder(255);
	        GetPrivateProfileString(section ?? name, key, "", ret, 255, path);
	        return ret.ToString();
        }
        /// <summary>
        /// Чтение из INI файла в сети
        /// </summary>
        /// <param name="path">Путь к файлу инициализации в сети</param>
        /// <param name="file_name">Имя файла в который выполнить сохранение</param>
        public static void ReadWeb(String path, String file_name)
        {
            using WebClient client = new WebClient();
            client.DownloadFile(path, file_name);
            while (client.IsBusy) { }
        }
        public void Write(String key, String value, String section = null) => WritePrivateProfileString(section ?? name, key, value, path);
        /// <summary>
        /// A null value makes WritePrivateProfileString delete the key, and the null key passed by
        /// DeleteSection deletes the whole section.
        /// </summary>
        public void DeleteKey(String key, String section = null) => Write(key, null, section ?? name);
        public void DeleteSection(String section = null) => Write(null, null, section ?? name);
        /// <summary>
        /// A key whose value is empty is reported as absent.
        /// </summary>
        public Boolean KeyExists(String key, String section = null) => Read(key, section).Length > 0;
    }
}
