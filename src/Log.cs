/*
 * Appends timestamped entries to a per-day text file inside the Log folder of the current
 * directory. Nothing is written when that folder is absent, and any error while writing is
 * ignored.
 */
using System;
using System.IO;

namespace Launcher
{
    internal class Log        {
        private static readonly string         fileDir = Environment.CurrentDirectory + "\\Log";

        public static void WriteLog(string txt)        {
            try        {
                if (Directory.Exists(fileDir))            {
                    var date = DateTime.Now.ToString("dd-MM-yyyy");
                    var file = fileDir + "\\Log-" + date + ".txt";
                    // Each entry has a blank separator, the time and date, the text and a dashed
                    // line.
                    using var sw = File.Exists(file) ? File.AppendText(file) : File.CreateText(file);
                    sw.WriteLine("\r\n");
                    sw.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(), DateTime.Now.ToLongDateString());
                    sw.WriteLine(txt);
                    sw.WriteLine("-------------------------------");
                    sw.Close();
                }
            }            catch (Exception){}
        }
    }
}
