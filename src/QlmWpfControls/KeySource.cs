namespace QlmWpfControls {
	internal static class KeySource {
		/// <summary>
		/// Gets the 32 character key of the control's encrypted settings.
		/// </summary>
		public static string GetKey() {
			return "QlmWpfControls.ProxySettings.Key";
		}
	}
}
