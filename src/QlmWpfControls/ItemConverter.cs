using System.Text;

namespace QlmWpfControls {
	internal static class ItemConverter {
		/// <summary>
		/// Converts the text to its UTF-8 bytes.
		/// </summary>
		public static byte[] Convert(string text) {
			return Encoding.UTF8.GetBytes(text);
		}
	}
}
