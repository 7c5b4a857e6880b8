/*
 * Holds the launcher's shared state in static fields: version numbers, flags for which panel or
 * process is active, server endpoints, saved accounts and the game language. Saved accounts live
 * in a plain-text file named Data inside the per-user application-data folder, one login|password
 * pair per line. SaveDataHash rewrites that file, and LoadDataHash reads it back into LOGIN_ALL,
 * PASSWORD_ALL, LOGIN and PASSWORD. The language is one line in a sibling file named Lang, written
 * by SaveLang and read by LoadLang, which then calls MainWindow.MW.EditConfigFile. Of these
 * methods only LoadDataHash creates the folder, so it has to run before the others can open their
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace Launcher
{
    class Data
    {
        public static int VER_LAUNCHER; // Версия лаунчера

        public static int SERVER_CLIENT_VERSION; // Версия на сервере
        public static int SERVER_LAUNCHER_VERSION; // Версия лаунчера с сервера
        public static int SERVER_STATE; // Состояние сервера
        public static int LOCAL_CLIENT_VERSION; // Локальная версия

        public static bool PAUSE = false; // Проверка закрыта ли форма
        public static bool IS_LOGIN_PANEL_OPEN = false; // Проверка на логин панели
        public static bool IS_SETTING_PANEL_OPEN = false; // Проверка на сеттинг панели
        public static bool IS_LAUNCHER_UPDATE_FILES = false; // Проверка на загрузку файлов
        public static bool IS_LOGING = false; // Нажата ли кнопка
        public static bool IS_READY = false; // Готова ли нажатия кнопки
        public static bool ADMIN_LAUNCHER = false;  // Это адмнский лаунчер?
        public static bool SERVER_LAUNCHER = false; // Это серверный лаунчер?
        public static bool TEST_LAUNCHER = false; // Это тестовый лаунчер?
        /// <summary>
        /// Filled only by LoadDataHash, in step with PASSWORD_ALL: index i of both arrays holds the
        /// pair from line i of the Data file, and the slots for blank lines stay null.
        /// </summary>
        public static string[] LOGIN_ALL; // Все логины
        public static string[] PASSWORD_ALL; // Все пароли
        public static bool PROCESS_LOAD_CLIENT = false; // Лоад клиента

        public static string[] PATCH_HASH; // Файл библиотеки пач
        public static Dictionary<int, FilesMD5> FILES_MD5; // Файлы измененные
        public static Dictionary<int, FilesMD5> FILES_DELETED; // Файлы удаленные

        public static bool QUICK_CHECK_CLIENT = false;
        public static bool IS_VERIF_PANEL_OPEN = false; // Проверка на верификации открыта ли панель
        public static bool IS_VERIF_CLOSE = false; // Проверка закрываеться ли верификации
        public static bool IS_LOAD_FILES = false; // Загружает ли файлы с сервера

        public static readonly string PROCESS_LAUNCHER = "Launcher"; // процесс имя лаунчера
        public static readonly string PROCESS_LAUNCHER_OLD = "OldLauncher.exe"; // процесс имя лаунчера

        public static readonly string PROCESS_GAME1 = "ICARUS"; // процесс имя 1
        public static readonly string PROCESS_GAME2 = "BelriVex"; // процесс имя 2

        /// <summary>
        /// Evaluated once, when the class is first touched, from the current user's Documents
        /// folder, which is the same root GameSetting uses for its option files.
        /// </summary>
        public static readonly string PRE_OPTION_FILE = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\ICARUS\USER\UserConfig\PreOption.xml"; // файл настроек firstscreen
        public static readonly string MY_DOCUMENTS_FOLDER = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); // папка документов

        public static readonly string FILE_UPDATE_VERSION = "UpdateVersion.ini"; // Файл обновления

        /// <summary>
        /// Ends in a backslash so that file names such as Data and Lang can be appended directly.
        /// Every read and write of saved accounts and of the language goes through this folder.
        /// </summary>
        private static readonly string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\IcarusPhoenix\"; // папка данных

        public static readonly string FILE_VERSION = "Version.ini"; // Файл Version.ini
        public static readonly string LAUNCHER_PATCH = "Launcher.patch"; // Файл Launcher.patch
        public static readonly string CLIENT_EXE = "CryGame.dll"; // Файл client.exe
        public static readonly string GAME_EXE = "Game.exe"; // Файл Game.exe
        public static readonly string BANER_URL = "https://news.example/new_launcher_news"; // баннера с сервера
        public static readonly string BANER_EN_URL = "https://news.example/new_launcher_news_en"; // баннера с сервера
        public static readonly string BANER_IMG_URL = "https://news.example/images/news/"; // картинки баннера с сервера

        public static readonly string VER_URL = "http://203.0.113.10/ICARUS/UpdateVersion.ini";        // Версий обновления
        public static readonly string NEW_LAUNCHER_URL = "http://203.0.113.10/ICARUS/";               // Новый лаунчер папка
        public static readonly string SERVER_PATH_FOLDER = "http://203.0.113.10/ICARUS/patch2/";          // Серверная папка крипт
        public static readonly string SERVER_CLIENT_FOLDER = "http://203.0.113.10/ICARUS/client/";      // Серверная папка клиента с файлами
        public static readonly string SERVER_CLIENT_FOLDER_MD5 = "http://203.0.113.10/ICARUS/client/MD5Files/";      // Серверная папка клиента с файлами
        public static readonly string CLIENT_XML_URL = "http://203.0.113.10/CLIENT/Client.xml";       // Client.xml URL
        public static readonly string CLIENT_URL = "http://203.0.113.10/CLIENT/";                     // Клиент на сервере
        public static readonly string AUTH_URI = "http://203.0.113.20:5000/LauncherLoginAction"; // Авторизация 
        public static readonly string REPORT_URI = "http://203.0.113.10/report.php"; // Репорт генератор

        public static string AUTH_KEY = "";
        public static int AUTH_ITERATIONS = 0;

        public static string LOGIN = ""; // Логинна
        public static string PASSWORD = ""; // Пароль


        public static string LANGUAGES_GAME = "rus";

        public static string ERR_FILE_NAME = ""; // Файл лога gamePatch exe

        public static string LEGAL_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz01234567890@_-."; // Разрешонык символы

        /// <summary>
        /// Created empty rather than left null, so callers can add entries without allocating the
        /// dictionaries first.
        /// </summary>
        public static Dictionary<string, string> CLIENT_HASH = new Dictionary<string, string>(); // Client.xml 
        public static Dictionary<int, string> CLIENT_FILES = new Dictionary<int, string>(); // Client.xml 

        public static string LOAD_CLIENT_INFO = "";

        public static string VIDEO_FILE = "bg.mp4"; // Видео файл

        /// <summary>
        /// Версия лаунчера
        /// </summary>
        public static int VerLauncher()
        {
            string ver = Assembly.GetExecutingAssembly().GetName().Version.ToString(); // Версия
            return Convert.ToInt32(ver.Substring(0, ver.IndexOf('.')));
        }

        /// <summary>
        /// Сохранить Даннные
        /// </summary>
        public static void SaveDataHash(string login, string password)
        {
            // If either value is empty, the Data file is left exactly as it was.
            if(login == "" || password == "") {
                return;
            }

            string file_info = "";
            try {
                string itemLogin;
                string itemPassword;

                // The file is read twice. ReadAllLines only sizes the array, and then the stream
                // fills it line by line, so k ends equal to the array length. If the Data file is
                // missing, OpenText throws and the catch below reports the error.
                StreamReader file = File.OpenText(roaming + "Data");
                string[] lines = new string[File.ReadAllLines(roaming + "Data").Length]; // чтения числа строк в файле
                int k = 0;
                while (!file.EndOfStream) {
                    lines[k] = file.ReadLine();
                    k++;
                }

                if(file != null) {
                    file.Close();
                }

                for (int i = 0; i < lines.Length; i++) {
                    if (i > 8) {
                        break;
                    }

                    // A blank line splits into a single empty word and is skipped. A non-blank
                    // line without '|' has no words[1], and the resulting exception aborts the
                    // whole save into the catch.
                    string[] words = lines[i].Split('|'); // Разделить   
                    if (words[0].Length > 0) {
                        itemLogin = words[0];
                        itemPassword = words[1];

                        // The comparison is exact and case-sensitive. Dropping the old entry for
                        // the same login means that re-saving moves the login to the end with its
                        // new password, instead of adding a duplicate.
                        if (login != itemLogin) {
                            file_info += itemLogin + "|" + itemPassword + "\r\n"; // переделуем все записи в Data
                        }
                    }
                }

                // The current pair always goes last. Because LoadDataHash keeps the last non-empty
                // line, this login becomes LOGIN on the next load.
                file_info += login + "|" + password;

                // Определяем объект для записи
                using (StreamWriter writer = new StreamWriter(roaming + "Data", false, System.Text.Encoding.UTF8)) {
                    writer.WriteLine(file_info);
                        
                    // Закрываем поток
                    writer.Close();
                }
                
            } catch (Exception ex) {
                // The full stack trace is logged, and the message is shown in a dialog titled in
                // Russian when LANGUAGES_GAME is "rus", otherwise in English. Nothing is rethrown.
                Log.WriteLog(ex.ToString());

                if (LANGUAGES_GAME == "rus") {
                    MessageDialog.Display("Ошибка", ex.Message, false);
                }
                else {
                    MessageDialog.Display("Error", ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Загурзить Даннные
        /// </summary>
        public static void LoadDataHash()
        {
            try {
                // Получаем папку Appdata
                if (!Directory.Exists(roaming)) {
                    Directory.CreateDirectory(roaming); // Создаем папку
                    File.Create(roaming + "Data").Close(); // Создаем файл
                } 
                else {
                    // Here the folder exists and the file is expected to exist too; if it does
                    // not, OpenText throws. As in SaveDataHash, ReadAllLines gives the count and
                    // the stream supplies the lines.
                    StreamReader file = File.OpenText(roaming + "Data");
                    int count = File.ReadAllLines(roaming + "Data").Length; // чтения числа строк в файле
                    string[] lines = new string[count];

                    // There is one slot per line, blank lines included, so each index matches a
                    // line number in the file.
                    LOGIN_ALL = new string[count];
                    PASSWORD_ALL = new string[count];
                    int k = 0;

                    while (!file.EndOfStream) {
                        lines[k] = file.ReadLine();
                        k++;
                    }
                    
                    if (file != null) {
                        file.Close();
                    }

                    // Each non-empty line fills its index in both arrays and also overwrites LOGIN
                    // and PASSWORD. For lines "a|1", "", "b|2", the arrays become [a, null, b] and
                    // [1, null, 2], and LOGIN ends as b with PASSWORD 2.
                    for (int i = 0; i < lines.Length; i++) {
                        string[] words = lines[i].Split('|');
                        if (words[0].Length > 0) {
                            LOGIN_ALL[i] = LOGIN = words[0];
                            PASSWORD_ALL[i] = PASSWORD = words[1];
                        }
                    }
                }      
            } catch (Exception ex) {
                Log.WriteLog(ex.ToString());

                if (LANGUAGES_GAME == "rus") {
                    MessageDialog.Display("Ошибка", ex.Message, false);
                }
                else {
                    MessageDialog.Display("Error", ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Сохранить Язык
        /// </summary>
        public static void SaveLang()
        {
            try {
                // Writes a single line with the current LANGUAGES_GAME, replacing any previous
                // content.
                using (StreamWriter writer = new StreamWriter(roaming + "Lang", false, System.Text.Encoding.UTF8)) {
                    writer.WriteLine(LANGUAGES_GAME);

                    // Закрываем поток
                    writer.Close();
                }
            } catch (Exception ex) {
                Log.WriteLog(ex.ToString());

                if (LANGUAGES_GAME == "rus") {
                    MessageDialog.Display("Ошибка", ex.Message, false);
                }
                else {
                    MessageDialog.Display("Error", ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Загурзить Язык
        /// </summary>
        public static void LoadLang()
        {
            try {
                // Получаем папку Appdata
                if (!File.Exists(roaming + "Lang")) {
                    File.Create(roaming + "Lang").Close(); // Создаем файл

                    using (StreamWriter writer = new StreamWriter(roaming + "Lang", false, System.Text.Encoding.UTF8)) {
                        writer.WriteLine(LANGUAGES_GAME);

                        // Закрываем поток
                        writer.Close();

                        // Both branches end with this same call, so an exception raised inside it
                        // is reported by the catch below like any file error.
                        MainWindow.MW.EditConfigFile();
                    }
                } 
                else {
                    StreamReader file = File.OpenText(roaming + "Lang");
                    // Only the first line is read; anything after it is ignored.
                    string[] lines = new string[1];
                    lines[0] = file.ReadLine();

                    if (file != null) {
                        file.Close();
                    }

                    // A blank first line keeps the current language. A completely empty file makes
                    // ReadLine return null, which is not "" and so is assigned to LANGUAGES_GAME.
                    if(lines[0] != "") {
                        LANGUAGES_GAME = lines[0];
                    }

                    MainWindow.MW.EditConfigFile();
                }
            } catch (Exception ex) {
                Log.WriteLog(ex.ToString());

                if (LANGUAGES_GAME == "rus") {
                    MessageDialog.Display("Ошибка", ex.Message, false);
                }
                else {
                    MessageDialog.Display("Error", ex.Message, false);
                }
            }
        }

        public static string CurrentDirectory(string file_name)
        {
            // Joins the folder of the running executable's main module to file_name with a
            // backslash. For example, an executable in D:\Launcher with "Version.ini" gives
            // D:\Launcher\Version.ini. It uses the process's folder, not the working directory.
            string curPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + @"\" + file_name;
            return curPath;
        }
    }
}
