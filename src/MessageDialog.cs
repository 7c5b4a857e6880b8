using System.Windows;

namespace Launcher
{
    internal class MessageDialog
    {
        /// <summary>
        /// Модальное сообщение в потоке окна; с isQueryExit лаунчер после него закрывается
        /// </summary>
        public static void Display(string title, string text, bool isQueryExit = false)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                MessageBox.Show(text, title);

                if (isQueryExit)
                    MainWindow.MW.CloseLauncher();
            });
        }
    }
}
