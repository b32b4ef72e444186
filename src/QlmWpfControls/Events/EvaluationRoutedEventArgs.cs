namespace QlmWpfControls.Events {
	public class EvaluationRoutedEventArgs : OfflineActivationRoutedEventArgs {
		/// <summary>
		/// Gets or sets the Cancel.
		/// </summary>
		public bool Cancel { get; set; }
	}
}
