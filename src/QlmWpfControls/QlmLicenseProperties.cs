/*
 * Holds the settings for a license object as data-bindable properties, raising PropertyChanged
 * whenever a setter stores a value. Setters for values that define the license also set
 * licenseDefinitionDirty and raise LicenseDefinitionDirty first, so listeners know the license
 * definition must be rebuilt. Each E-prefixed property passes its text through StringEncryptor or
 * StringDecryptor, using the key from KeySource (converted by ItemConverter) and the IV from
 * IvProvider. The matching Qlm-prefixed property is marked XmlIgnore and reads or writes the same
 * backing field without that step. Event names come from lambda expressions through GetProperty,
 * so renaming a property keeps its event name in step.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Security;
using System.Xml.Serialization;
using QlmWpfControls.Properties;
using QlmLicenseLib;

namespace QlmWpfControls
{
    /// <summary>
    /// The XmlRoot attribute sets the root element name and namespace used when the object is
    /// serialized. IsNullable = false means the root is not written as an xsi:nil element.
    /// </summary>
    [XmlType(Namespace = "http://bratelor.co/schema/2")]
    [XmlRoot("QmlControlPropertiesConverter", IsNullable = false, Namespace = "http://bratelor.co/schema/2")]
    [TypeConverter(typeof(ActivationUi.PropertyExpansionConverter))]
    public class QlmLicenseProperties : INotifyPropertyChanged
    {
        /// <summary>
        /// These field initializers are the defaults for a new or deserialized instance: product 1,
        /// version 1.0, certificate validation on, and keys formatted in groups of 5.
        /// </summary>
        protected bool validateCertificate = true;
        protected int minorVersion;
        protected int productID = 1;
        protected int majorVersion = 1;
        /// <summary>
        /// The product name, web service URL, version text and public key all default to entries in
        /// the assembly's resources.
        /// </summary>
        protected string productName = QlmWpfControls.Properties.Resources.ProductName;
        /// <summary>
        /// Setters replace these key holders with new SecureString instances rather than appending
        /// to them. Both start empty.
        /// </summary>
        protected internal SecureString encryptionKey = new SecureString();
        protected internal SecureString persistenceKey = new SecureString();
        protected string webServiceUrl = QlmWpfControls.Properties.Resources.WebServiceUrl;
        /// <summary>
        /// This value is read by GetLicenseTypeLabel when the license type is UserDefined.
        /// </summary>
        internal string computerId = string.Empty;
        protected string qlmVersion = QlmWpfControls.Properties.Resources.ControlVersion;
        protected string publicKey = QlmWpfControls.Properties.Resources.QLMPublicKey;
        protected bool formatLicenseKey = true;
        protected int formatLicenseKeyGroupSize = 5;
        protected QlmLicenseLib.EStoreKeysTo storeKeysTo = QlmLicenseLib.EStoreKeysTo.ERegistry;
        /// <summary>
        /// This is a flags combination, so the default asks for key storage both per user and per
        /// machine.
        /// </summary>
        protected QlmLicenseLib.EStoreKeysOptions storeKeysOption = QlmLicenseLib.EStoreKeysOptions.EStoreKeysPerUser | QlmLicenseLib.EStoreKeysOptions.EStoreKeysPerMachine;
        protected bool evaluationPerUser = true;
        protected internal SecureString communicationEncryptionKey = new SecureString();
        /// <summary>
        /// Only the EQlmCommunicationEncryptionKey getter reads this field, and it starts as an
        /// empty SecureString.
        /// </summary>
        private SecureString encryptedCommunicationKey = new SecureString();
        /// <summary>
        /// This starts true, so a fresh instance counts as needing its license definition built.
        /// This class sets it to true in several setters and never clears it.
        /// </summary>
        internal bool licenseDefinitionDirty = true;
        protected string evaluationLicenseKey = string.Empty;
        protected string overrideKeyStoreRegistry = string.Empty;
        protected LicenseTypeEnum licenseType;
        protected bool favorMachineLevelLicenseKey;
        /// <summary>
        /// This field is excluded from XML so the runtime license object is not written out with
        /// the settings.
        /// </summary>
        [XmlIgnore]
        public QlmLicenseLib.QlmLicense license;
        protected bool enableMultiByte = true;
        protected bool enableSoapExtension = true;

        // Properties
        public string QlmWebServiceUrl
        {
            get
            {
                return this.webServiceUrl;
            }
            set
            {
                if (this.webServiceUrl != value)
                {
                    this.webServiceUrl = value;
                    this.RaisePropertyChanged<string>(c => c.QlmWebServiceUrl);
                }
            }
        }

        public string EQlmCommunicationEncryptionKey
        {
            set
            {
                // The plain value is encrypted with the shared key and IV, then wrapped in a
                // SecureString so it can be compared with the stored encrypted key.
                SecureString communicationEncryptionKey = SecureStringFactory.Create(StringEncryptor.Encrypt(value, ItemConverter.Convert(KeySource.GetKey()), IvProvider.GetIv()));
                if (this.encryptedCommunicationKey != communicationEncryptionKey)
                {
                    this.RaisePropertyChanged<string>(c => c.EQlmCommunicationEncryptionKey);
                }
            }
            get
            {
                // This decrypts the stored text with the same key and IV that the setters use for
                // encryption, so the result is plain text.
                return StringDecryptor.Decrypt(SecureStringReader.Read(this.encryptedCommunicationKey), ItemConverter.Convert(KeySource.GetKey()), IvProvider.GetIv());
            }
        }

        /// <summary>
        /// This is excluded from XML serialization. It reads and writes communicationEncryptionKey
        /// directly, with no encryption step.
        /// </summary>
        [XmlIgnore]
        public string QlmCommunicationEncryptionKey
        {
            get
            {
                return SecureStringReader.Read(this.communicationEncryptionKey);
            }
            set
            {
                SecureString communicationEncryptionKey = SecureStringFactory.Create(value);
                // SecureString does not overload !=, so this compares object references. A freshly
                // created instance always differs from the stored one, so every set replaces the
                // field and raises the event.
                if (this.communicationEncryptionKey != communicationEncryptionKey)
                {
                    this.communicationEncryptionKey = communicationEncryptionKey;
                    this.RaisePropertyChanged<string>(c => c.QlmCommunicationEncryptionKey);
                }
            }
        }

        public bool QlmValidateCertificate
        {
            get
            {
                return this.validateCertificate;
            }
            set
            {
                if (this.validateCertificate != value)
                {
                    this.validateCertificate = value;
                    // The dirty flag is set and announced before the property's own event, so
                    // handlers of QlmValidateCertificate already see LicenseDefinitionDirty as
                    // true.
                    this.licenseDefinitionDirty = true;
                    this.RaisePropertyChanged<bool>(c => c.LicenseDefinitionDirty);
                    this.RaisePropertyChanged<bool>(c => c.QlmValidateCertificate);
                }
            }
        }

        /// <summary>
        /// This has no setter, so XmlSerializer skips it and the flag is not persisted with the
        /// other settings.
        /// </summary>
        public bool LicenseDefinitionDirty
        {
            get
            {
                return this.licenseDefinitionDirty;
            }
        }

        /// <summary>
        /// XmlAttribute makes this an attribute of the root element rather than a child element.
        /// </summary>
        [XmlAttribute]
        public bool QlmFormatLicenseKey
        {
            get
            {
                return this.formatLicenseKey;
            }
            set
            {
                if (this.formatLicenseKey != value)
                {
                    this.formatLicenseKey = value;
                    this.RaisePropertyChanged<bool>(c => c.QlmFormatLicenseKey);
                }
            }
        }

        [XmlAttribute]
        public int QlmFormatLicenseKeyGroupSize
        {
            get
            {
                return this.formatLicenseKeyGroupSize;
            }
            set
            {
                // No range check is made, so zero or negative group sizes are stored as given.
                if (this.formatLicenseKeyGroupSize != value)
                {
                    this.formatLicenseKeyGroupSize = value;
                    this.RaisePropertyChanged<int>(c => c.QlmFormatLicenseKeyGroupSize);
                }
            }
        }

        [XmlAttribute]
        public string QlmProductName
        {
            get
            {
                return this.productName;
            }
            set
            {
                // string.Compare with ignoreCase false is case-sensitive. For example, replacing
                // "abc" with "Abc" counts as a change, while null compared with null counts as
                // equal.
                if (string.Compare(this.productName, value, false) != 0)
                {
                    this.productName = value;
                    this.licenseDefinitionDirty = true;
                    this.RaisePropertyChanged<bool>(c => c.LicenseDefinitionDirty);
                    this.RaisePropertyChanged<string>(c => c.QlmProductName);
                }
            }
        }

        public string EQlmProductID
        {
            get
            {
                // This turns the integer product ID into decimal text and passes that text to
                // StringDecryptor.
                return StringDecryptor.Decrypt(this.productID.ToString(), ItemConverter.Convert(KeySource.GetKey()), IvProvider.GetIv());
            }
            set
            {
                string result = string.Empty;
                // A null or empty value leaves productID unchanged and raises no event.
                if (!string.IsNullOrEmpty(value))
                {
                    result = StringEncryptor.Encrypt(value, ItemConverter.Convert(KeySource.GetKey()), IvProvider.GetIv());
                    // int.Parse throws FormatException or OverflowException unless the text from
                    // StringEncryptor.Encrypt is a decimal integer within the range of int.
                    this.productID = int.Parse(result);
                    this.RaisePropertyChanged<string>(c => c.EQlmProductID);
                }
            }
        }

        [XmlIgnore]
        public int QlmProductID
        {
            get
            {
                return this.productID;
            }
            set
            {
                if (this.productID != value)
                {
                    this.productID = value;
                    this.licenseDefinitionDirty = true;
                    this.RaisePropertyChanged<bool>(c => c.LicenseDefinitionDirty);
                    this.RaisePropertyChanged<int>(c => c.QlmProductID);
                }
            }
        }

        public int QlmMajorVersion
        {
            get
            {
                return this.majorVersion;
            }
            set
            {
                if (this.majorVersion != value)
                {
                    this.majorVersion = value;
                    this.licenseDefinitionDirty = true;
                    this.RaisePropertyChanged<bool>(c => c.LicenseDefinitionDirty);
                    this.RaisePropertyChanged<int>(c => c.QlmMajorVersion);
                }
            }
        }

        public int QlmMinorVersion
        {
            get
            {
                return this.minorVersion;
            }
            set
            {
                if (this.minorVersion != value)
                {
                    this.minorVersion = value;
                    this.licenseDefinitionDirty = true;
                    this.RaisePropertyChanged<bool>(c => c.LicenseDefinitionDirty);
                    this.RaisePropertyChanged<int>(c => c.QlmMinorVersion);
                }
            }
        }

        public string EQlmEncryptionKey
        {
            get
            {
                // This decrypts the text held in encryptionKey. EQlmEncryptionKey is the form that
                // XmlSerializer reads and writes for this key.
                return StringDecryptor.Decrypt(SecureStringReader.Read(this.encryptionKey), ItemConverter.Convert(KeySource.GetKey()), IvProvider.GetIv());
            }
            set
            {
                string text = null;
                // A null or empty value is ignored, so the key cannot be cleared through this
                // property.
                if (!string.IsNullOrEmpty(value))
                {
                    text = StringEncryptor.Encrypt(value, ItemConverter.Convert(KeySource.GetKey()), IvProvider.GetIv());
                    this.encryptionKey = SecureStringFactory.Create(text);
                    this.RaisePropertyChanged<string>(c => c.EQlmEncryptionKey);
                }
            }
        }

        [XmlIgnore]
        public string QlmEncryptionKey
        {
            get
            {
                return SecureStringReader.Read(this.encryptionKey);
            }
            set
            {
                // This compares the text stored in encryptionKey with the new value. An equal
                // value therefore leaves the field and the dirty flag untouched.
                if (string.Compare(SecureStringReader.Read(this.encryptionKey), value, false) != 0)
                {
                    this.encryptionKey = SecureStringFactory.Create(value);
                    this.licenseDefinitionDirty = true;
                    this.RaisePropertyChanged<bool>(c => c.LicenseDefinitionDirty);
                    this.RaisePropertyChanged<string>(c => c.QlmEncryptionKey);
                }
            }
        }

        public string QlmVersion
        {
            get
            {
                return this.qlmVersion;
            }
            set
            {
                // For strings, != compares contents ordinally, so only a real text change raises
                // the event.
                if (this.qlmVersion != value)
                {
                    this.qlmVersion = value;
                    this.RaisePropertyChanged<string>(c => c.QlmVersion);
                }
            }
        }

        public string QlmPublicKey
        {
            get
            {
                return this.publicKey;
            }
            set
            {
                if (this.publicKey != value)
                {
                    this.publicKey = value;
                    // This notifies listeners to re-read LicenseDefinitionDirty, but this setter
                    // does not assign the licenseDefinitionDirty field.
                    this.RaisePropertyChanged<bool>(c => c.LicenseDefinitionDirty);
                    this.RaisePropertyChanged<string>(c => c.QlmPublicKey);
                }
            }
        }

        /// <summary>
        /// Browsable(false) hides this from property grids. It is still public and read/write, so
        /// XML serialization includes it.
        /// </summary>
        [Browsable(false)]
        public string EQlmGUID
        {
            get
            {
                return StringDecryptor.Decrypt(SecureStringReader.Read(this.persistenceKey), ItemConverter.Convert(KeySource.GetKey()), IvProvider.GetIv());
            }
            set
            {
                string text = null;
                if (!string.IsNullOrEmpty(value))
                {
                    // The value is encrypted and stored in persistenceKey. A null or empty value
                    // is ignored, so an existing GUID is kept.
                    text = StringEncryptor.Encrypt(value, ItemConverter.Convert(KeySource.GetKey()), IvProvider.GetIv());
                    this.persistenceKey = SecureStringFactory.Create(text);
                    this.RaisePropertyChanged<string>(c => c.EQlmGUID);
                }
            }
        }

        [XmlIgnore]
        public string QlmGUID
        {
            get
            {
                return SecureStringReader.Read(this.persistenceKey);
            }
            set
            {
                // This compares the stored text with the new value, case-sensitively, so a GUID
                // that differs only in letter case counts as a change and marks the definition
                // dirty.
                if (string.Compare(SecureStringReader.Read(this.persistenceKey), value, false) != 0)
                {
                    this.persistenceKey = SecureStringFactory.Create(value);
                    this.licenseDefinitionDirty = true;
                    this.RaisePropertyChanged<bool>(c => c.LicenseDefinitionDirty);
                    this.RaisePropertyChanged<string>(c => c.QlmGUID);
                }
            }
        }

        /// <summary>
        /// This is virtual, so a derived class may change how the computer ID is read or stored.
        /// The base setter marks the definition dirty on change.
        /// </summary>
        public virtual string QlmComputerID
        {
            get
            {
                return this.computerId;
            }
            set
            {
                if (string.Compare(this.computerId, value, false) != 0)
                {
                    this.computerId = value;
                    this.licenseDefinitionDirty = true;
                    this.RaisePropertyChanged<bool>(c => c.LicenseDefinitionDirty);
                    this.RaisePropertyChanged<string>(c => c.QlmComputerID);
                }
            }
        }

        public LicenseTypeEnum QlmLicenseType
        {
            get
            {
                return this.licenseType;
            }
            set
            {
                if (this.licenseType != value)
                {
                    this.licenseType = value;
                    this.licenseDefinitionDirty = true;
                    this.RaisePropertyChanged<bool>(c => c.LicenseDefinitionDirty);
                    this.RaisePropertyChanged<LicenseTypeEnum>(c => c.QlmLicenseType);
                }
            }
        }

        public QlmLicenseLib.EStoreKeysTo QlmStoreKeysLocation
        {
            get
            {
                return this.storeKeysTo;
            }
            set
            {
                // Unlike most setters here, this has no equality check, so assigning the current
                // value still raises PropertyChanged. The same holds for the registry override,
                // the store options, per-user evaluation and favor-machine-level setters.
                this.storeKeysTo = value;
                this.RaisePropertyChanged<QlmLicenseLib.EStoreKeysTo>(c => c.QlmStoreKeysLocation);
            }
        }

        public string QlmOverrideKeyStoreRegistry
        {
            get
            {
                return this.overrideKeyStoreRegistry;
            }
            set
            {
                this.overrideKeyStoreRegistry = value;
                this.RaisePropertyChanged<string>(c => c.QlmOverrideKeyStoreRegistry);
            }
        }

        public QlmLicenseLib.EStoreKeysOptions QlmStoreKeysOptions
        {
            get
            {
                return this.storeKeysOption;
            }
            set
            {
                this.storeKeysOption = value;
                this.RaisePropertyChanged<QlmLicenseLib.EStoreKeysOptions>(c => c.QlmStoreKeysOptions);
            }
        }

        public bool QlmEvaluationPerUser
        {
            get
            {
                return this.evaluationPerUser;
            }
            set
            {
                this.evaluationPerUser = value;
                this.RaisePropertyChanged<bool>(c => c.QlmEvaluationPerUser);
            }
        }

        public bool QlmFavorMachineLevelLicenseKey
        {
            get
            {
                return this.favorMachineLevelLicenseKey;
            }
            set
            {
                this.favorMachineLevelLicenseKey = value;
                this.RaisePropertyChanged<bool>(c => c.QlmFavorMachineLevelLicenseKey);
            }
        }

        public string QlmEvaluationLicenseKey
        {
            get
            {
                return this.evaluationLicenseKey;
            }
            set
            {
                // Any different string, including null, replaces the evaluation key. This setter
                // does not touch the dirty flag.
                if (this.evaluationLicenseKey != value)
                {
                    this.evaluationLicenseKey = value;
                    this.RaisePropertyChanged<string>(c => c.QlmEvaluationLicenseKey);
                }
            }
        }

        public bool QlmEnableMultiByte
        {
            get
            {
                return this.enableMultiByte;
            }
            set
            {
                if (this.enableMultiByte != value)
                {
                    this.enableMultiByte = value;
                    this.RaisePropertyChanged<bool>(c => c.QlmEnableMultiByte);
                }
            }
        }

        public bool QlmEnableSoapExtension
        {
            get
            {
                return this.enableSoapExtension;
            }
            set
            {
                if (this.enableSoapExtension != value)
                {
                    this.enableSoapExtension = value;
                    this.RaisePropertyChanged<bool>(c => c.QlmEnableSoapExtension);
                }
            }
        }

        // Methods
        internal string GetLicenseTypeLabel()
        {
            // Trace of the result: ComputerName returns Environment.MachineName, UserDefined
            // returns computerId, and any other type returns an empty string.
            string computerID = string.Empty;
            if (this.licenseType != LicenseTypeEnum.ComputerName)
            {
                if (this.licenseType == LicenseTypeEnum.UserDefined)
                {
                    computerID = this.computerId;
                }
                return computerID;
            }
            return Environment.MachineName;
        }

        // Events
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged<T0>(Expression<Func<QlmLicenseProperties, T0>> expression)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                // The expression is only inspected and never compiled or run. GetProperty turns c
                // => c.QlmProductID into the string "QlmProductID" for the event args.
                handler(this, new PropertyChangedEventArgs(GetProperty<T0>(expression)));
            }
        }

        /// <summary>
        /// This takes the property name from a lambda, so event names follow renames at compile
        /// time. It is public and static, so it can be called without an instance.
        /// </summary>
        public static string GetProperty<T>(Expression<Func<QlmLicenseProperties, T>> expr)
        {
            // The body must be a plain member access. If T differs from the property type, as in c
            // => (object)c.QlmProductID, the body is a conversion node and the ArgumentException
            // here is thrown.
            MemberExpression body = expr.Body as MemberExpression;
            if (body == null)
            {
                throw new ArgumentException(QlmWpfControls.Properties.Resources.PropertyExpressionArgument);
            }
            // Field access such as c.license gives a FieldInfo rather than a PropertyInfo, so it
            // is rejected with the second message.
            PropertyInfo member = body.Member as PropertyInfo;
            if (member == null)
            {
                throw new ArgumentException(QlmWpfControls.Properties.Resources.FieldExpressionArgument);
            }
            // Only the member name is returned, without the declaring type, which matches what
            // PropertyChangedEventArgs expects.
            return member.Name;
        }
    }
}
