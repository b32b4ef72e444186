namespace QlmWpfControls {
	internal static class IvProvider {
		/// <summary>
		/// Gets the 16 byte initialization vector of the control's encrypted settings.
		/// </summary>
		public static byte[] GetIv() {
			return new byte[] { 0x51, 0x6C, 0x6D, 0x57, 0x70, 0x66, 0x43, 0x6F, 0x6E, 0x74, 0x72, 0x6F, 0x6C, 0x73, 0x49, 0x56 };
		}
	}
}
