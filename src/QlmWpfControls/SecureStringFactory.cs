using System.Security;

namespace QlmWpfControls {
	internal static class SecureStringFactory {
		/// <summary>
		/// Copies the text into a new SecureString.
		/// </summary>
		public static SecureString Create(string text) {
			var secureString = new SecureString();
			foreach (char c in text) {
				secureString.AppendChar(c);
			}
			return secureString;
		}
	}
}
