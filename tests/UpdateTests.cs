/*
 * xUnit tests for the update path: reading numbers and MD5 strings out of version and hash text,
 * hashing text and files, and moving staged patch files into the game folder. The assembly-wide
 * attribute turns off parallel test runs, since tests here and in other classes change the
 * process's current directory and shared files.
 */
using System;
using System.IO;
using Launcher.Start;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void ReadUrlReadsUpdateVersionNumbers()
        {
            string ver = "[Version]\r\nUpdaterVersion=12\r\nPatchFileVersion=345\r\nServerState=0\r\n";

            Assert.Equal(12, IniFile.ReadUrl(ver, "UpdaterVersion"));
            Assert.Equal(345, IniFile.ReadUrl(ver, "PatchFileVersion"));
            Assert.Equal(0, IniFile.ReadUrl(ver, "ServerState"));
            // A key absent from the text yields -1 rather than an exception.
            Assert.Equal(-1, IniFile.ReadUrl(ver, "LauncherVersion"));
        }

        [Fact]
        public void ReadUrlStrMD5ReadsPatchHashWithoutLineEnd()
        {
            string hashes = "ps0001.patch=0cc175b9c0f1b6a831c399e269772661\r\nps0002.patch=900150983cd24fb0d6963f7d28e17f72\r\n";

            // The value must come back without the trailing \r\n, and a missing name yields an
            // empty string.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", IniFile.ReadUrlStrMD5(hashes, "ps0002.patch"));
            Assert.Equal("", IniFile.ReadUrlStrMD5(hashes, "ps0003.patch"));
        }

        [Fact]
        public void Md5HashGivesLowercaseHexOfTextAndOfFile()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "abc");
            try
            {
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5Hash.MD5Hash("abc"));
                // WriteAllText writes "abc" as three UTF-8 bytes with no byte order mark, so the
                // file digest must match the text digest.
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5Hash.GetMd5Hash(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PatchFilesMovesStagedFilesOverTheGameFolder()
        {
            string game = Directory.CreateTempSubdirectory().FullName;
            string before = Environment.CurrentDirectory;
            try
            {
                Directory.CreateDirectory(Path.Combine(game, "Bin64"));
                File.WriteAllText(Path.Combine(game, "Bin64", "x.dll"), "old");
                string temp = Path.Combine(game, "temp");
                Directory.CreateDirectory(Path.Combine(temp, "Bin64"));
                File.WriteAllText(Path.Combine(temp, "Bin64", "x.dll"), "new");
                File.WriteAllText(Path.Combine(temp, "y.ini"), "top");
                // PatchFiles takes both the game root and temp from the current directory, so it
                // is pointed at the scratch folder here and reset in finally.
                Environment.CurrentDirectory = game;

                DirectoryInfo dir = new DirectoryInfo(temp);
                // Subfolders are patched first, then the temp root; the root search covers all
                // depths, so by then only y.ini is left for it.
                foreach (var subDir in dir.GetDirectories())
                    SahData.PatchFiles(subDir);
                SahData.PatchFiles(dir);

                Assert.Equal("new", File.ReadAllText(Path.Combine(game, "Bin64", "x.dll")));
                Assert.Equal("top", File.ReadAllText(Path.Combine(game, "y.ini")));
                // Folders under temp remain, but no file may be left behind.
                Assert.Empty(dir.GetFiles("*", SearchOption.AllDirectories));
            }
            finally
            {
                Environment.CurrentDirectory = before;
                Directory.Delete(game, true);
            }
        }
    }
}
