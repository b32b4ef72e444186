using System;
using System.Security.Cryptography;
using System.Text;

namespace QlmWpfControls {
	internal static class StringEncryptor {
		/// <summary>
		/// Encrypts the text with AES and returns it as Base64.
		/// </summary>
		public static string Encrypt(string text, byte[] key, byte[] iv) {
			using (var aes = Aes.Create()) {
				aes.Key = key;
				return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv));
			}
		}
	}
}
