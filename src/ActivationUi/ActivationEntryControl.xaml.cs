/*
 * Declares an input control for activation details whose values live in dependency properties, so
 * its XAML and a host can bind to them. Pressing OK raises the bubbling ActivationCompleted routed
 * event from the control, so a parent element can react without holding a reference to it. Every
 * value set on UserName goes through CoerceKeyValue, which keeps only whole numbers from 0 to
 * 65535, stored as normalized text.
 */
namespace ActivationUi
{
	using System;
	using System.ComponentModel.Design;
	using System.Security;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Interop;
	using System.Windows.Media;
	using QlmWpfControls;

	internal partial class ActivationEntryControl : UserControl
	{
		// DependencyProperties begin
		public static DependencyProperty LicenseKeyProperty = DependencyProperty.Register(nameof (LicenseKey), typeof (string), typeof (ActivationEntryControl));

		public string LicenseKey
		{
			get
			{
				return GetValue(LicenseKeyProperty) as string;
			}

			set
			{
				SetValue(LicenseKeyProperty, value);
			}
		}

		public static DependencyProperty ProductKeyProperty = DependencyProperty.Register(nameof (ProductKey), typeof (string), typeof (ActivationEntryControl));

		public string ProductKey
		{
			get
			{
				return GetValue(ProductKeyProperty) as string;
			}

			set
			{
				SetValue(ProductKeyProperty, value);
			}
		}

		/// <summary>
		/// The property has no default value, so the getter gives null until a SecureString is set.
		/// </summary>
		public static DependencyProperty PasswordProperty = DependencyProperty.Register(nameof (Password), typeof (System.Security.SecureString), typeof (ActivationEntryControl));

		public SecureString Password
		{
			get
			{
				return GetValue(PasswordProperty) as SecureString;
			}

			set
			{
				SetValue(PasswordProperty, value);
			}
		}

		public static DependencyProperty CompanyNameProperty = DependencyProperty.Register(nameof (CompanyName), typeof (string), typeof (ActivationEntryControl));

		public string CompanyName
		{
			get
			{
				return (string)GetValue(CompanyNameProperty);
			}

			set
			{
				SetValue(CompanyNameProperty, value);
			}
		}

		/// <summary>
		/// AffectsRender makes a change redraw the control, and the default is black; BorderColor
		/// below works the same way with white.
		/// </summary>
		public static DependencyProperty HighlightColorProperty = DependencyProperty.Register(nameof (HighlightColor), typeof (System.Windows.Media.Color), typeof (ActivationEntryControl), new FrameworkPropertyMetadata(System.Windows.Media.Colors.Black, FrameworkPropertyMetadataOptions.AffectsRender));

		public System.Windows.Media.Color HighlightColor
		{
			get
			{
				return (System.Windows.Media.Color)GetValue(HighlightColorProperty);
			}

			set
			{
				SetValue(HighlightColorProperty, value);
			}
		}

		public static DependencyProperty BorderColorProperty = DependencyProperty.Register(nameof (BorderColor), typeof (System.Windows.Media.Color), typeof (ActivationEntryControl), new FrameworkPropertyMetadata(System.Windows.Media.Colors.White, FrameworkPropertyMetadataOptions.AffectsRender));

		public System.Windows.Media.Color BorderColor
		{
			get
			{
				return (System.Windows.Media.Color)GetValue(BorderColorProperty);
			}

			set
			{
				SetValue(BorderColorProperty, value);
			}
		}

		public static DependencyProperty ShowAdvancedProperty = DependencyProperty.Register(nameof (ShowAdvanced), typeof (bool), typeof (ActivationEntryControl), new PropertyMetadata(false));

		public bool ShowAdvanced
		{
			get
			{
				return (bool)GetValue(ShowAdvancedProperty);
			}

			set
			{
				SetValue(ShowAdvancedProperty, value);
			}
		}

		/// <summary>
		/// No change callback is given, only the coercion, so every value set is passed through
		/// CoerceKeyValue before it is stored.
		/// </summary>
		public static DependencyProperty UserNameProperty = DependencyProperty.Register(nameof (UserName), typeof (string), typeof (ActivationEntryControl), new PropertyMetadata(null, null, new CoerceValueCallback(CoerceKeyValue)));

		public string UserName
		{
			get
			{
				return (string)GetValue(UserNameProperty);
			}

			set
			{
				SetValue(UserNameProperty, value);
			}
		}

		public static DependencyProperty IsBusyProperty = DependencyProperty.Register(nameof (IsBusy), typeof (bool), typeof (ActivationEntryControl), new PropertyMetadata(false));

		public bool IsBusy
		{
			get
			{
				return (bool)GetValue(IsBusyProperty);
			}

			set
			{
				SetValue(IsBusyProperty, value);
			}
		}

		/// <summary>
		/// Bubbling routing sends the event from this control up through its ancestors, where a
		/// handler can be attached by this event's identifier.
		/// </summary>
		public static readonly RoutedEvent ActivationRequestedEvent = EventManager.RegisterRoutedEvent(nameof (ActivationRequested), RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (QlmActivationControl));

		// Provide CLR accessors for the event
		public event RoutedEventHandler ActivationRequested
		{
			add
			{
				AddHandler(ActivationRequestedEvent, value);
			}

			remove
			{
				RemoveHandler(ActivationRequestedEvent, value);
			}
		}

		public static readonly RoutedEvent ActivationCompletedEvent = EventManager.RegisterRoutedEvent(nameof (ActivationCompleted), RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (QlmActivationControl));

		// Provide CLR accessors for the event
		public event RoutedEventHandler ActivationCompleted
		{
			add
			{
				AddHandler(ActivationCompletedEvent, value);
			}

			remove
			{
				RemoveHandler(ActivationCompletedEvent, value);
			}
		}

		public ActivationEntryControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The event carries this control as its source, so a handler further up the tree can tell
		/// which entry control finished.
		/// </summary>
		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(ActivationCompletedEvent, this));
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			RaiseEvent(new RoutedEventArgs(ActivationCompletedEvent, this));
		}

		/// <summary>
		/// Returning DependencyProperty.UnsetValue rejects the new value, and the property keeps
		/// its previous one. Accepted input comes back as the integer's own text, so "007" is
		/// stored as "7", while "-1", "70000" and "abc" are all rejected.
		/// </summary>
		public static object CoerceKeyValue(DependencyObject d, object value)
		{
			// A null value is rejected like any other bad input, so it cannot replace a number
			// that is already set.
			if (value == null)
			{
				return DependencyProperty.UnsetValue;
			}

			var strVal = value.ToString();
			int intValue;
			// int.TryParse with its defaults allows surrounding spaces and a leading sign, so "
			// +42 " passes and becomes "42".
			if (!int.TryParse(strVal, out intValue))
			{
				return DependencyProperty.UnsetValue;
			}

			if (intValue < 0)
			{
				return DependencyProperty.UnsetValue;
			}

			// 65535 is the largest value kept; 65536 is rejected.
			if (intValue > System.UInt16.MaxValue)
			{
				return DependencyProperty.UnsetValue;
			}

			return intValue.ToString();
		}
	}
}
