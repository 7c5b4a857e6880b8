/*
 * Moves each file under a given folder, at any depth, from the temp staging folder onto the same
 * relative path in the current directory.
 */
using System;
using System.IO;

namespace Launcher.Start
{
    internal class SahData
    {
        /// <summary>
        /// Переносит файлы патча из папки temp на их места в папке игры
        /// </summary>
        public static void PatchFiles(DirectoryInfo dir)
        {
            string gameRootDir = Environment.CurrentDirectory;
            string tempDir = Path.Combine(gameRootDir, "temp");

            foreach (FileInfo file in dir.GetFiles("*", SearchOption.AllDirectories))
            {
                // The path is taken relative to temp rather than to dir, so temp/Bin64/x.dll lands
                // at Bin64/x.dll even when dir is Bin64.
                Data.ERR_FILE_NAME = Path.GetRelativePath(tempDir, file.FullName);
                string newFile = Path.Combine(gameRootDir, Data.ERR_FILE_NAME);

                Helper.AddDir(Path.GetDirectoryName(newFile));
                // MoveTo without an overwrite flag throws if the target exists, so the old file is
                // removed first.
                Helper.DeleteFile(newFile);
                file.MoveTo(newFile);
            }
        }
    }
}
