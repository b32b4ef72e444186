/*
 * Edits a ProxySettings object given through Settings. Loading fills the inputs from it, OK writes
 * the inputs back into that same object and closes with a true result, and Cancel closes with
 * false and leaves it untouched. Settings has to be assigned before the window loads.
 */
namespace ActivationUi
{
	using System.Windows;
	using System.Windows.Media;
	using QlmWpfControls;

	internal partial class LoginDialog : Window
	{
		// DependencyProperties begin
		public static DependencyProperty AccentColorProperty = DependencyProperty.Register(nameof (AccentColor), typeof (Color), typeof (LoginDialog), new FrameworkPropertyMetadata(Colors.SteelBlue, FrameworkPropertyMetadataOptions.AffectsRender));

		public Color AccentColor
		{
			get
			{
				return (Color)GetValue(AccentColorProperty);
			}

			set
			{
				SetValue(AccentColorProperty, value);
			}
		}

		public static DependencyProperty HighlightColorProperty = DependencyProperty.Register(nameof (HighlightColor), typeof (Color), typeof (LoginDialog), new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.AffectsRender));

		public Color HighlightColor
		{
			get
			{
				return (Color)GetValue(HighlightColorProperty);
			}

			set
			{
				SetValue(HighlightColorProperty, value);
			}
		}

		public static DependencyProperty SettingsProperty = DependencyProperty.Register(nameof (Settings), typeof (ProxySettings), typeof (LoginDialog));

		public ProxySettings Settings
		{
			get
			{
				return GetValue(SettingsProperty) as ProxySettings;
			}

			set
			{
				SetValue(SettingsProperty, value);
			}
		}

		public LoginDialog()
		{
			this.InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			UseProxyCheckBox.IsChecked = Settings.UseProxyServer;
			HostTextBox.Text = Settings.ProxyServerAddress;
			PortTextBox.Text = Settings.PortNumber.ToString();
			UserNameTextBox.Text = Settings.UserName;
			DomainTextBox.Text = Settings.Domain;
			// The password is turned into plain text here only to fill the password box;
			// SecureStringReader gives an empty string for a null password.
			PasswordTextBox.Password = SecureStringReader.Read(Settings.Password);
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			int port;
			Settings.UseProxyServer = UseProxyCheckBox.IsChecked == true;
			Settings.ProxyServerAddress = HostTextBox.Text;
			// A port that does not parse keeps the old PortNumber, so "80a" leaves it as it was
			// while the other fields still update.
			if (int.TryParse(PortTextBox.Text, out port))
			{
				Settings.PortNumber = port;
			}
			Settings.UserName = UserNameTextBox.Text;
			Settings.Domain = DomainTextBox.Text;
			Settings.Password = PasswordTextBox.SecurePassword;
			// Setting DialogResult closes a dialog opened with ShowDialog, which then returns this
			// value.
			DialogResult = true;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
