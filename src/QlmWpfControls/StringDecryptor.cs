/*
 * Reverses StringEncryptor: decodes the Base64 text, AES-CBC decrypts it with the same key and IV,
 * and reads the bytes as UTF-8.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace QlmWpfControls {
	internal static class StringDecryptor {
		/// <summary>
		/// Decrypts Base64 text written by StringEncryptor.
		/// </summary>
		public static string Decrypt(string text, byte[] key, byte[] iv) {
			using (var aes = Aes.Create()) {
				aes.Key = key;
				return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), iv));
			}
		}
	}
}
