using System.Security;

using QlmLicenseLib;

namespace QlmWpfControls {
	public class ProxySettings {
		/// <summary>
		/// Gets or sets the UseProxyServer.
		/// </summary>
		public bool UseProxyServer { get; set; }
		/// <summary>
		/// Gets or sets the ProxyServerAddress.
		/// </summary>
		public string ProxyServerAddress { get; set; }
		/// <summary>
		/// Gets or sets the UserName.
		/// </summary>
		public string UserName { get; set; }
		/// <summary>
		/// Gets or sets the Domain.
		/// </summary>
		public string Domain { get; set; }
		/// <summary>
		/// Gets or sets the PortNumber.
		/// </summary>
		public int PortNumber { get; set; }
		/// <summary>
		/// Gets or sets the UseDefaultCredentials.
		/// </summary>
		public bool UseDefaultCredentials { get; set; }
		/// <summary>
		/// Gets or sets the Password.
		/// </summary>
		public SecureString Password { get; set; }
	}
}
