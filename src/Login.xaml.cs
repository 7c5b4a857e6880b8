/*
 * Runs the launcher's login panel. It checks the typed login and password, then talks to the
 * address in Data.AUTH_URI in two steps: first it fetches an iteration count for the user, then it
 * sends the login with the password encrypted by Coding.Encrypt using that count, and on success
 * keeps the returned token in Data.AUTH_KEY. State is shared through static fields of Data
 * (language, panel and login flags, saved logins, key, iteration count) and through MainWindow.MW.
 * After a successful login it either starts the game at once when Data.TEST_LAUNCHER is set, or
 * queues ClientVerification.QuickCheck on the thread pool and polls Data.QUICK_CHECK_CLIENT with a
 * dispatcher timer, then queues LoadMD5Client.LoadFiles or launches the game. The window is hidden
 * and shown by Opacity rather than closed, so UpdatePosition is what reveals the same instance
 * again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using Newtonsoft.Json;
using System.Windows.Threading;

namespace Launcher
{
    /// <summary>
    /// Class Login.
    /// Реализует функционал панели авторизации.
    /// </summary>
    public partial class Login : Window
    {
        /// <summary>
        /// Пассфраза, используемая при шифровании Пароля.
        /// </summary>
        private readonly string passPhrase = "PASSPHRASE_PLACEHOLDER";

        /// <summary>
        /// Значение соли, используемой при шифровании Пароля.
        /// </summary>
        private readonly string saltValue = "SALT_PLACEHOLDER";

        /// <summary>
        /// Алгоритм хеширования, используемый при шифровании Пароля.
        /// </summary>
        private readonly string hashAlgorithm = "SHA256";

        /// <summary>
        /// Вектор инициализации, используемый при шифровании Пароля.
        /// </summary>
        private readonly string initVector = "PLACEHOLDER_IV16";

        /// <summary>
        /// Размер ключа (в битах), используемый при шифровании Пароля.
        /// </summary>
        private readonly int keySize = 256;

        /// <summary>
        /// Таймер для проверки состояния Быстрой проверки целостности клиента.
        /// </summary>
        DispatcherTimer quickCheckTimer;

        /// <summary>
        /// Метод является конструктором класса Login.
        /// </summary>
        public Login()
        {
            // Вызывается для инициализации формы для ее готовности к использованию.
            InitializeComponent();

            // Установка невидимой прозрачности для метода UpdatePosition.
            Opacity = 0;

            // Загрузка сохранённых данных Логина (при их наличии).
            Data.LoadDataHash();
            // The boxes are prefilled only when both saved values are non-empty; a saved login
            // without a saved password leaves both boxes with their XAML contents.
            if (Data.LOGIN != "" && Data.PASSWORD != "")
            {
                inputLogin.Text = Data.LOGIN;
                inputPassword.Password = Data.PASSWORD;
            }
        }

        /// <summary>
        /// Метод отображает панель авторизации при клике по кнопке Войти на главной форме.
        /// </summary>
        public void UpdatePosition()
        {
            // Изменение положения панели Авторизации.
            Data.IS_LOGIN_PANEL_OPEN = true;
            // The panel sits at a fixed offset from the main window's top-left corner, e.g. a main
            // window at Left 100, Top 50 puts this panel at Left 338, Top 248, so MainWindow.MW
            // must already exist and be positioned.
            Top = MainWindow.MW.Top + 198;
            Left = MainWindow.MW.Left + 238;

            // Установка языка панели Авторизации.
            ChangeLanguage();

            //Установка видимой прозрачности панели Авторизации.
            Opacity = 1;
        }

        /// <summary>
        /// Метод устанавливает выбранный язык для панели Авторизации.
        /// </summary>
        public void ChangeLanguage()
        {
            // Any exception while updating controls is logged and swallowed, which can leave some
            // labels in the previous language.
            try
            {
                // Русский язык.
                if (Data.LANGUAGES_GAME == "rus")
                {
                    // Only the exact value "rus" selects Russian; any other value of
                    // Data.LANGUAGES_GAME, including an empty one, falls through to the English
                    // labels below.
                    TextBlockTitle.Text = "Авторизация";
                    TextBoxLogin.Content = "Логин";
                    TextBoxPassword.Content = "Пароль";
                    checkBox1.Content = "Сохранить логин и пароль";
                    TextBoxLanguage.Content = "Язык:";
                    // Changing IsChecked can raise RadioButton_Checked; because the selected
                    // language already equals Data.LANGUAGES_GAME, that handler returns early
                    // instead of saving the language again.
                    btnRU.IsChecked = true;
                    btnEN.IsChecked = false;
                    return;
                }

                // Английский язык.
                TextBlockTitle.Text = "Authorization";
                TextBoxLogin.Content = "Login";
                TextBoxPassword.Content = "Password";
                checkBox1.Content = "Save Login and Password";
                TextBoxLanguage.Content = "Language:";
                btnRU.IsChecked = false;
                btnEN.IsChecked = true;
            }
            catch (Exception e)
            {
                Log.WriteLog(e.ToString());
            }
        }

        /// <summary>
        /// Метод, обрабатывает событие MouseLeftButtonDown -  перемещение окна при зажатии левой кнопки мыши.
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы</param>
        private void Drag_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Метод, обрабатывает событие нажатия на крестик панели Авторизации.
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы</param>
        private void Close_Login(object sender, RoutedEventArgs e)
        {
            // Закрываем панель Авторизации.
            Data.IS_LOGING = false;
            // Both flags are cleared before MainWindow.MW.CanStartGame is called, so the main
            // window sees the panel as closed and not logged in; the window is only made
            // transparent, not closed.
            Data.IS_LOGIN_PANEL_OPEN = false;
            MainWindow.MW.CanStartGame();
            Opacity = 0;
        }

        /// <summary>
        /// Метод, обрабатывает событие нажатия на кнопку Войти на панели Авторизации.
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы</param>
        private async void Enter(object sender, RoutedEventArgs e)
        {
            // Очищаем все уведомления.
            errorEnter.Content = infoEnter.Content  = "";

            // Кнопки Войти на панели Авторизации.
            enter.Visibility = Visibility.Hidden;
            // The active Enter button is swapped for its disabled twin so a second click cannot
            // start another attempt while this one runs; the failure paths below swap them back
            // through VisibleButtonEnter, ResetAuthorization or ClosePanel.
            enterOff.Visibility = Visibility.Visible;

            // Задержка для ожидания установки видимости кнопки Войти.
            await Task.Delay(1);

            // Проверки поля Логин.
            if (inputLogin.Text.Length == 0)
            {
                // Checks run in a fixed order (empty login, empty password, login length, password
                // length, forbidden characters); the first one that fails shows its message,
                // focuses the offending box, restores the button and stops, so only one error
                // shows at a time.
                errorEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Введите Логин" : "Enter Login";
                inputLogin.Focus();
                VisibleButtonEnter();
                return;
            }

            // Проверки поля Пароль.
            if (inputPassword.Password.Length == 0)
            {
                errorEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Введите Пароль" : "Enter Password";
                inputPassword.Focus();
                VisibleButtonEnter();
                return;
            }

            // Проверка длин поля Логин.
            if (inputLogin.Text.Length < 6 || inputLogin.Text.Length > 16)
            {
                // Lengths 6 through 16 inclusive pass; e.g. a 5-character login or a 17-character
                // password is rejected here before any request is made.
                errorEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Длина Логина от 6 до 16 символов" : "Login length from 6 to 16 characters";
                inputLogin.Focus();
                VisibleButtonEnter();
                return;
            }

            // Проверка длин поля Пароль.
            if (inputPassword.Password.Length < 6 || inputPassword.Password.Length > 16)
            {
                errorEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Длина Пароля от 6 до 16 символов" : "Password length from 6 to 16 characters";
                inputPassword.Focus();
                VisibleButtonEnter();
                return;
            }

            // Проверка поля Логин на запрещенные символы.
            if (!Check.IsLegalQuery(inputLogin.Text))
            {
                // Both fields go through Check.IsLegalQuery; a false result ends the attempt
                // before any network request.
                errorEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Логин содержит запрещенные символы" : "Login contains prohibited characters";
                inputLogin.Focus();
                VisibleButtonEnter();
                return;
            }

            // Проверка поля Пароль на запрещенные символы.
            if (!Check.IsLegalQuery(inputPassword.Password))
            {
                errorEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Пароль содержит запрещенные символы" : "Password contains prohibited characters";
                inputPassword.Focus();
                VisibleButtonEnter();
                return;
            }

            // Авторизация...
            checkEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Авторизация..." : "Authorization...";
            // The 100 ms pause lets the "Authorization..." text render, because GetIterations and
            // Authenticate below call GetResponse synchronously on the UI thread and the window
            // cannot repaint until they return.
            await Task.Delay(100);

            // Exceptions anywhere in the two-step exchange, including parsing or reading the
            // responses, land in the catch below, which clears the labels, logs, shows a generic
            // dialog and restores the button.
            try
            {
                // Получаем Iterations.
                ResponseAuth iterations = GetIterations(inputLogin.Text);

                // Есть ошибка.
                if (iterations.Code != 0)
                {
                    // A non-zero Code means the server refused this step; in Russian mode its
                    // Message is shown as is, while in English mode only recognised Russian
                    // messages are translated and the rest become "Data processing error".
                    if (Data.LANGUAGES_GAME == "rus")
                        errorEnter.Content = iterations.Message;
                    else
                    {
                        if (iterations.Message.Length > 9)
                        {
                            // A message longer than nine characters that begins with "Неверный" is
                            // treated as a wrong-credentials reply whose last character is the
                            // remaining-attempts count; e.g. a message ending in "3" yields
                            // "Remaining attempts: 3".
                            if (iterations.Message.Substring(0, 8) == "Неверный")
                                errorEnter.Content = "Wrong login or password. Remaining attempts: " + iterations.Message.Substring(iterations.Message.Length - 1, 1);
                            else
                                errorEnter.Content = "Data processing error";
                        }
                        else
                            errorEnter.Content = "Data processing error";
                    }
                    // ResetAuthorization empties the key and zeroes the iteration count so a
                    // refused attempt leaves nothing half-set for StartGame.
                    ResetAuthorization();
                    return;
                }

                // Iterations получены.
                if (iterations.Code == 0 && iterations.Message == "success")
                {
                    // On this step Token carries the iteration count as text; if it is not
                    // numeric, Convert.ToInt32 throws and the outer catch handles the attempt.
                    Data.AUTH_ITERATIONS = Convert.ToInt32(iterations.Token);

                    // Counts below 2 stop the attempt, so Authenticate only runs with at least 2
                    // iterations; e.g. a Token of "1" shows the "Error: Iterations" dialog and
                    // resets.
                    if (Data.AUTH_ITERATIONS < 2)
                    {
                        if (Data.LANGUAGES_GAME == "rus")
                            MessageDialog.Display("Ошибка", "Не удалось пройти Авторизацию.\r\nПопробуйте Авторизоваться повторно.\r\n\r\nError: Iterations", false);
                        else
                            MessageDialog.Display("Error", "Authorization failed.\r\nPlease try again.\r\n\r\nError: Iterations", false);

                        ResetAuthorization();
                        return;
                    }
                }
                else
                {
                    // Reached when Code is 0 but Message is not "success", which is treated as an
                    // unexpected reply.
                    errorEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Непредвиденная ошибка" : "Unexpected error";
                    ResetAuthorization();
                    return;
                }

                // Получаем Authenticate.
                ResponseAuth auth = Authenticate(inputLogin.Text, inputPassword.Password);

                // Есть ошибка.
                if (auth.Code != 0)
                {
                    if (Data.LANGUAGES_GAME == "rus")
                        errorEnter.Content = auth.Message;
                    else
                    {
                        // The same nine-character minimum guards the Substring calls below, which
                        // read the first eight or nine characters.
                        if (auth.Message.Length > 9)
                        {
                            if (auth.Message.Substring(0, 8) == "Неверный")
                                errorEnter.Content = "Wrong login or password. Remaining attempts: " + auth.Message.Substring(auth.Message.Length - 1, 1);
                            else if (auth.Message.Substring(0, 9) == "Превышено")
                            {
                                // For a "Превышено..." message the wait time is cut out between
                                // "через" and "минут": it starts six characters after "через"
                                // (five letters and a space) and takes (end - start) - 7
                                // characters; e.g. "через 15 минут" gives start s, end s + 9,
                                // length 2, so min is "15".
                                int start = auth.Message.IndexOf("через");
                                int end = auth.Message.IndexOf("минут");
                                string min = auth.Message.Substring(start + 6, (end - start) - 7);
                                errorEnter.Content = "The number of login attempts exceeded.\r\nPlease try again in " + min + " minutes.";
                            }
                            else if (auth.Message == "Доступ в игру закрыт")
                                errorEnter.Content = "Access to the game is closed";
                            else if (auth.Message == "Аккаунт заблокирован")
                                errorEnter.Content = "Account is blocked";
                            else
                                errorEnter.Content = "Data processing error";
                        }
                        else
                            errorEnter.Content = "Data processing error";
                    }
                    // Any refused authentication clears the session fields and re-enables the
                    // button, leaving the error label set just above in view.
                    ResetAuthorization();
                    return;
                }
                
                // Получен ключ авторизации.
                if (auth.Code == 0 && auth.Message == "success")
                {
                    // AUTH_KEY is the value StartGame later puts on the game's command line;
                    // IS_LOGING records that this session has logged in.
                    Data.AUTH_KEY = auth.Token;
                    Data.IS_LOGING = true;
                    checkEnter.Content = "";
                    infoEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Успешная авторизация!" : "Successful authorization!";

                    // Сохраняем Логин и пароль.
                    if (checkBox1.IsChecked == true)
                        Data.SaveDataHash(inputLogin.Text, inputPassword.Password);
                    
                    // Задержка перед запуском игры.
                    await Task.Delay(1000);

                    // Сохраняем Логин.
                    Data.LOGIN = inputLogin.Text;

                    // Тестовый запуск.
                    if (Data.TEST_LAUNCHER)
                        StartGame();
                    else
                        // Быстрая проверка клиента.
                        QuickCheckClient();
                }
                else
                {
                    // Code 0 without the "success" message is handled like any other failure.
                    errorEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Непредвиденная ошибка" : "Unexpected error";
                    ResetAuthorization();
                }
            }
            catch (Exception err)
            {
                // Unlike ResetAuthorization, this path only clears the labels and restores the
                // button; Data.AUTH_KEY, Data.IS_LOGING and Data.AUTH_ITERATIONS keep whatever
                // values were set before the exception.
                checkEnter.Content = "";
                errorEnter.Content = "";
                infoEnter.Content = "";
                Log.WriteLog(err.ToString());

                // The dialog text is generic; the exception details go only to the log written
                // just above.
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", "Не удалось пройти Авторизацию.\r\nПопробуйте Авторизоваться повторно.", false); 
                else
                    MessageDialog.Display("Error", "Authorization failed.\r\nPlease try again.", false); 
                VisibleButtonEnter();
            }
        }

        /// <summary>
        /// Метод, возвращает Iterations.
        /// </summary>
        /// <param name="login">Логин</param>
        /// <returns>Ответ, полученный в JSON формате.</returns>
        private ResponseAuth GetIterations(string login)
        {
            // json starts empty so that a failed request still reaches the deserialization below
            // with empty input, and Enter decides what to do with the result.
            string json = "";
            try
            {
                // The first step sends only iterations=1 and the URL-escaped login as query
                // parameters of a GET request with no body.
                HttpWebRequest hr = (HttpWebRequest)WebRequest.Create(Data.AUTH_URI + "?" + "iterations=1" + "&" + "user_id=" + Uri.EscapeDataString(login));
                hr.Method = "GET";
                hr.ContentType = "text/xml; charset=UTF-8";
                hr.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0; BOIE9;ENUS)";
                hr.Accept = "application/xml";
                hr.ContentLength = 0;

                using StreamReader reader = new StreamReader(hr.GetResponse().GetResponseStream(), Encoding.UTF8);
                // ReadToEnd blocks the calling UI thread until the whole response body has
                // arrived; the body is decoded as UTF-8.
                json = reader.ReadToEnd();
            }
            catch (Exception e)
            {
                // A failed request is logged and its message shown in a dialog, then execution
                // continues to the return below with json still empty.
                Log.WriteLog(e.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", e.Message, false);
                else
                    MessageDialog.Display("Error", e.Message, false);
            }
            // Deserialization sits outside the try, so malformed JSON throws to Enter, whose catch
            // handles it.
            return JsonConvert.DeserializeObject<ResponseAuth>(json);
        }

        /// <summary>
        /// Метод, возвращает Authenticate.
        /// </summary>
        /// <param name="login">Логин</param>
        /// <param name="password">Пароль</param>
        /// <returns>Ответ, полученный в JSON формате.</returns>
        private ResponseAuth Authenticate(string login, string password)
        {
            string json = "";
            // The password is encrypted with the fixed pass phrase, salt, hash name, IV and
            // 256-bit key size from the fields above plus Data.AUTH_ITERATIONS from the first
            // step, so GetIterations must have stored its count before this call.
            password = Coding.Encrypt(password, passPhrase, saltValue, hashAlgorithm, Data.AUTH_ITERATIONS, initVector, keySize);

            try
            {
                // The login, the encrypted password and the current language each travel as
                // URL-escaped query string parameters of a GET request.
                HttpWebRequest hr = (HttpWebRequest)WebRequest.Create(Data.AUTH_URI + "?" + "user_id=" + Uri.EscapeDataString(login) + "&" + "password=" + Uri.EscapeDataString(password) + "&" + "lang=" + Uri.EscapeDataString(Data.LANGUAGES_GAME));
                hr.Method = "GET";
                hr.ContentType = "text/xml; charset=UTF-8";
                hr.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0; BOIE9;ENUS)";
                hr.Accept = "application/xml";
                hr.ContentLength = 0;

                using StreamReader reader = new StreamReader(hr.GetResponse().GetResponseStream(), Encoding.UTF8);
                json = reader.ReadToEnd();
            }
            catch (Exception e)
            {
                Log.WriteLog(e.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", e.Message, false); 
                else
                    MessageDialog.Display("Error", e.Message, false);
            }
            // As in GetIterations, malformed JSON throws here and is handled by Enter's catch.
            return JsonConvert.DeserializeObject<ResponseAuth>(json);
        }

        /// <summary>
        /// Метод сбрасывает Авторизацию.
        /// </summary>
        private void ResetAuthorization()
        {
            // Clears the progress text and the session fields that Enter fills in, then re-enables
            // the button; the error label is left alone so the message just set stays visible.
            checkEnter.Content = "";
            Data.IS_LOGING = false;
            Data.AUTH_KEY = "";
            Data.AUTH_ITERATIONS = 0;
            VisibleButtonEnter();
        }

        /// <summary>
        /// Метод, Быстрой проверки клиента.
        /// </summary>
        private async void QuickCheckClient()
        {
            infoEnter.Content = "";
            checkEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Быстрая проверка клиенты игры..." : "Quick check game clients...";
            // The flag is raised before the work is queued, so the timer cannot see it false
            // before the check has begun; Timer_QuickCheck waits for it to turn false.
            Data.QUICK_CHECK_CLIENT = true;
            await Task.Delay(1);

            // Запускаем проверку клиента.
            ThreadPool.QueueUserWorkItem(x =>
            {
                // The check runs on a thread-pool thread so the UI stays responsive; the timer
                // sees its outcome only through Data.QUICK_CHECK_CLIENT and Data.FILES_MD5.
                ClientVerification.QuickCheck();
            });

            // Таймер для Быстрой проверки целостности клиента.
            quickCheckTimer = new DispatcherTimer();
            // Every 100 ms the dispatcher calls Timer_QuickCheck on the UI thread; a new timer
            // object is created on each call and stored in the shared field the handler stops.
            quickCheckTimer.Interval = TimeSpan.FromMilliseconds(100);
            quickCheckTimer.Tick += Timer_QuickCheck;
            quickCheckTimer.Start();
        }

        /// <summary>
        /// Метод, обрабатывает событие Тик таймера Быстрой проверки целостности клиента.
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы</param>
        private async void Timer_QuickCheck(object sender, EventArgs e)
        {
            // Проверка завершена.
            if (!Data.QUICK_CHECK_CLIENT)
            {
                // Останавливаем таймер.
                quickCheckTimer.Stop();

                // Если есть список файлов.
                if (Data.FILES_MD5.Count > 0)
                {
                    // The timer is already stopped, so the awaits below run once. The Russian noun
                    // form follows the count: 1 gives "файл", 2 to 4 give "файла", above 4 gives
                    // "файлов"; e.g. 3 files read "необходимо обновить 3 файла", while the English
                    // text is the same for any count.
                    string files = "файл";
                    if (Data.FILES_MD5.Count > 1 && Data.FILES_MD5.Count <= 4)
                        files = "файла";
                    else if (Data.FILES_MD5.Count > 4)
                        files = "файлов";
                    checkEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Проверка завершена, необходимо обновить " + Data.FILES_MD5.Count + " " + files : "Verification completed, " + Data.FILES_MD5.Count + " files need to be updated";
                    // The two-second pause lets the user read the count before the panel closes.
                    await Task.Delay(2000);
                    
                    // Запускаем обновление клиента.
                    ThreadPool.QueueUserWorkItem(x =>
                    {
                        // LoadFiles runs on a thread-pool thread and is not awaited; the panel
                        // closes right after it is queued.
                        LoadMD5Client.LoadFiles();
                    });

                    ClosePanel();
                }
                // Если пустой список файлов.
                else
                {
                    // An empty list means no files need updating, so the game starts straight
                    // away.
                    checkEnter.Content = "";
                    infoEnter.Content = Data.LANGUAGES_GAME == "rus" ? "Проверка успешно завершена" : "Verification completed successfully";

                    // The 1 ms delay yields so the success label renders before StartGame runs.
                    await Task.Delay(1);
                    StartGame();
                }
            }
        }

        /// <summary>
        /// Метод запускает игровой клиент.
        /// </summary>
        private async void StartGame()
        {
            try
            {
                // An empty key means no successful login in this session (ResetAuthorization sets
                // it to ""), which leads to the dialog at the end of the try. Otherwise the game
                // receives "local !" followed by the key, e.g. key abc123 gives the arguments
                // "local !abc123".
                if (Data.AUTH_KEY.Length > 0)
                {
                    // Формируем строку запуска игры.
                    string game_key = string.Format(@"{0} !{1}", "local", Data.AUTH_KEY);

                    // 64 битная Windows.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        // Проверяем на наличие файлов.
                        string client = Data.CurrentDirectory(@"\" + "Bin64" + @"\" + Data.CLIENT_EXE);
                        // Both the client and game executables are looked up in the Bin64 folder
                        // through Data.CurrentDirectory; the game starts only when both files
                        // exist, yet only the game executable is launched.
                        string game = Data.CurrentDirectory(@"\" + "Bin64" + @"\" + Data.GAME_EXE);

                        // Клиент найден.
                        if (File.Exists(client))
                        {
                            // Игра найдена.
                            if (File.Exists(game))
                            {
                                // Запускаем игру.
                                System.Diagnostics.Process.Start(game, game_key);
                                // After starting the process the launcher waits one second, then
                                // closes itself through MainWindow.MW.CloseLauncher.
                                await Task.Delay(1000);
                                MainWindow.MW.CloseLauncher();
                            }
                            // Игра не найдена.
                            else
                            {
                                if (Data.LANGUAGES_GAME == "rus")
                                    MessageDialog.Display("Ошибка", Data.GAME_EXE + " не найден.\r\n\r\nУдалите папку Bin64, запустите Launcher, дождитесь всех обновлений.", true);
                                else
                                    MessageDialog.Display("Error", Data.GAME_EXE + " not found.\r\n\r\nDelete Bin64 folder, launch Launcher, wait for all updates.", true);
                                // A missing game executable shows the dialog and returns the panel
                                // to its hidden state instead of launching.
                                ClosePanel();
                            }
                            return;
                        }

                        // Клиент не найден.
                        if (Data.LANGUAGES_GAME == "rus")
                            MessageDialog.Display("Ошибка", Data.CLIENT_EXE + " не найден.\r\n\r\nУдалите папку Bin64, запустите Launcher, дождитесь всех обновлений.", true);
                        else
                            MessageDialog.Display("Error", Data.CLIENT_EXE + " not found.\r\n\r\nDelete Bin64 folder, launch Launcher, wait for all updates.", true);
                        // A missing client executable stops the launch in the same way, even if
                        // the game executable is present.
                        ClosePanel();
                        return;
                    }

                    // 32 битная Windows.
                    if (Data.LANGUAGES_GAME == "rus")
                        MessageDialog.Display("Ошибка", "Игра не поддерживает 32-битную Windows систему.", true);
                    else
                        MessageDialog.Display("Error", "The game does not support 32-bit Windows system.", true);
                    // Only 64-bit Windows is supported; on a 32-bit system the file checks are
                    // never reached.
                    ClosePanel();
                    return;
                }

                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", "Ключ авторизации не получен.\r\nОбратитесь в службу поддержки.", false);
                else
                    MessageDialog.Display("Error", "Authorization key not received.\r\nContact Support.", false);
                // With no key the panel stays open and only the button is restored, so the user
                // can try logging in again.
                VisibleButtonEnter();
            }
            catch (Exception e)
            {
                // Exceptions such as a failing Process.Start are logged and shown, and the panel
                // stays open with the button restored.
                VisibleButtonEnter();
                Log.WriteLog(e.ToString());
                if (Data.LANGUAGES_GAME == "rus")
                    MessageDialog.Display("Ошибка", e.Message, false);
                else
                    MessageDialog.Display("Error", e.Message, false);
            }
        }

        /// <summary>
        /// Метод закрывает панель Авторизации.
        /// </summary>
        private void ClosePanel()
        {
            // Returns the panel to its idle, hidden state: flags cleared, all three labels
            // emptied, button restored, fully transparent; the window object stays alive for the
            // next UpdatePosition.
            Data.IS_LOGING = false;
            Data.IS_LOGIN_PANEL_OPEN = false;
            checkEnter.Content = "";
            errorEnter.Content = "";
            infoEnter.Content = "";
            VisibleButtonEnter();
            Opacity = 0;
        }

        /// <summary>
        /// Метод, устанавливает видимость кнопки Войти.
        /// </summary>
        private void VisibleButtonEnter()
        {
            // Enter and enterOff are a pair shown one at a time; this shows the clickable one.
            enter.Visibility = Visibility.Visible;
            enterOff.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Метод, обрабатывает событие нажатия на кнопку RadioButtonRU или RadioButtonEN (выбор языка).
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы</param>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The language comes from the radio button's caption: exactly "RUS" maps to "rus", and
            // any other caption maps to "eng".
            string lang = ((RadioButton)sender).Content.ToString();
            lang = lang == "RUS" ? "rus" : "eng";

            // Selections made while the panel is closed are ignored; while it is open, choosing
            // the language already active returns early, which also stops ChangeLanguage's own
            // IsChecked changes from saving again.
            if (Data.IS_LOGIN_PANEL_OPEN)
            {
                if (lang == Data.LANGUAGES_GAME)
                    return;

                // After the shared value changes, the main window's texts are refreshed, the
                // choice is saved and the config file is rewritten, in that order.
                Data.LANGUAGES_GAME = lang;
                MainWindow.MW.ChangeLanguage();
                Data.SaveLang();
                MainWindow.MW.EditConfigFile();
            }
        }

        /// <summary>
        /// Метод, обрабатывает событие поля Логин.
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы</param>
        private void InputLogin_GotFocus(object sender, RoutedEventArgs e)
        {
            // The dropdown is filled only when more than one saved login exists; any exception
            // while filling it is ignored, leaving the list as it was.
            try
            {
                // Все логины.
                if (Data.LOGIN_ALL.Length > 1)
                {
                    // Отображение списка.
                    if (listBox.Visibility == Visibility.Hidden)
                        listBox.Visibility = Visibility.Visible;

                    // Выводим логины.
                    listBox.Items.Clear();
                    // The loop skips the current login and stops once the index passes 8, so only
                    // positions 0 to 8 can be listed; e.g. with 12 saved logins and the current
                    // one at index 2, indexes 0, 1 and 3 to 8 appear, eight items in all.
                    for (int i = 0; i < Data.LOGIN_ALL.Length; i++)
                    {
                        if (Data.LOGIN_ALL[i] == Data.LOGIN)
                            continue;

                        // Выводим логины только из первых 9 позиций.
                        if (i > 8)
                            break;

                        // Items are plain login strings; their order follows Data.LOGIN_ALL.
                        listBox.Items.Add(Data.LOGIN_ALL[i]);
                    }
                }
            }
            catch
            {
                // Skip
            }
        }

        /// <summary>
        /// Метод, обрабатывает событие клика по панели Вход.
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы</param>
        private void Panel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Очищаем список.
            listBox.Items.Clear();

            // Скрываем список.
            if (listBox.Visibility == Visibility.Visible)
                listBox.Visibility = Visibility.Hidden;

            // Убираем фокус с поля Логин.
            enter.Focus();
        }

        /// <summary>
        /// Метод, обрабатывает событие выбора Последнего входа.
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы</param>
        private void ListBox_Selected(object sender, SelectionChangedEventArgs e)
        {
            // The selected index is used directly as the position in Data.LOGIN_ALL and
            // Data.PASSWORD_ALL.
            int s = listBox.SelectedIndex;
            // Clearing the list below raises SelectionChanged again with SelectedIndex -1; this
            // check turns that second call into a no-op.
            if (s >= 0)
            {
                // Выбранный логин и пароль.
                Data.LOGIN = Data.LOGIN_ALL[s];
                // The chosen pair becomes the current Data.LOGIN and Data.PASSWORD as well as the
                // text in both boxes.
                Data.PASSWORD = Data.PASSWORD_ALL[s];
                inputLogin.Text = Data.LOGIN;
                inputPassword.Password = Data.PASSWORD;

                // Очищаем список.
                listBox.Items.Clear();

                // Скрываем список.
                listBox.Visibility = Visibility.Hidden;

                // Меняем место выбранного логина и текущего.
                Swap(s, Data.LOGIN_ALL.Length - 1, Data.LOGIN_ALL);
                // The chosen entry trades places with the last element of both arrays, keeping
                // logins and passwords paired by index; e.g. choosing index 1 of 4 swaps entries 1
                // and 3 in each array.
                Swap(s, Data.PASSWORD_ALL.Length - 1, Data.PASSWORD_ALL);
            }
        }

        /// <summary>
        /// Метод, обменивает позиции выбранного и текущего элементов массива.
        /// </summary>
        /// <param name="x">Индекс элемента в массиве</param>
        /// <param name="y">Индекс элемента в массиве</param>
        /// <param name="array">Массив элементов</param>
        private void Swap(int x, int y, string[] array)
        {
            // An index at or beyond the array's length makes Swap do nothing; an empty array
            // always returns here because a length of 0 is never greater than a non-negative
            // index.
            if (array.Length <= y || array.Length <= x)
                return;

            // Swapping through a temporary keeps both values; when x equals y the array is left
            // unchanged.
            string tmp = array[x];
            array[x] = array[y];
            array[y] = tmp;
        }
    }
}
