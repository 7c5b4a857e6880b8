/*
 * Computes MD5 digests as lowercase hex strings, either of a string's UTF-8 bytes or of a whole
 * file's contents read through a stream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Launcher
{
    internal class Md5Hash
    {
        public static Stream file = Stream.Null; // Файл, который сейчас хешируется

        /// <summary>
        /// MD5 текста (UTF-8)
        /// </summary>
        public static string MD5Hash(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// MD5 содержимого файла
        /// </summary>
        public static string GetMd5Hash(string fileName)
        {
            // The opened stream is also stored in the static field, which keeps referring to it
            // after the using block disposes it.
            using (Stream stream = file = File.OpenRead(fileName))
            {
                return Convert.ToHexStringLower(MD5.HashData(stream));
            }
        }
    }
}
