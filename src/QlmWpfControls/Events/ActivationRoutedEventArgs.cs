using System.Windows;

using QlmLicenseLib;

namespace QlmWpfControls.Events {
	public class ActivationRoutedEventArgs : RoutedEventArgs {
		/// <summary>
		/// Gets or sets the QlmLicenseStatus.
		/// </summary>
		public ELicenseStatus QlmLicenseStatus { get; set; }
		/// <summary>
		/// Gets or sets the QlmIsLicenseValid.
		/// </summary>
		public bool QlmIsLicenseValid { get; set; }
		/// <summary>
		/// Gets or sets the QlmLicenseKey.
		/// </summary>
		public string QlmLicenseKey { get; set; }
		/// <summary>
		/// Gets or sets the QlmComputerKey.
		/// </summary>
		public string QlmComputerKey { get; set; }
		/// <summary>
		/// Gets or sets the QlmComputerID.
		/// </summary>
		public string QlmComputerID { get; set; }
	}
}
