using System.Net;
using System.Security;

namespace QlmWpfControls {
	internal static class SecureStringReader {
		/// <summary>
		/// Reads the text of a SecureString; empty for null.
		/// </summary>
		public static string Read(SecureString secureString) {
			return new NetworkCredential(string.Empty, secureString).Password;
		}
	}
}
