/*
 * Checks that the graphic and sound option loaders parse XML files at the paths GameSetting
 * exposes into its static fields. Any existing files are saved before the test and restored
 * afterwards, and files the test created are deleted.
 */
using System.IO;
using Xunit;

namespace Launcher.Tests
{
    public class SettingTests
    {
        [Fact]
        public void LoadersReadGraphicAndSoundOptionFiles()
        {
            string[] names = { GameSetting.graphicFileName, GameSetting.soundFileName };
            byte[][] before = new byte[names.Length][];
            for (int i = 0; i < names.Length; i++)
                before[i] = File.Exists(names[i]) ? File.ReadAllBytes(names[i]) : null;
            try
            {
                // The graphic file's folder may not exist yet, so it is created before writing.
                new FileInfo(GameSetting.graphicFileName).Directory.Create();
                File.WriteAllText(GameSetting.graphicFileName,
                    "<GraphicOption>\r\n  <screensize screenwidth=\"1920\" screenheight=\"1080\" />\r\n  <shadowquality value=\"4\" />\r\n</GraphicOption>");
                File.WriteAllText(GameSetting.soundFileName,
                    "<SoundOption>\r\n  <totalvolume value=\"70\" />\r\n  <bgmvolume value=\"15\" />\r\n</SoundOption>");

                GameSetting.LoadGraphicOptionXml();
                GameSetting.LoadSoundOptionXml();

                // Each asserted value comes from the attribute of the same name in the XML above;
                // for example, screenwidth="1920" gives 1920.
                Assert.Equal(1920, GameSetting.screenWidth);
                Assert.Equal(1080, GameSetting.screenHeight);
                Assert.Equal(4, GameSetting.shadowQuality);
                Assert.Equal(70, GameSetting.totalVolume);
                Assert.Equal(15, GameSetting.bgmVolume);
            }
            finally
            {
                // Restores each file's earlier bytes, or deletes it if it did not exist before the
                // test.
                for (int i = 0; i < names.Length; i++)
                {
                    if (before[i] != null)
                        File.WriteAllBytes(names[i], before[i]);
                    else
                        File.Delete(names[i]);
                }
            }
        }
    }
}
