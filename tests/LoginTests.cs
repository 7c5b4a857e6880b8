/*
 * xUnit tests for the login helpers: the character filter on queries, password encryption that
 * must decrypt with the same passphrase, salt, SHA256-based key derivation and IV, and the
 * saved-login store under the user's roaming folder. The storage test writes real files, so it
 * backs them up first and afterwards restores or deletes them.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Launcher.Tests
{
    public class LoginTests
    {
        // Login's own encryption parameters.
        const string PassPhrase = "PASSPHRASE_PLACEHOLDER";
        const string SaltValue = "SALT_PLACEHOLDER";
        const string InitVector = "PLACEHOLDER_IV16";

        [Fact]
        public void IsLegalQueryAllowsOnlyLatinLettersDigitsAndSigns()
        {
            // Underscore, @, dot and hyphen pass, while a single space or Cyrillic letter fails
            // the whole string.
            Assert.True(Check.IsLegalQuery("Player_01@mail.ru-x"));
            Assert.False(Check.IsLegalQuery("player 01"));
            Assert.False(Check.IsLegalQuery("playerЖ01"));
        }

        [Fact]
        public void EncryptGivesTextThatTheServerCanDecrypt()
        {
            string encrypted = Coding.Encrypt("secret12", PassPhrase, SaltValue, "SHA256", 1000, InitVector, 256);

            using Aes aes = Aes.Create();
            // The key is rebuilt independently with PasswordDeriveBytes at 1000 iterations and 32
            // bytes for AES-256, matching the arguments passed to Encrypt.
            aes.Key = new PasswordDeriveBytes(PassPhrase, Encoding.ASCII.GetBytes(SaltValue), "SHA256", 1000).GetBytes(32);
            byte[] plain = aes.DecryptCbc(Convert.FromBase64String(encrypted), Encoding.ASCII.GetBytes(InitVector));

            Assert.Equal("secret12", Encoding.UTF8.GetString(plain));
            // One extra iteration must change the ciphertext, showing that the iteration count
            // reaches the key derivation.
            Assert.NotEqual(encrypted, Coding.Encrypt("secret12", PassPhrase, SaltValue, "SHA256", 1001, InitVector, 256));
        }

        [Fact]
        public void SavedLoginsKeepEachLoginOnceWithItsNewestPassword()
        {
            // The private static roaming path is read by reflection, and the store file is that
            // path plus Data.
            string roaming = (string)typeof(Data).GetField("roaming", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string file = roaming + "Data";
            bool hadDir = Directory.Exists(roaming);
            byte[] before = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                Directory.CreateDirectory(roaming);
                // Emptying the file means only the three saves below shape the loaded lists.
                File.WriteAllText(file, "");

                Data.SaveDataHash("alpha01", "first1");
                Data.SaveDataHash("bravo02", "second2");
                // Saving alpha01 again should drop its first entry and append it after bravo02
                // with the newest password.
                Data.SaveDataHash("alpha01", "newest3");
                Data.LoadDataHash();

                Assert.Equal(new[] { "bravo02", "alpha01" }, Data.LOGIN_ALL);
                Assert.Equal(new[] { "second2", "newest3" }, Data.PASSWORD_ALL);
                Assert.Equal("alpha01", Data.LOGIN);
            }
            finally
            {
                if (before != null)
                    File.WriteAllBytes(file, before);
                else
                    File.Delete(file);
                if (!hadDir)
                    Directory.Delete(roaming, true);
            }
        }
    }
}
