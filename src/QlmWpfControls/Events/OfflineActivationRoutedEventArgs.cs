namespace QlmWpfControls.Events {
	public class OfflineActivationRoutedEventArgs : ActivationRoutedEventArgs {
		/// <summary>
		/// Gets or sets the IsOnline.
		/// </summary>
		public bool IsOnline { get; set; }
	}
}
