/*
 * Wraps a license library object in a WPF activation form. Dependency properties describe the
 * product and where keys are stored, and InitializeLicense builds the license object from them
 * whenever a definition property has marked it dirty. On construction, and whenever the control
 * becomes visible with a dirty definition, LoadData reads the stored keys, validates them and
 * restores the encrypted proxy settings. Activate tries a local activation and, when the key still
 * needs activation while online, falls back to the web service in ActivateLicense. Results land in
 * ResultMessage, LicenseActivationStatus and the cached status behind QlmIsLicenseValid, and
 * bubbling routed events report activation, closing and online/offline switches to the host.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using QlmWpfControls.Resources;
using System.Security;

namespace QlmWpfControls
{
    public partial class QlmActivationControl : UserControl
    {
        #region Fields

        /// <summary>
        /// Set by MarkLicenseDirty when a product-definition property changes and cleared once
        /// InitializeLicense has rebuilt the license object. It also gates the reload in
        /// UserControl_IsVisibleChanged.
        /// </summary>
        private bool licenseDefinitionDirty;

        /// <summary>
        /// Shared by every validation, activation and storage call. Definition changes replace it
        /// through InitializeLicense, while several property callbacks write straight into the
        /// current instance.
        /// </summary>
        private QlmLicenseLib.QlmLicense license;

        /// <summary>
        /// Proxy state is shared between two methods. LoadData fills it from the saved settings
        /// file, and Button_Click_ProxySettings edits it through the dialog and writes it back.
        /// </summary>
        protected bool proxyEnabled;
        protected string proxyUser = string.Empty;
        protected string proxyDomain = string.Empty;
        protected string proxyHost = string.Empty;
        /// <summary>
        /// Stays 80 until a saved six-field settings string or an in-range dialog value replaces
        /// it.
        /// </summary>
        protected int proxyPort = 80;
        /// <summary>
        /// Replaced rather than modified whenever settings are loaded or the dialog returns a
        /// password.
        /// </summary>
        protected SecureString proxyPwd = new SecureString();

        #endregion

        #region Constructors

        /// <summary>
        /// The license object must exist before LoadData, which calls into it at once. Values a
        /// host assigns after construction are not seen by this first load. Those registered with
        /// MarkLicenseDirty cause a rebuild and reload when the control next becomes visible.
        /// </summary>
        public QlmActivationControl()
        {
            InitializeComponent();
            InitializeLicense();
            LoadData();
        }

        #endregion

        #region Router Events and Event Handlers

        /// <summary>
        /// QlmActivate handlers receive the status, validity, keys and computer ID as they stand
        /// after an activation attempt.
        /// </summary>
        public delegate void QlmActivateHandler(object sender, QlmWpfControls.Events.ActivationRoutedEventArgs e);

        /// <summary>
        /// Uses bubble routing, so handlers on any ancestor element, such as the hosting window,
        /// receive it.
        /// </summary>
        public static readonly RoutedEvent QlmActivateEvent = EventManager.RegisterRoutedEvent("QlmActivate", RoutingStrategy.Bubble, typeof(QlmActivateHandler), typeof(QlmActivationControl));

        public event QlmActivateHandler QlmActivate
        {
            add { AddHandler(QlmActivateEvent, value); }
            remove { RemoveHandler(QlmActivateEvent, value); }
        }

        /// <summary>
        /// Raised by the Close button. The control closes nothing itself, so the host must handle
        /// this event.
        /// </summary>
        public static readonly RoutedEvent QlmCloseEvent = EventManager.RegisterRoutedEvent("QlmClose", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(QlmActivationControl));

        public event RoutedEventHandler QlmClose
        {
            add { AddHandler(QlmCloseEvent, value); }
            remove { RemoveHandler(QlmCloseEvent, value); }
        }

        /// <summary>
        /// QlmOfflineActivation is raised both by IsOnlineChanged and by OnQlmOfflineActivation. In
        /// both cases the arguments carry the opposite of the control's IsOnline flag.
        /// </summary>
        public delegate void QlmOfflineActivationHandler(object sender, QlmWpfControls.Events.OfflineActivationRoutedEventArgs e);

        public static readonly RoutedEvent QlmOfflineActivationEvent = EventManager.RegisterRoutedEvent("QlmOfflineActivation", RoutingStrategy.Bubble, typeof(QlmOfflineActivationHandler), typeof(QlmActivationControl));

        public event RoutedEventHandler QlmOfflineActivation
        {
            add { AddHandler(QlmOfflineActivationEvent, value); }
            remove { RemoveHandler(QlmOfflineActivationEvent, value); }
        }

        public delegate void QlmEvaluationHandler(object sender, QlmWpfControls.Events.OfflineActivationRoutedEventArgs e);

        public static readonly RoutedEvent QlmEvaluateEvent = EventManager.RegisterRoutedEvent("QlmEvaluate", RoutingStrategy.Bubble, typeof(QlmEvaluationHandler), typeof(QlmActivationControl));

        /// <summary>
        /// Hidden from the property browser. No code in this class calls OnQlmEvaluate, so this
        /// event fires only when other code invokes that public method.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public event RoutedEventHandler QlmEvaluate
        {
            add { AddHandler(QlmEvaluateEvent, value); }
            remove { RemoveHandler(QlmEvaluateEvent, value); }
        }

        /// <summary>
        /// Snapshots the state after Activate finishes. QlmLicenseStatus returns the cached status
        /// if one has been set, and otherwise asks the license object. The keys and computer ID are
        /// read from the properties at raise time.
        /// </summary>
        private void OnQlmActivate(object sender, EventArgs e)
        {
            var newEventArgs = new Events.ActivationRoutedEventArgs();
            newEventArgs.RoutedEvent = QlmActivateEvent;
            newEventArgs.QlmLicenseStatus = QlmLicenseStatus;
            newEventArgs.QlmIsLicenseValid = QlmIsLicenseValid;
            newEventArgs.QlmLicenseKey = ActivationKey;
            newEventArgs.QlmComputerKey = MachineKey;
            newEventArgs.QlmComputerID = QlmComputerID;
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Public, so hosts can send the close notification without the button. The event is raised
        /// with the control as its source.
        /// </summary>
        public void OnQlmClose(object sender, EventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(QlmCloseEvent, this));
        }

        /// <summary>
        /// Cancel starts false. Handlers may set it, but no code here reads it back after
        /// RaiseEvent.
        /// </summary>
        public void OnQlmEvaluate(object sender, EventArgs e)
        {
            var newEventArgs = new Events.EvaluationRoutedEventArgs();
            newEventArgs.RoutedEvent = QlmEvaluateEvent;
            newEventArgs.Source = this;
            newEventArgs.Cancel = false;
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Fills the same fields as the activation event plus the negated online flag. For example,
        /// a control with IsOnline true sends false in the arguments.
        /// </summary>
        public void OnQlmOfflineActivation(object sender, EventArgs e)
        {
            var newEventArgs = new Events.OfflineActivationRoutedEventArgs();
            newEventArgs.RoutedEvent = QlmOfflineActivationEvent;
            newEventArgs.Source = this;
            newEventArgs.IsOnline = !IsOnline;
            newEventArgs.QlmLicenseStatus = QlmLicenseStatus;
            newEventArgs.QlmIsLicenseValid = QlmIsLicenseValid;
            newEventArgs.QlmLicenseKey = ActivationKey;
            newEventArgs.QlmComputerKey = MachineKey;
            newEventArgs.QlmComputerID = QlmComputerID;
            RaiseEvent(newEventArgs);
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// A change to any property registered with MarkLicenseDirty leaves the current license
        /// object untouched and only flags it. The new value takes effect at the next
        /// InitializeLicense call, which runs at the start of every validation and activation.
        /// </summary>
        public static DependencyProperty QlmValidateCertificateProperty = DependencyProperty.Register("QlmValidateCertificate", typeof(bool), typeof(QlmActivationControl), new PropertyMetadata(true, new PropertyChangedCallback(MarkLicenseDirty)));
        public static DependencyProperty QlmProductIDProperty = DependencyProperty.Register("QlmProductID", typeof(int), typeof(QlmActivationControl), new PropertyMetadata(1, new PropertyChangedCallback(MarkLicenseDirty)));
        public static DependencyProperty QlmProductNameProperty = DependencyProperty.Register("QlmProductName", typeof(string), typeof(QlmActivationControl), new PropertyMetadata("<product name>", new PropertyChangedCallback(MarkLicenseDirty)));
        public static DependencyProperty QlmMajorVersionProperty = DependencyProperty.Register("QlmMajorVersion", typeof(int), typeof(QlmActivationControl), new PropertyMetadata(1, new PropertyChangedCallback(MarkLicenseDirty)));
        public static DependencyProperty QlmMinorVersionProperty = DependencyProperty.Register("QlmMinorVersion", typeof(int), typeof(QlmActivationControl), new PropertyMetadata(0, new PropertyChangedCallback(MarkLicenseDirty)));
        public static DependencyProperty QlmEncryptionKeyProperty = DependencyProperty.Register("QlmEncryptionKey", typeof(string), typeof(QlmActivationControl), new PropertyMetadata(new PropertyChangedCallback(MarkLicenseDirty)));
        public static DependencyProperty QlmGUIDProperty = DependencyProperty.Register("QlmGUID", typeof(string), typeof(QlmActivationControl), new PropertyMetadata("{00000000-0000-0000-0000-000000000000}", new PropertyChangedCallback(MarkLicenseDirty)));
        public static DependencyProperty QlmCommunicationEncryptionKeyProperty = DependencyProperty.Register("QlmCommunicationEncryptionKey", typeof(string), typeof(QlmActivationControl), new PropertyMetadata("<communication encryption key>", new PropertyChangedCallback(MarkLicenseDirty)));
        /// <summary>
        /// The version, public key, key storage, evaluation scope, registry override, multibyte and
        /// machine-level callbacks push the new value into the existing license object at once. Of
        /// these, only the public key also marks the definition dirty.
        /// </summary>
        public static DependencyProperty QlmVersionProperty = DependencyProperty.Register("QlmVersion", typeof(string), typeof(QlmActivationControl), new PropertyMetadata("<qlm version>", new PropertyChangedCallback(VersionChanged)));
        public static DependencyProperty QlmPublicKeyProperty = DependencyProperty.Register("QlmPublicKey", typeof(string), typeof(QlmActivationControl), new PropertyMetadata("<public key>", new PropertyChangedCallback(QlmPublicKeyChanged)));
        public static DependencyProperty QlmStoreKeysLocationProperty = DependencyProperty.Register("QlmStoreKeysLocation", typeof(QlmLicenseLib.EStoreKeysTo), typeof(QlmActivationControl), new PropertyMetadata(QlmLicenseLib.EStoreKeysTo.ERegistry, new PropertyChangedCallback(QlmStoreKeysLocationChanged)));
        public static DependencyProperty QlmStoreKeysOptionsProperty = DependencyProperty.Register("QlmStoreKeysOptions", typeof(QlmLicenseLib.EStoreKeysOptions), typeof(QlmActivationControl), new PropertyMetadata(QlmLicenseLib.EStoreKeysOptions.EStoreKeysPerUserAndMachine, new PropertyChangedCallback(QlmStoreKeysOptionsChanged)));
        public static DependencyProperty QlmEvaluationPerUserProperty = DependencyProperty.Register("QlmEvaluationPerUser", typeof(bool), typeof(QlmActivationControl), new PropertyMetadata(true, new PropertyChangedCallback(QlmEvaluationPerUserChanged)));
        public static DependencyProperty QlmOverrideKeyStoreRegistryProperty = DependencyProperty.Register("QlmOverrideKeyStoreRegistry", typeof(string), typeof(QlmActivationControl), new PropertyMetadata(string.Empty, new PropertyChangedCallback(QlmOverrideKeyStoreRegistryChanged)));
        public static DependencyProperty QlmEnableMultiByteProperty = DependencyProperty.Register("QlmEnableMultiByte", typeof(bool), typeof(QlmActivationControl), new PropertyMetadata(true, new PropertyChangedCallback(QlmEnableMultiByteChanged)));
        public static DependencyProperty QlmEnableSoapExtensionProperty = DependencyProperty.Register("QlmEnableSoapExtension", typeof(bool), typeof(QlmActivationControl), new PropertyMetadata(true, new PropertyChangedCallback(MarkLicenseDirty)));
        /// <summary>
        /// Computer ID, keys, status, result text and the online flag are private dependency
        /// properties. This keeps per-form state in the property system, where change callbacks can
        /// react to it, while keeping it off the public surface.
        /// </summary>
        private static DependencyProperty QlmComputerIDProperty = DependencyProperty.Register("QlmComputerID", typeof(string), typeof(QlmActivationControl), new PropertyMetadata(new PropertyChangedCallback(QlmComputerIDChanged)));
        /// <summary>
        /// FormatLicenseKey passes these group sizes to SeparateLicenseKeyGroup. They matter only
        /// when QlmFormatLicenseKey is true.
        /// </summary>
        public static DependencyProperty QlmFormatLicenseKeyGroupSizeProperty = DependencyProperty.Register("QlmFormatLicenseKeyGroupSize", typeof(int), typeof(QlmActivationControl), new PropertyMetadata(5));
        public static DependencyProperty QlmFormatLicenseKeyMaxGroupSizeProperty = DependencyProperty.Register("QlmFormatLicenseKeyMaxGroupSize", typeof(int), typeof(QlmActivationControl), new PropertyMetadata(5));
        /// <summary>
        /// Defaults to false, so keys are shown and stored as trimmed text without grouping.
        /// </summary>
        public static DependencyProperty QlmFormatLicenseKeyProperty = DependencyProperty.Register("QlmFormatLicenseKey", typeof(bool), typeof(QlmActivationControl));
        public static DependencyProperty QlmFavorMachineLevelLicenseKeyProperty = DependencyProperty.Register("QlmFavorMachineLevelLicenseKey", typeof(bool), typeof(QlmActivationControl), new PropertyMetadata(false, new PropertyChangedCallback(FavorMachineLevelLicenseKeyChanged)));
        /// <summary>
        /// Sent with each online activation request. It is empty by default and not exposed
        /// publicly.
        /// </summary>
        private static DependencyProperty QlmUserDataProperty = DependencyProperty.Register("QlmUserData", typeof(string), typeof(QlmActivationControl), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Null means there is no outcome to show. ValidateLicenseKey resets it to null when called
        /// without status updates.
        /// </summary>
        private static DependencyProperty LicenseActivationStatusProperty = DependencyProperty.Register("LicenseActivationStatus", typeof(Nullable<ActivationStatus>), typeof(QlmActivationControl), new PropertyMetadata(null));
        public static DependencyProperty QlmLogoTextProperty = DependencyProperty.Register("QlmLogoText", typeof(string), typeof(QlmActivationControl), new PropertyMetadata(QlmActivationControlUserInterface.LogoText));
        /// <summary>
        /// The default image comes from a pack URI inside this assembly. As a metadata default, one
        /// BitmapImage instance is shared by every control that does not set its own.
        /// </summary>
        public static DependencyProperty QlmLogoImageProperty = DependencyProperty.Register("QlmLogoImage", typeof(ImageSource), typeof(QlmActivationControl), new FrameworkPropertyMetadata(new BitmapImage(new Uri("pack://application:,,,/QlmWpfControls;component/Images/logo.png")), FrameworkPropertyMetadataOptions.AffectsRender, null, null));
        public static DependencyProperty QlmLogoFontFamilyProperty = DependencyProperty.Register("QlmLogoFontFamily", typeof(FontFamily), typeof(QlmActivationControl), new PropertyMetadata(new FontFamily("<font family>")));
        public static DependencyProperty QlmLogoFontSizeProperty = DependencyProperty.Register("QlmLogoFontSize", typeof(double), typeof(QlmActivationControl), new PropertyMetadata(18d));
        public static DependencyProperty QlmLogoFontWeightProperty = DependencyProperty.Register("QlmLogoFontWeight", typeof(FontWeight), typeof(QlmActivationControl), new PropertyMetadata(FontWeights.Bold));
        public static DependencyProperty QlmHeaderBackColorProperty = DependencyProperty.Register("QlmHeaderBackColor", typeof(Color), typeof(QlmActivationControl), new FrameworkPropertyMetadata(Colors.SteelBlue, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty QlmHeaderBackColor2Property = DependencyProperty.Register("QlmHeaderBackColor2", typeof(Color), typeof(QlmActivationControl), new FrameworkPropertyMetadata(Colors.LightSteelBlue, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty QlmFormBackColorProperty = DependencyProperty.Register("QlmFormBackColor", typeof(Color), typeof(QlmActivationControl), new FrameworkPropertyMetadata(Colors.WhiteSmoke, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty QlmFormBackColor2Property = DependencyProperty.Register("QlmFormBackColor2", typeof(Color), typeof(QlmActivationControl), new FrameworkPropertyMetadata(Colors.White, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty QlmProxyButtonVisibleProperty = DependencyProperty.Register("QlmProxyButtonVisible", typeof(bool), typeof(QlmActivationControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty QlmCloseButtonVisibleProperty = DependencyProperty.Register("QlmCloseButtonVisible", typeof(bool), typeof(QlmActivationControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty QlmGlowColorProperty = DependencyProperty.Register("QlmGlowColor", typeof(Color), typeof(QlmActivationControl), new FrameworkPropertyMetadata(Colors.DodgerBlue, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty QlmForeColorResultProperty = DependencyProperty.Register("QlmForeColorResult", typeof(Brush), typeof(QlmActivationControl), new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty QlmForeColorTextProperty = DependencyProperty.Register("QlmForeColorText", typeof(Brush), typeof(QlmActivationControl), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty QlmForeColorControlsProperty = DependencyProperty.Register("QlmForeColorControls", typeof(Brush), typeof(QlmActivationControl), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));
        public static DependencyProperty QlmPanelHeaderVisibleProperty = DependencyProperty.Register("QlmPanelHeaderVisible", typeof(bool), typeof(QlmActivationControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Every change, whether typed by the user or assigned in code, revalidates the key through
        /// ActivationKeyChanged unless SilentActivationKeyChangedEvent is set.
        /// </summary>
        private static DependencyProperty ActivationKeyProperty = DependencyProperty.Register("ActivationKey", typeof(string), typeof(QlmActivationControl), new PropertyMetadata(new PropertyChangedCallback(ActivationKeyChanged)));
        private static DependencyProperty QlmComputerKeyProperty = DependencyProperty.Register("QlmComputerKey", typeof(string), typeof(QlmActivationControl));
        /// <summary>
        /// Starts true, so a new form begins in online mode without IsOnlineChanged running,
        /// because a default value raises no change callback.
        /// </summary>
        private static DependencyProperty IsOnlineProperty = DependencyProperty.Register("IsOnline", typeof(bool), typeof(QlmActivationControl), new PropertyMetadata(true, new PropertyChangedCallback(IsOnlineChanged)));
        /// <summary>
        /// Within this class, only UpdateQlmLicenseValidity sets the value, through the protected
        /// setter that uses this key.
        /// </summary>
        public static DependencyPropertyKey QlmIsLicenseValidReadOnlyPropertyKey = DependencyProperty.RegisterReadOnly("QlmIsLicenseValid", typeof(bool), typeof(QlmActivationControl), new PropertyMetadata(false));
        public static readonly DependencyProperty QlmIsLicenseValidReadonlyProperty = QlmIsLicenseValidReadOnlyPropertyKey.DependencyProperty;
        /// <summary>
        /// Read by GetMachineID. The ComputerName value makes the machine name the computer ID.
        /// </summary>
        public static DependencyProperty QlmLicenseTypeProperty = DependencyProperty.Register("QlmLicenseType", typeof(LicenseTypeEnum), typeof(QlmActivationControl), new PropertyMetadata(new PropertyChangedCallback(MarkLicenseDirty)));
        /// <summary>
        /// Text shown after validation and activation. It is cleared when the form switches back to
        /// online.
        /// </summary>
        private static DependencyProperty ResultMessageProperty = DependencyProperty.Register("ResultMessage", typeof(string), typeof(QlmActivationControl));
        public static DependencyProperty QlmEvaluationTrialHelpTextProperty = DependencyProperty.Register("QlmEvaluationTrialHelpText", typeof(string), typeof(QlmActivationControl), new PropertyMetadata(new PropertyChangedCallback(QlmEvaluationTrialHelpTextChanged)));
        /// <summary>
        /// LoadData uses this key only when neither a license key nor activation info is stored.
        /// </summary>
        public static DependencyProperty QlmEvaluationLicenseKeyProperty = DependencyProperty.Register("QlmEvaluationLicenseKey", typeof(string), typeof(QlmActivationControl), new PropertyMetadata(new PropertyChangedCallback(QlmEvaluationLicenseKeyChanged)));
        private static DependencyProperty MachineKeyProperty = DependencyProperty.Register("MachineKey", typeof(string), typeof(QlmActivationControl), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Used only by ActivateLicense for online activation. Changing it marks the definition
        /// dirty.
        /// </summary>
        public static DependencyProperty QlmWebServiceUrlProperty = DependencyProperty.Register("QlmWebServiceUrl", typeof(string), typeof(QlmActivationControl), new PropertyMetadata("https://qlm.example/qlmservice.asmx", new PropertyChangedCallback(MarkLicenseDirty)));

        #endregion

        #region Properties

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Validate the certificate of the QLM DLL.")]
	    public bool QlmValidateCertificate
	    {
		    get { return (bool)GetValue(QlmValidateCertificateProperty); }
		    set { SetValue(QlmValidateCertificateProperty, value); }
	    }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("ID associated to the product. The product ID can be found in the Define Products page in the QLM Console.")]
        public int QlmProductID
        {
            get { return (int)GetValue(QlmProductIDProperty); }
            set { SetValue(QlmProductIDProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Name of the product.")]
        public string QlmProductName
        {
            get { return GetValue(QlmProductNameProperty) as string; }
            set { SetValue(QlmProductNameProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Major version of the product. The major version can be found in the Define Products page in the QLM Console.")]
        public int QlmMajorVersion
        {
            get { return (int)GetValue(QlmMajorVersionProperty); }
            set { SetValue(QlmMajorVersionProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Minor version of the product. The minor version can be found in the Define Products page in the QLM Console.")]
        public int QlmMinorVersion
        {
            get { return (int)GetValue(QlmMinorVersionProperty); }
            set { SetValue(QlmMinorVersionProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Encryption key associated to the product. Not required for QLM version 5 or higher.")]
        public string QlmEncryptionKey
        {
            get { return GetValue(QlmEncryptionKeyProperty) as string; }
            set { SetValue(QlmEncryptionKeyProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("GUID associated to the product. The GUID can be found in the Define Products page in the QLM Console.")]
        public string QlmGUID
        {
            get { return GetValue(QlmGUIDProperty) as string; }
            set { SetValue(QlmGUIDProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Key used to encrypt communication with the QLM License Server. The communication encryption key can be found in the Manage Keys tab in the Sites options.")]
        public string QlmCommunicationEncryptionKey
        {
            get { return GetValue(QlmCommunicationEncryptionKeyProperty) as string; }
            set { SetValue(QlmCommunicationEncryptionKeyProperty, value); }
        }

        #region Version Support

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Version of QLM Engine used to create license keys.")]
        public string QlmVersion
        {
            get { return GetValue(QlmVersionProperty) as string; }
            set { SetValue(QlmVersionProperty, value); }
        }

        /// <summary>
        /// Writes straight into the current license object. Without one, InitializeLicense picks
        /// the value up later from QlmVersion.
        /// </summary>
        private static void VersionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customControl = (QlmActivationControl)d;
            if (customControl.license != null)
            {
                customControl.license.LicenseEngineVersion = (string)e.NewValue;
            }
        }

        #endregion

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Public Key. The public key can be found in the Keys tab on the Define Products page in the QLM Console.")]
        public string QlmPublicKey
        {
            get { return GetValue(QlmPublicKeyProperty) as string; }
            set { SetValue(QlmPublicKeyProperty, value); }
        }

        /// <summary>
        /// Pushes the key into the live object and also marks the definition dirty. The next
        /// InitializeLicense therefore builds a fresh object, which receives the key again.
        /// </summary>
        private static void QlmPublicKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customControl = (QlmActivationControl)d;
            if (customControl.license != null)
            {
                customControl.license.PublicKey = (string)e.NewValue;
            }
            MarkLicenseDirty(d, e);
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Location where to store the license keys. Keys can be stored in a file on the end user system or in the registry.")]
        public QlmLicenseLib.EStoreKeysTo QlmStoreKeysLocation
        {
            get { return (QlmLicenseLib.EStoreKeysTo)GetValue(QlmStoreKeysLocationProperty); }
            set { SetValue(QlmStoreKeysLocationProperty, value); }
        }

        /// <summary>
        /// Like the other storage callbacks, this only updates an existing license object. If none
        /// exists yet, InitializeLicense copies QlmStoreKeysLocation when it builds one.
        /// </summary>
        private static void QlmStoreKeysLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customControl = (QlmActivationControl)d;
            if (customControl.license != null)
            {
                customControl.license.StoreKeysLocation = (QlmLicenseLib.EStoreKeysTo)e.NewValue;
            }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Option to specify whether the keys will be stored per user, per machine or both.")]
        public QlmLicenseLib.EStoreKeysOptions QlmStoreKeysOptions
        {
            get { return (QlmLicenseLib.EStoreKeysOptions)GetValue(QlmStoreKeysOptionsProperty); }
            set { SetValue(QlmStoreKeysOptionsProperty, value); }
        }

        private static void QlmStoreKeysOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customControl = (QlmActivationControl)d;
            if (customControl.license != null)
            {
                customControl.license.StoreKeysOptions = (QlmLicenseLib.EStoreKeysOptions)e.NewValue;
            }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Option to specify whether evaluation information will be stored per user or per machine.")]
        public Boolean QlmEvaluationPerUser
        {
            get { return (Boolean)GetValue(QlmEvaluationPerUserProperty); }
            set { SetValue(QlmEvaluationPerUserProperty, value); }
        }

        /// <summary>
        /// Applied immediately when a license object exists, and copied again on every rebuild.
        /// </summary>
        private static void QlmEvaluationPerUserChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customControl = (QlmActivationControl)d;
            if (customControl.license != null)
            {
                customControl.license.EvaluationPerUser = (Boolean)e.NewValue;
            }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Change the default registry key where QLM stores license key information. This is strictly for permanent licenses and does not affect trial licenses.")]
        public string QlmOverrideKeyStoreRegistry
        {
            get { return GetValue(QlmOverrideKeyStoreRegistryProperty) as string; }
            set { SetValue(QlmOverrideKeyStoreRegistryProperty, value); }
        }

        /// <summary>
        /// Applied to the current license object immediately, and copied again by InitializeLicense
        /// at each rebuild.
        /// </summary>
        private static void QlmOverrideKeyStoreRegistryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customControl = (QlmActivationControl)d;
            if (customControl.license != null)
            {
                customControl.license.OverrideKeyStoreRegistry = (string)e.NewValue;
            }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Option to support computer IDs with multibyte strings")]
        public Boolean QlmEnableMultiByte
        {
            get { return (Boolean)GetValue(QlmEnableMultiByteProperty); }
            set { SetValue(QlmEnableMultiByteProperty, value); }
        }

        private static void QlmEnableMultiByteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customControl = (QlmActivationControl)d;
            if (customControl.license != null)
            {
                customControl.license.EnableMultiByte = (Boolean)e.NewValue;
            }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("Option to enable the QLM SOAP Extension.")]
        public Boolean QlmEnableSoapExtension
        {
            get { return (Boolean)GetValue(QlmEnableSoapExtensionProperty); }
            set { SetValue(QlmEnableSoapExtensionProperty, value); }
        }

        /// <summary>
        /// GetMachineID fills this for computer-name licenses. For other types, whatever the host
        /// assigned, possibly null, is sent as the computer ID.
        /// </summary>
        [System.ComponentModel.Category("QLM Activation Control"), System.ComponentModel.ToolboxItem(false)]
        public string QlmComputerID
        {
            get { return GetValue(QlmComputerIDProperty) as string; }
            set { SetValue(QlmComputerIDProperty, value); }
        }

        private static void QlmComputerIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Shared change callback that only sets the flag. Any number of property changes therefore
        /// collapse into one rebuild at the next InitializeLicense.
        /// </summary>
        private static void MarkLicenseDirty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = (QlmActivationControl)d;
            sender.licenseDefinitionDirty = true;
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        public int QlmFormatLicenseKeyGroupSize
        {
            get { return (int)GetValue(QlmFormatLicenseKeyGroupSizeProperty); }
            set { SetValue(QlmFormatLicenseKeyGroupSizeProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        public int QlmFormatLicenseKeyMaxGroupSize
        {
            get { return (int)GetValue(QlmFormatLicenseKeyMaxGroupSizeProperty); }
            set { SetValue(QlmFormatLicenseKeyMaxGroupSizeProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        public bool QlmFormatLicenseKey
        {
            get { return (bool)GetValue(QlmFormatLicenseKeyProperty); }
            set { SetValue(QlmFormatLicenseKeyProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control"), System.ComponentModel.Description("If a license key is stored both at the user level and the machine level, set this property to true to favor the key stored at the machine level.")]
        public bool QlmFavorMachineLevelLicenseKey
        {
            get { return (bool)GetValue(QlmFavorMachineLevelLicenseKeyProperty); }
            set { SetValue(QlmFavorMachineLevelLicenseKeyProperty, value); }
        }

        /// <summary>
        /// Applied directly to the current license object when one exists.
        /// </summary>
        private static void FavorMachineLevelLicenseKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customControl = (QlmActivationControl)d;
            if (customControl.license != null)
            {
                customControl.license.FavorMachineLevelLicenseKey = (bool)e.NewValue;
            }
        }

        private string QlmUserData
        {
            get { return GetValue(QlmUserDataProperty) as string; }
            set { SetValue(QlmUserDataProperty, value); }
        }

        private Nullable<ActivationStatus> LicenseActivationStatus
        {
            get { return (Nullable<ActivationStatus>)GetValue(LicenseActivationStatusProperty); }
            set { SetValue(LicenseActivationStatusProperty, value); }
        }

        #region UI Properties

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Text to display on the header of the form.")]
        public string QlmLogoText
        {
            get { return (string)GetValue(QlmLogoTextProperty); }
            set { SetValue(QlmLogoTextProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Image to display on the header of the form.")]
        public System.Windows.Media.ImageSource QlmLogoImage
        {
            get { return (System.Windows.Media.ImageSource)GetValue(QlmLogoImageProperty); }
            set { SetValue(QlmLogoImageProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Font family to use on the header of the form.")]
        public System.Windows.Media.FontFamily QlmLogoFontFamily
        {
            get { return (System.Windows.Media.FontFamily)GetValue(QlmLogoFontFamilyProperty); }
            set { SetValue(QlmLogoFontFamilyProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Font size to use on the header of the form.")]
        public double QlmLogoFontSize
        {
            get { return (double)GetValue(QlmLogoFontSizeProperty); }
            set { SetValue(QlmLogoFontSizeProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Font weight to use on the header of the form.")]
        public FontWeight QlmLogoFontWeight
        {
            get { return (FontWeight)GetValue(QlmLogoFontWeightProperty); }
            set { SetValue(QlmLogoFontWeightProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Background color to display on the header of the form.")]
        public System.Windows.Media.Color QlmHeaderBackColor
        {
            get { return (System.Windows.Media.Color)GetValue(QlmHeaderBackColorProperty); }
            set { SetValue(QlmHeaderBackColorProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Second Background color to display a gradient color on the header of the form.")]
        public System.Windows.Media.Color QlmHeaderBackColor2
        {
            get { return (System.Windows.Media.Color)GetValue(QlmHeaderBackColor2Property); }
            set { SetValue(QlmHeaderBackColor2Property, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Background color of the control.")]
        public System.Windows.Media.Color QlmFormBackColor
        {
            get { return (System.Windows.Media.Color)GetValue(QlmFormBackColorProperty); }
            set { SetValue(QlmFormBackColorProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Second Background color to display a gradient color on the form.")]
        public System.Windows.Media.Color QlmFormBackColor2
        {
            get { return (System.Windows.Media.Color)GetValue(QlmFormBackColor2Property); }
            set { SetValue(QlmFormBackColor2Property, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Show the Proxy Settings button")]
        public bool QlmProxyButtonVisible
        {
            get { return (bool)GetValue(QlmProxyButtonVisibleProperty); }
            set { SetValue(QlmProxyButtonVisibleProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Show the Close button")]
        public bool QlmCloseButtonVisible
        {
            get { return (bool)GetValue(QlmCloseButtonVisibleProperty); }
            set { SetValue(QlmCloseButtonVisibleProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Color of shadow around text fields when in focus.")]
        public System.Windows.Media.Color QlmGlowColor
        {
            get { return (System.Windows.Media.Color)GetValue(QlmGlowColorProperty); }
            set { SetValue(QlmGlowColorProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Foreground color of the result field that displays the status message.")]
        public System.Windows.Media.Brush QlmForeColorResult
        {
            get { return (System.Windows.Media.Brush)GetValue(QlmForeColorResultProperty); }
            set { SetValue(QlmForeColorResultProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Foreground color of all text fields.")]
        public System.Windows.Media.Brush QlmForeColorText
        {
            get { return (System.Windows.Media.Brush)GetValue(QlmForeColorTextProperty); }
            set { SetValue(QlmForeColorTextProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        [System.ComponentModel.Description("Foreground color of all control fields such as labels and buttons.")]
        public System.Windows.Media.Brush QlmForeColorControls
        {
            get { return (System.Windows.Media.Brush)GetValue(QlmForeColorControlsProperty); }
            set { SetValue(QlmForeColorControlsProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control UI")]
        public bool QlmPanelHeaderVisible
        {
            get { return (bool)GetValue(QlmPanelHeaderVisibleProperty); }
            set { SetValue(QlmPanelHeaderVisibleProperty, value); }
        }

        #endregion

        private string ActivationKey
        {
            get { return GetValue(ActivationKeyProperty) as string; }
            set { SetValue(ActivationKeyProperty, value); }
        }

        /// <summary>
        /// Cached status set through the QlmLicenseStatus setter. While it is null, the getter asks
        /// the license object each time.
        /// </summary>
        private System.Nullable<QlmLicenseLib.ELicenseStatus> licenseStatus;

        /// <summary>
        /// LoadData sets this around its first ActivationKey assignment, so loading a stored key
        /// does not start a validation from ActivationKeyChanged.
        /// </summary>
        private bool SilentActivationKeyChangedEvent = false;

        /// <summary>
        /// Validates with allowInvalidVersion and updateStatus both true, so each edit of the key
        /// refreshes ResultMessage and LicenseActivationStatus.
        /// </summary>
        private static void ActivationKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customControl = (QlmActivationControl)d;

            if (customControl.SilentActivationKeyChangedEvent)
                return;
		
            customControl.ValidateLicenseKey((string)e.NewValue, true, true);
        }


        [System.ComponentModel.Category("QLM Activation Control")]
        private string QlmComputerKey
        {
            get { return GetValue(QlmComputerKeyProperty) as string; }
            set { SetValue(QlmComputerKeyProperty, value); }
        }

        private bool IsOnline
        {
            get { return (bool)GetValue(IsOnlineProperty); }
            set { SetValue(IsOnlineProperty, value); }
        }

        /// <summary>
        /// Runs only on an actual change. Switching back to online clears any earlier message.
        /// Either direction raises QlmOfflineActivation with the flag negated; for example, going
        /// offline sends true.
        /// </summary>
        private static void IsOnlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var customControl = (QlmActivationControl)d;
            if (customControl.IsOnline)
            {
                customControl.ResultMessage = string.Empty;
            }

            var newEventArgs = new QlmWpfControls.Events.OfflineActivationRoutedEventArgs();
            newEventArgs.RoutedEvent = QlmOfflineActivationEvent;
            newEventArgs.Source = customControl;
            newEventArgs.IsOnline = !customControl.IsOnline;
            customControl.RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Derived from the status by UpdateQlmLicenseValidity each time QlmLicenseStatus is
        /// assigned. It is false until then.
        /// </summary>
        [System.ComponentModel.Category("QLM Activation Control")]
        public bool QlmIsLicenseValid
        {
            get { return (bool)GetValue(QlmIsLicenseValidReadonlyProperty); }
            protected set { this.SetValue(QlmIsLicenseValidReadOnlyPropertyKey, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control"), System.ComponentModel.Description("Type of license key.")]
        public LicenseTypeEnum QlmLicenseType
        {
            get { return (LicenseTypeEnum)GetValue(QlmLicenseTypeProperty); }
            set { SetValue(QlmLicenseTypeProperty, value); }
        }

        private string ResultMessage
        {
            get { return GetValue(ResultMessageProperty) as string; }
            set { SetValue(ResultMessageProperty, value); }
        }

        #region Evaluation Properties

        [System.ComponentModel.Category("QLM Activation Control UI"), System.ComponentModel.Description("Specifies the help text to display for the evaluation option if the user does not have a license key and wants to evaluate.")]
        [System.ComponentModel.Browsable(false)]
        public string QlmEvaluationTrialHelpText
        {
            get { return GetValue(QlmEvaluationTrialHelpTextProperty) as string; }
            set { SetValue(QlmEvaluationTrialHelpTextProperty, value); }
        }

        private static void QlmEvaluationTrialHelpTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((QlmActivationControl)d).QlmEvaluationTrialHelpText = (string)e.NewValue;
        }

        [System.ComponentModel.Category("QLM Activation Control"), System.ComponentModel.Description("Specifies the license key to use when the evaluation option is selected")]
        public string QlmEvaluationLicenseKey
        {
            get { return GetValue(QlmEvaluationLicenseKeyProperty) as string; }
            set { SetValue(QlmEvaluationLicenseKeyProperty, value); }
        }

        private static void QlmEvaluationLicenseKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((QlmActivationControl)d).QlmEvaluationLicenseKey = (string)e.NewValue;
        }

        #endregion

        private string MachineKey
        {
            get { return GetValue(MachineKeyProperty) as string; }
            set { SetValue(MachineKeyProperty, value); }
        }

        [System.ComponentModel.Category("QLM Activation Control")]
        [System.ComponentModel.Description("URL to the QLM License Server.")]
        public string QlmWebServiceUrl
        {
            get { return GetValue(QlmWebServiceUrlProperty) as string; }
            set { SetValue(QlmWebServiceUrlProperty, value); }
        }

        /// <summary>
        /// Once assigned, the cached value takes priority over the library's live status for the
        /// rest of the control's life, because no code here resets licenseStatus to null. With no
        /// license object, the status reads as EKeyInvalid.
        /// </summary>
        private QlmLicenseLib.ELicenseStatus QlmLicenseStatus
        {
            get
            {
                if (license != null)
                {
                    if (!licenseStatus.HasValue)
                    {
                        return license.GetStatus();
                    }
                    return licenseStatus.Value;
                }
                return QlmLicenseLib.ELicenseStatus.EKeyInvalid;
            }
            set
            {
                licenseStatus = value;
                // Every assignment also recomputes QlmIsLicenseValid, which keeps the two in step.
                UpdateQlmLicenseValidity(licenseStatus.Value);
            }
        }

        #endregion

        #region Functions and Members

        /// <summary>
        /// Builds a new license object only when none exists or a definition property has changed.
        /// It then copies the product definition and options into the object in one pass. If any
        /// step throws, the message is shown and the dirty flag stays set, so the next call tries
        /// the rebuild again.
        /// </summary>
        private void InitializeLicense()
        {
            try
            {
                if (licenseDefinitionDirty || license == null)
                {
                    // Constructed with the certificate-validation option. DefineProduct runs
                    // first, and the remaining options are copied after it.
                    license = new QlmLicenseLib.QlmLicense(this.QlmValidateCertificate);

                    license.DefineProduct(this.QlmProductID, this.QlmProductName, this.QlmMajorVersion, this.QlmMinorVersion, this.QlmEncryptionKey, this.QlmGUID);
                    license.CommunicationEncryptionKey = this.QlmCommunicationEncryptionKey;
                    license.LicenseEngineVersion = this.QlmVersion;
                    license.PublicKey = this.QlmPublicKey;
                    license.StoreKeysLocation = this.QlmStoreKeysLocation;
                    license.StoreKeysOptions = this.QlmStoreKeysOptions;
                    license.EvaluationPerUser = this.QlmEvaluationPerUser;
                    license.OverrideKeyStoreRegistry = this.QlmOverrideKeyStoreRegistry;
                    license.EnableMultiByte = this.QlmEnableMultiByte;
                    license.EnableSoapExtension = this.QlmEnableSoapExtension;

                    // Cleared only after every value has been copied, so a failure part-way leaves
                    // the flag set.
                    licenseDefinitionDirty = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, QlmActivationControlUserInterface.MsgTitleActivationStatusError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Entry point for the Activate button and for host code. Online mode clears the computer
        /// key and tries a local activation with the license key alone. Offline mode requires a
        /// typed computer key and a key that validates or has only expired. If the local attempt
        /// fails while online and the key type still requires activation, the web service path in
        /// ActivateLicense runs. The early returns for a missing or invalid key skip the
        /// QlmActivate event.
        /// </summary>
        public virtual void Activate(Object sender, EventArgs e)
        {
            try
            {
                InitializeLicense();

                string licenseKeyText = ActivationKey;

                if (licenseKeyText == null)
                    licenseKeyText = string.Empty;

                // Trimming means a key of only spaces counts as missing. For example, "  " becomes
                // "" and takes the missing-key branch below.
                string activationKey = licenseKeyText.Trim();

                if (string.IsNullOrEmpty(activationKey))
                {
                    ResultMessage = QlmActivationControlUserInterface.MsgMissingLicenseKey;
                    LicenseActivationStatus = ActivationStatus.eActivationError;
                    return;
                }

                string computerID = GetMachineID();
                string computerKey = string.Empty;
                	
                if(IsOnline)
                {
                    // Online activation sends no computer key here. The web service supplies one
                    // later, in ActivateLicense.
                    QlmComputerKey = string.Empty;
                }
                else
                {
                    string computerKeyText = QlmComputerKey;

                    if (computerKeyText == null)
                        computerKeyText = string.Empty;

                    computerKey = computerKeyText.Trim();

                    if (string.IsNullOrEmpty(computerKey))
                    {
                        ResultMessage = QlmActivationControlUserInterface.MsgMissingComputerKey;
                        LicenseActivationStatus = ActivationStatus.eActivationError;
                        return;
                    }

                    // Passes true for allowInvalidVersion, so a version mismatch is tolerated on
                    // keys that still need activation. A status that includes the expired flag
                    // also gets through the check below.
                    if (!ValidateLicenseKey(activationKey, true, true))
                    {
                        int status = (int)license.GetStatus();
                        if (!IsTrue(status, (int)QlmLicenseLib.ELicenseStatus.EKeyExpired))
                        {
                            // LicenseActivationStatus is left as ValidateLicenseKey set it.
                            ResultMessage = QlmActivationControlUserInterface.MsgInvalidLicenseKey;
                            return;
                        }
                    }
                }

                string customMessage = string.Empty;
                // customMessage carries text from the library. On success it replaces the standard
                // success message, and on failure it is appended after the error title.
                if (license.ActivateLicense(activationKey, computerKey, computerID, out customMessage))
                {

                    if (string.IsNullOrEmpty(customMessage))
                    {

                        ResultMessage = QlmActivationControlUserInterface.MsgActivationStatusSuccessful;
                    }
                    else 
                    {
                        ResultMessage = customMessage;
                    }

                    // Generic keys are stored with an empty computer key, so MachineKey also ends
                    // up empty.
                    if (license.LicenseType == QlmLicenseLib.ELicenseType.Generic)
                    {
                        QlmComputerKey = string.Empty;
                    }

                    LicenseActivationStatus = ActivationStatus.eActivated;

                    bool machineLevelStored = true;
                    bool userLevelStored = true;
                    string storeError = string.Empty;

                    // StoreKeysEx reports success per level. A failure is shown only when the
                    // machine-level write failed or a required user-level write failed, so a lone
                    // optional user-level failure is silent.
                    if (!license.StoreKeysEx(activationKey, QlmComputerKey, ref machineLevelStored, ref userLevelStored, ref storeError))
                    {
                        if (!machineLevelStored || (!userLevelStored && license.RequireUserLevelKeys))
                        {
                            MessageBox.Show(Window.GetWindow(this), storeError, QlmActivationControlUserInterface.MsgTitleActivationStatusError, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }

                    MachineKey = QlmComputerKey;
                }
                else if (license.RequiresActivation(license.LicenseType) && IsOnline)
                {
                    ActivateLicense();
                }
                else
                {
                    ResultMessage = String.Format("{0}{1}{2}", QlmActivationControlUserInterface.MsgActivationStatusError, System.Environment.NewLine, customMessage);
                    LicenseActivationStatus = ActivationStatus.eActivationError;
                }
            }

            catch (Exception ex)
            {
                ResultMessage = String.Format("{0}{1}{2}", QlmActivationControlUserInterface.MsgActivationStatusError, System.Environment.NewLine, ex.Message);
                LicenseActivationStatus = ActivationStatus.eActivationError;
            }

            // Raised after success, failure and exceptions alike, so hosts see the resulting
            // status even when activation failed.
            OnQlmActivate(sender, e);
        }

        /// <summary>
        /// Online activation. It sends the trimmed key, computer ID, machine name, engine version
        /// and user data to QlmWebServiceUrl, parses the reply into a LicenseInfo, then activates
        /// locally with the computer key the server returned. On success the keys are stored and
        /// displayed. An unparseable reply is recorded as EKeyExceededAllowedInstances and an
        /// exception as EKeyInvalid. It raises no event itself; Activate raises QlmActivate after
        /// it returns.
        /// </summary>
        private void ActivateLicense()
        {
            QlmLicenseLib.ILicenseInfo licenseInfo = null;
            string result = String.Empty;

            // Computed before the try block, so an exception here propagates to the catch in
            // Activate.
            string computerID = GetMachineID();
            string response = string.Empty;

            try
            {
                InitializeLicense();

                string licenseKeyText = ActivationKey;
                if (licenseKeyText == null)
                    licenseKeyText = string.Empty;

                string cachedActivationKey = licenseKeyText.Trim();

                // The return value is not used. Success is judged only by whether ParseResults can
                // read the response.
                license.ActivateLicense(QlmWebServiceUrl, cachedActivationKey, computerID, Environment.MachineName, QlmVersion, QlmUserData, out response);

                licenseInfo = new QlmLicenseLib.LicenseInfo();
                result = string.Empty;

                if (license.ParseResults(response, ref licenseInfo, ref result))
                {
                    bool activated = license.ActivateLicense(cachedActivationKey, licenseInfo.ComputerKey, computerID, out result);
                    // The setter caches the status and recomputes QlmIsLicenseValid, whatever the
                    // outcome of the local activation.
                    QlmLicenseStatus = license.GetStatus();

                    if (activated)
                    {
                        ResultMessage = QlmActivationControlUserInterface.MsgActivationStatusSuccessful;
                        QlmComputerKey = licenseInfo.ComputerKey;
                        LicenseActivationStatus = ActivationStatus.eActivated;
                        licenseInfo.LicenseKey = cachedActivationKey;

                        bool machineLevelStored = true;
                        bool userLevelStored = true;
                        string storeError = string.Empty;

                        if (!license.StoreKeysEx(licenseInfo.LicenseKey, licenseInfo.ComputerKey, ref machineLevelStored, ref userLevelStored, ref storeError))
                        {
                            if (!machineLevelStored || (!userLevelStored && license.RequireUserLevelKeys))
                            {
                                MessageBox.Show(storeError, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }

                        // This assignment is not silenced. If the trimmed key differs from the
                        // entered text, for example a key typed with a trailing space,
                        // ActivationKeyChanged revalidates it and rewrites ResultMessage and
                        // LicenseActivationStatus.
                        ActivationKey = licenseInfo.LicenseKey;
                        MachineKey = licenseInfo.ComputerKey;
                    }
                    else
                    {
                        // result holds the library's text from the local activation attempt.
                        ResultMessage = String.Format("{0}{1}{2}", QlmActivationControlUserInterface.MsgActivationStatusError, System.Environment.NewLine, result);
                        LicenseActivationStatus = ActivationStatus.eActivationError;
                    }
                }
                else
                {
                    // Every unparseable server reply is recorded with this status, which
                    // QlmLicenseStatus then reports to hosts.
                    QlmLicenseStatus = QlmLicenseLib.ELicenseStatus.EKeyExceededAllowedInstances;

                    ResultMessage = String.Format("{0}{1}{2}", QlmActivationControlUserInterface.MsgActivationStatusError, System.Environment.NewLine, result);

                    LicenseActivationStatus = ActivationStatus.eActivationError;
                }

            }

            catch (System.Exception ex)
            {
                // Caching EKeyInvalid also sets QlmIsLicenseValid to false.
                QlmLicenseStatus = QlmLicenseLib.ELicenseStatus.EKeyInvalid;

                ResultMessage = String.Format("{0}{1}{2}", QlmActivationControlUserInterface.MsgActivationStatusError, System.Environment.NewLine, ex.Message);

                LicenseActivationStatus = ActivationStatus.eActivationError;

                return;

            }

        }

        /// <summary>
        /// Public overload that never tolerates a version mismatch.
        /// </summary>
        public bool ValidateLicenseKey(string licenseKey, bool updateStatus)
        {
            return ValidateLicenseKey(licenseKey, false, updateStatus);
        }

        /// <summary>
        /// Validates the key against the current computer ID and caches the resulting status. The
        /// result starts true. It turns false for invalid, wrong-product, wrong-version,
        /// wrong-machine or tampered keys, and for expired demo keys. With updateStatus false, the
        /// status and message are cleared at the end instead of shown. After an exception, the
        /// message is shown and the method returns whatever flag held at that point.
        /// </summary>
        private bool ValidateLicenseKey(string licenseKey, bool allowInvalidVersion, bool updateStatus)
        {
            QlmLicenseLib.ELicenseStatus licenseStatus;
            string result = String.Empty;
            Boolean flag = true;

            try
            {
                InitializeLicense();

                // The computer ID comes from GetMachineID, so computer-name licenses are checked
                // against this machine's name.
                license.ValidateLicenseEx(licenseKey, GetMachineID());
                licenseStatus = license.GetStatus();
                QlmLicenseStatus = licenseStatus;

                result = license.GetLongLicenseKeyMessage(licenseKey, (int)licenseStatus);

                // Example: a version-invalid status with no product-invalid flag, for a key whose
                // type still requires activation, is accepted when allowed. It then skips the
                // rejection list below.
                bool invalidVersionAccepted = allowInvalidVersion
                    && IsTrue((int)licenseStatus, (int)QlmLicenseLib.ELicenseStatus.EKeyVersionInvalid)
                    && !IsTrue((int)licenseStatus, (int)QlmLicenseLib.ELicenseStatus.EKeyProductInvalid)
                    && license.RequiresActivation(license.LicenseType);

                if (invalidVersionAccepted)
                {
                    flag = true;
                }
                else if (IsTrue((int)licenseStatus, (int)QlmLicenseLib.ELicenseStatus.EKeyInvalid)
                    || IsTrue((int)licenseStatus, (int)QlmLicenseLib.ELicenseStatus.EKeyProductInvalid)
                    || IsTrue((int)licenseStatus, (int)QlmLicenseLib.ELicenseStatus.EKeyVersionInvalid)
                    || IsTrue((int)licenseStatus, (int)QlmLicenseLib.ELicenseStatus.EKeyMachineInvalid)
                    || IsTrue((int)licenseStatus, (int)QlmLicenseLib.ELicenseStatus.EKeyTampered))
                {
                    if (updateStatus)
                    {
                        LicenseActivationStatus = ActivationStatus.eActivationError;
                    }
                    flag = false;
                }

                if (flag)
                {
                    if (IsTrue((int)licenseStatus, (int)QlmLicenseLib.ELicenseStatus.EKeyDemo))
                    {
                        if (IsTrue((int)licenseStatus, (int)QlmLicenseLib.ELicenseStatus.EKeyExpired))
                        {
                            if (updateStatus)
                            {
                                LicenseActivationStatus = ActivationStatus.eActivationError;
                            }
                            flag = false;
                        }
                        else
                        {
                            if (updateStatus)
                            {
                                LicenseActivationStatus = ActivationStatus.eActivated;
                            }
                            flag = true;
                        }
                    }

                    // Runs for any key still passing, including an accepted version mismatch. It
                    // replaces the message with the needs-activation text and sets NotActivated
                    // even when updateStatus is false; the final branch then clears that status
                    // again.
                    if (license.RequiresActivation(license.LicenseType))
                    {
                        LicenseActivationStatus = ActivationStatus.eNotActivated;
                        result = license.GetLongLicenseKeyMessage(licenseKey, (int)QlmLicenseLib.ELicenseStatus.EKeyNeedsActivation);
                        flag = true;
                    }
                    else if (IsTrue((int)licenseStatus, (int)QlmLicenseLib.ELicenseStatus.EKeyPermanent))
                    {
                        if (updateStatus)
                        {
                            LicenseActivationStatus = ActivationStatus.eActivated;
                        }
                        result = QlmActivationControlUserInterface.MsgActivationStatusSuccessful;
                        // Non-generic permanent keys put the formatted license key into
                        // QlmComputerKey.
                        if (this.license.LicenseType != QlmLicenseLib.ELicenseType.Generic)
                        {
                            QlmComputerKey = FormatLicenseKey(licenseKey);
                        }
                        flag = true;
                    }
                }

                if (updateStatus)
                {
                    ResultMessage = result;
                }
                else
                {
                    // A validation with updateStatus false leaves no visible trace: the status
                    // returns to null and the message is emptied.
                    LicenseActivationStatus = default(Nullable<ActivationStatus>);
                    ResultMessage = string.Empty;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, QlmActivationControlUserInterface.MsgTitleActivationStatusError, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return flag;
        }

        /// <summary>
        /// Restores state from storage. The key to validate is the stored activation info when
        /// present, in which case version mismatches are refused; otherwise the stored license key;
        /// otherwise QlmEvaluationLicenseKey. An evaluation key that validates is stored
        /// immediately. Finally, the encrypted proxy settings file is read, if present, into the
        /// proxy fields and the license object.
        /// </summary>
        private void LoadData()
        {
            string activationKey = string.Empty; 
            string activationInfo = string.Empty;
            string licenseKey = string.Empty;

            license.GetKeyAndActivationInfo(out activationKey, out activationInfo);

            // Only this first assignment is silenced. The assignments below run
            // ActivationKeyChanged whenever they change the value, for example when
            // FormatLicenseKey returns a different string.
            SilentActivationKeyChangedEvent = true;
            ActivationKey = activationKey;
            SilentActivationKeyChangedEvent = false;
            MachineKey = activationInfo;

            bool allowInvalidVersion = true;

            if (!string.IsNullOrEmpty(activationKey))
            {
                ActivationKey = FormatLicenseKey(activationKey);
                licenseKey = activationKey;
            }
            else
            {
                ActivationKey = activationKey;
                licenseKey = activationKey;
            }

            // When activation info exists, it becomes the key validated below and version
            // mismatches are no longer tolerated. For example, a stored key K plus info C
            // validates C with allowInvalidVersion false.
            if (activationInfo.Length > 0)
            {
                QlmComputerKey = FormatLicenseKey(activationInfo);
                licenseKey = activationInfo;
                allowInvalidVersion = false;
            }

            bool useEvaluationKey = false;

            // Nothing is stored, so this falls back to the evaluation key, which may itself be
            // empty.
            if (string.IsNullOrEmpty(licenseKey))
            {
                licenseKey = QlmEvaluationLicenseKey;
                if (string.IsNullOrEmpty(licenseKey))
                {
                    ActivationKey = string.Empty;
                }
                else
                {
                    // Showing the evaluation key triggers a validation through
                    // ActivationKeyChanged, and the explicit call below validates it again.
                    ActivationKey = FormatLicenseKey(licenseKey);
                }
                useEvaluationKey = true;
            }

            if (!string.IsNullOrEmpty(licenseKey))
            {
                // The single & evaluates both sides, so validation and its status updates always
                // run. Storage happens only when the key came from QlmEvaluationLicenseKey and
                // validated.
                if (ValidateLicenseKey(licenseKey, allowInvalidVersion, true) & useEvaluationKey)
                {
                    bool machineLevelStored = true;
                    bool userLevelStored = true;
                    string storeError = string.Empty;

                    // Stores the evaluation key with an empty computer key. Failures are reported
                    // with the same machine/user rule as Activate.
                    if (!license.StoreKeysEx(licenseKey, string.Empty, ref machineLevelStored, ref userLevelStored, ref storeError))
                    {
                        if (!machineLevelStored || (!userLevelStored && license.RequireUserLevelKeys))
                        {
                            MessageBox.Show(Window.GetWindow(this), storeError, QlmActivationControlUserInterface.MsgTitleActivationStatusError, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            }

            #region GetProxySettings

            try
            {
                // The file lives in the license's keys folder. A missing file throws, and the
                // outer catch swallows it, leaving the proxy fields unchanged.
                string settings = File.ReadAllText(Path.Combine(license.KeysFolder, "proxysettings.dat"));

                if (settings.Length > 0)
                {
                    // Uses the same key and IV sources as the encryption in
                    // Button_Click_ProxySettings. A failure falls into the outer catch, and the
                    // settings are skipped.
                    settings = StringDecryptor.Decrypt(settings, ItemConverter.Convert(KeySource.GetKey()), IvProvider.GetIv());

                    // The decrypted text is semicolon-separated: enabled flag, user, domain,
                    // password, then optionally host and port. Six fields restore host and port as
                    // well, while four or five leave them untouched.
                    string[] proxyValues = settings.Split(new char[] { ';' }, StringSplitOptions.None);

                    // Fewer than four fields leaves every proxy setting unchanged.
                    if (proxyValues.Length >= 4)
                    {
                        // Boolean.Parse accepts the True/False text written by the dialog handler.
                        // Any other text throws, and none of the remaining values are applied.
                        proxyEnabled = Boolean.Parse(proxyValues[0]);

                        proxyUser = proxyValues[1];
                        proxyDomain = proxyValues[2];

                        proxyPwd = SecureStringFactory.Create(proxyValues[3]);

                        license.ProxyUser = proxyUser;
                        license.ProxyDomain = proxyDomain;
                        license.ProxyPassword = proxyValues[3];
                        license.UseProxy = proxyEnabled;

                        // Host and port are read only when exactly six fields are present. An
                        // unparseable port is ignored, but the host assigned just before
                        // Convert.ToInt32 throws is kept.
                        if (proxyValues.Length == 6)
                        {
                            try
                            {
                                license.ProxyHost = proxyHost = proxyValues[4];

                                // The port text is trimmed and parsed as base 10.
                                license.ProxyPort = proxyPort = Convert.ToInt32(proxyValues[5].Trim(), 10);
                            }

                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
                // No proxy settings applied
            }
            #endregion

        }

        /// <summary>
        /// Changing IsOnline here runs IsOnlineChanged, which raises QlmOfflineActivation.
        /// </summary>
        private void SetActivationMode(bool online)
        {
            IsOnline = online;
        }

        /// <summary>
        /// Always trims. With formatting on, the library splits the trimmed key into groups using
        /// the two group-size properties, 5 and 5 by default.
        /// </summary>
        private string FormatLicenseKey(string key)
        {
            if (!QlmFormatLicenseKey)
            {
                return key.Trim();
            }
            return license.SeparateLicenseKeyGroup(key.Trim(), this.QlmFormatLicenseKeyGroupSize, this.QlmFormatLicenseKeyMaxGroupSize);
        }

        /// <summary>
        /// Returns true when one value's bits are all contained in the other. With bits 0b0110 and
        /// flag 0b0010, the AND gives 0b0010, which equals the flag, so the result is true. With
        /// 0b0100 and 0b0010, the AND gives 0, which matches neither, so the result is false. A
        /// zero first value matches every flag.
        /// </summary>
        private bool IsTrue(QlmLicenseLib.ELicenseStatus nVal1, QlmLicenseLib.ELicenseStatus nVal2)
        {
            return (((nVal1 & nVal2) == nVal1) || ((nVal1 & nVal2) == nVal2));
        }

        /// <summary>
        /// Integer form of the enum overload, used by ValidateLicenseKey and Activate. It is
        /// protected so subclasses can test status bits the same way.
        /// </summary>
        protected bool IsTrue(int nVal1, int nVal2)
        {
            return (((nVal1 & nVal2) == nVal1) || ((nVal1 & nVal2) == nVal2));
        }

        /// <summary>
        /// Applies the same rejection rules as ValidateLicenseKey, without the version-mismatch
        /// allowance. It also marks the license invalid when its type is undefined. With no license
        /// object, the type is taken as Generic for that check.
        /// </summary>
        private void UpdateQlmLicenseValidity(Nullable<QlmLicenseLib.ELicenseStatus> status)
        {
            if (!status.HasValue)
            {
                QlmIsLicenseValid = false;
            }
            else
            {
                bool flag = true;
                if (IsTrue(status.Value, QlmLicenseLib.ELicenseStatus.EKeyInvalid)
                    || IsTrue(status.Value, QlmLicenseLib.ELicenseStatus.EKeyProductInvalid)
                    || IsTrue(status.Value, QlmLicenseLib.ELicenseStatus.EKeyVersionInvalid)
                    || IsTrue(status.Value, QlmLicenseLib.ELicenseStatus.EKeyMachineInvalid)
                    || IsTrue(status.Value, QlmLicenseLib.ELicenseStatus.EKeyTampered))
                {
                    flag = false;
                }
                else if (IsTrue(status.Value, QlmLicenseLib.ELicenseStatus.EKeyDemo)
                    && IsTrue(status.Value, QlmLicenseLib.ELicenseStatus.EKeyExpired))
                {
                    flag = false;
                }
                var licenseType = QlmLicenseLib.ELicenseType.Generic;
                if (license != null)
                {
                    licenseType = license.LicenseType;
                }
                if (QlmLicenseLib.QlmLicense.IsUndefinedLicenseType(licenseType))
                {
                    flag = false;
                }
                QlmIsLicenseValid = flag;
            }
        }

        /// <summary>
        /// For computer-name licenses, every call overwrites QlmComputerID with the machine name.
        /// For other types it returns the stored ID unchanged, which may be null.
        /// </summary>
        private string GetMachineID()
        {
            if (QlmLicenseType == LicenseTypeEnum.ComputerName)
            {
                QlmComputerID = Environment.MachineName;
            }
            return QlmComputerID;
        }

        #endregion

        #region UI Event Handlers

        /// <summary>
        /// Edits a ProxySettings object in a login dialog. Only on OK are the fields, the license
        /// proxy options and the encrypted settings file updated; otherwise nothing changes.
        /// </summary>
        private void Button_Click_ProxySettings(object sender, RoutedEventArgs e)
        {
            var dialog = new ActivationUi.LoginDialog();
            dialog.AccentColor = QlmHeaderBackColor;
            dialog.HighlightColor = QlmGlowColor;

            var settings = new ProxySettings
            {
                Password = proxyPwd,
                Domain = proxyDomain,
                UseProxyServer = proxyEnabled,
                ProxyServerAddress = proxyHost,
                PortNumber = proxyPort,
                UserName = proxyUser
            };

            dialog.Settings = settings;
            dialog.Owner = Window.GetWindow(this);

            // ShowDialog returns false or null when the dialog is not accepted, and both skip the
            // update.
            bool? dialogResult = dialog.ShowDialog();

            if (dialogResult.HasValue && dialogResult.Value)
            {
                proxyEnabled = settings.UseProxyServer;
                proxyUser = settings.UserName;
                proxyDomain = settings.Domain;
                proxyPwd = settings.Password;
                proxyHost = settings.ProxyServerAddress;

                // IPEndPoint bounds are 0 to 65535. An out-of-range port keeps the previous
                // proxyPort, and that previous value is what gets saved.
                if (settings.PortNumber >= IPEndPoint.MinPort && settings.PortNumber <= IPEndPoint.MaxPort)
                {
                    proxyPort = settings.PortNumber;
                }

                if (proxyEnabled)
                {
                    license.ProxyUser = settings.UserName;
                    license.ProxyDomain = settings.Domain;
                    // The license object receives the password as plain text read out of the
                    // SecureString.
                    license.ProxyPassword = SecureStringReader.Read(settings.Password);
                    license.UseProxy = true;
                }
                else
                {
                    license.ProxyUser = string.Empty;
                    license.ProxyDomain = string.Empty;
                    license.ProxyPassword = string.Empty;
                    license.UseProxy = false;
                }

                // A non-empty host turns UseProxy back on, even when the proxy option was cleared
                // above.
                if (!string.IsNullOrEmpty(proxyHost))
                {
                    license.ProxyHost = proxyHost;
                    license.ProxyPort = proxyPort;
                    license.UseProxy = true;
                }

                // Uses the six-field layout that LoadData parses. The boolean is written as True
                // or False, and the port is the range-checked proxyPort rather than the dialog's
                // raw value.
                string proxySettings = string.Format("{0};{1};{2};{3};{4};{5}", settings.UseProxyServer, settings.UserName, settings.Domain, SecureStringReader.Read(settings.Password), settings.ProxyServerAddress, proxyPort);

                proxySettings = StringEncryptor.Encrypt(proxySettings, ItemConverter.Convert(KeySource.GetKey()), IvProvider.GetIv());

                bool machineLevelStored = true;
                bool userLevelStored = true;
                string storeError = string.Empty;

                // Written with the QlmStoreKeysOptions scope. Errors follow the same machine/user
                // reporting rule as key storage.
                if (!QlmLicenseLib.QlmLicense.StoreDataToFile(Path.Combine(license.KeysFolder, "proxysettings.dat"), proxySettings, QlmStoreKeysOptions, ref machineLevelStored, ref userLevelStored, ref storeError))
                {
                    if (!machineLevelStored || (!userLevelStored && license.RequireUserLevelKeys))
                    {
                        MessageBox.Show(storeError, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Routes the button to the virtual Activate, so a subclass override also changes what the
        /// button does.
        /// </summary>
        private void Button_Click_Activate(object sender, RoutedEventArgs e)
        {
            Activate(sender, e);
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            OnQlmClose(sender, e);
        }

        /// <summary>
        /// Only a change to visible with a dirty definition rebuilds. InitializeLicense runs first
        /// because LoadData reads keys through the new object. Becoming visible with no property
        /// changes does nothing.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && licenseDefinitionDirty)
            {
                InitializeLicense();
                // Refreshes QlmComputerID before LoadData; the validation inside LoadData calls
                // GetMachineID again.
                QlmComputerID = GetMachineID();
                LoadData();
            }
        }

        #endregion
    }
}
