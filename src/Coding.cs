/*
 * Encrypts UTF-8 text with Rijndael in CBC mode and returns Base64; PasswordDeriveBytes turns the
 * pass phrase, ASCII salt, hash name and iteration count into a keySize/8-byte key.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Launcher
{
	internal class Coding
	{
		public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
			byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
			byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
			byte[] keyBytes = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations).GetBytes(keySize / 8);
			// With the default 128-bit block, initVector must encode to 16 ASCII bytes; keySize
			// 256 gives a 32-byte key.
			ICryptoTransform transform = new RijndaelManaged
			{
				Mode = CipherMode.CBC
			}.CreateEncryptor(keyBytes, initVectorBytes);
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
			cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
			cryptoStream.FlushFinalBlock();
			byte[] cipherTextBytes = memoryStream.ToArray();
			memoryStream.Close();
			cryptoStream.Close();
			return System.Convert.ToBase64String(cipherTextBytes);
		}
	}
}
