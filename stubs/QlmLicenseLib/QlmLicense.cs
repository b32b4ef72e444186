// Stand-in for the licensing library and its licence server, which cannot be had here.
// It keeps keys and settings in files and formats keys for real; the licence check stays in force:
// every key and every activation is refused, and no setting turns that off.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace QlmLicenseLib
{
    [Flags]
    public enum ELicenseStatus
    {
        EKeyInvalid = 1,
        EKeyProductInvalid = 2,
        EKeyVersionInvalid = 4,
        EKeyMachineInvalid = 8,
        EKeyTampered = 16,
        EKeyDemo = 32,
        EKeyExpired = 64,
        EKeyPermanent = 128,
        EKeyNeedsActivation = 256,
        EKeyExceededAllowedInstances = 512
    }

    public enum ELicenseType
    {
        Generic
    }

    public enum EStoreKeysTo
    {
        ERegistry
    }

    [Flags]
    public enum EStoreKeysOptions
    {
        EStoreKeysPerUser = 1,
        EStoreKeysPerMachine = 2,
        EStoreKeysPerUserAndMachine = 3
    }

    public interface ILicenseInfo
    {
        string LicenseKey { get; set; }
        string ComputerKey { get; set; }
    }

    public class LicenseInfo : ILicenseInfo
    {
        public string LicenseKey { get; set; }
        public string ComputerKey { get; set; }
    }

    public class QlmLicense
    {
        private const string KeysFileName = "keys.dat";

        private ELicenseStatus status = ELicenseStatus.EKeyInvalid;

        public QlmLicense(bool validateCertificate)
        {
        }

        public string CommunicationEncryptionKey { get; set; }
        public string LicenseEngineVersion { get; set; }
        public string PublicKey { get; set; }
        public EStoreKeysTo StoreKeysLocation { get; set; }
        public EStoreKeysOptions StoreKeysOptions { get; set; }
        public bool EvaluationPerUser { get; set; }
        public string OverrideKeyStoreRegistry { get; set; }
        public bool EnableMultiByte { get; set; }
        public bool EnableSoapExtension { get; set; }
        public bool FavorMachineLevelLicenseKey { get; set; }
        public bool UseProxy { get; set; }
        public string ProxyHost { get; set; }
        public int ProxyPort { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyDomain { get; set; }
        public string ProxyPassword { get; set; }
        public ELicenseType LicenseType { get; set; } = ELicenseType.Generic;
        public bool RequireUserLevelKeys { get; set; }

        /// <summary>
        /// Folder of the defined product's keys and settings, under the user's local application data.
        /// </summary>
        public string KeysFolder { get; private set; }

        public void DefineProduct(int productID, string productName, int majorVersion, int minorVersion, string encryptionKey, string guid)
        {
            KeysFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QlmLicenseLib", guid);
        }

        public string ValidateLicenseEx(string key, string computerID)
        {
            status = ELicenseStatus.EKeyInvalid;
            return GetLongLicenseKeyMessage(key, (int)status);
        }

        public ELicenseStatus GetStatus()
        {
            return status;
        }

        public string GetLongLicenseKeyMessage(string key, int status)
        {
            return string.Format("License key '{0}': {1}.", key, (ELicenseStatus)status);
        }

        public bool RequiresActivation(ELicenseType licenseType)
        {
            return licenseType != ELicenseType.Generic;
        }

        public static bool IsUndefinedLicenseType(ELicenseType licenseType)
        {
            return !Enum.IsDefined(typeof(ELicenseType), licenseType);
        }

        public bool ActivateLicense(string key, string computerKey, string computerID, out string message)
        {
            message = string.Format("The license key '{0}' was refused.", key);
            return false;
        }

        public bool ActivateLicense(string webServiceUrl, string key, string computerID, string computerName, string version, string userData, out string response)
        {
            response = new XElement("activation", new XElement("error", string.Format("The license server refused the license key '{0}'.", key))).ToString();
            return false;
        }

        public bool ParseResults(string response, ref ILicenseInfo info, ref string result)
        {
            result = (string)XElement.Parse(response).Element("error");
            return false;
        }

        public bool StoreKeysEx(string key, string computerKey, ref bool machineLevelStored, ref bool userLevelStored, ref string error)
        {
            return StoreDataToFile(Path.Combine(KeysFolder, KeysFileName), key + Environment.NewLine + computerKey, StoreKeysOptions, ref machineLevelStored, ref userLevelStored, ref error);
        }

        public void GetKeyAndActivationInfo(out string key, out string activationInfo)
        {
            string path = Path.Combine(KeysFolder, KeysFileName);
            string[] lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
            key = lines.ElementAtOrDefault(0) ?? string.Empty;
            activationInfo = lines.ElementAtOrDefault(1) ?? string.Empty;
        }

        public static bool StoreDataToFile(string path, string data, EStoreKeysOptions options, ref bool machineLevelStored, ref bool userLevelStored, ref string error)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, data);
                machineLevelStored = userLevelStored = true;
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                machineLevelStored = userLevelStored = false;
                error = ex.Message;
                return false;
            }
        }

        public string SeparateLicenseKeyGroup(string key, int groupSize, int maxGroupSize)
        {
            return string.Join("-", key.Replace("-", string.Empty).Chunk(groupSize).Select(group => new string(group)));
        }
    }
}
