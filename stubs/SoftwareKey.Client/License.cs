// Stand-in for the SoftwareKey licensing client (com.softwarekey.Client.Licensing), a licence host
// that is not available here. Only the members the program calls. It always refuses: no licence
// file loads, no installation status checks out, no activation succeeds, no identifier matches.
namespace com.softwarekey.Client.Licensing
{
    using System;
    using System.Collections.Generic;
    using com.softwarekey.Client.WebService.XmlActivationService;

    /// <summary>The last error of a licence operation.</summary>
    public class LicenseError
    {
        /// <summary>Error number of the stand-in: no licensing service is available.</summary>
        public const int ServiceUnavailable = 5000;

        public LicenseError(int errorNumber) : this(errorNumber, null)
        {
        }

        public LicenseError(int errorNumber, Exception errorException)
        {
            ErrorNumber = errorNumber;
            ErrorException = errorException;
            ErrorString = errorException != null
                ? errorException.Message
                : "Licensing is not available: the licensing client is a stand-in that refuses every licence.";
        }

        public int ErrorNumber { get; private set; }

        public int ExtendedErrorNumber { get; set; }

        public string ErrorString { get; private set; }

        public Exception ErrorException { get; private set; }
    }

    /// <summary>Base of the machine identifier algorithms.</summary>
    public abstract class SystemIdentifierAlgorithm
    {
    }

    public class NicIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
    }

    public class ComputerNameIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
    }

    public class HardDiskVolumeSerialIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
    }

    /// <summary>One machine identifier.</summary>
    public class SystemIdentifier
    {
        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>Activation data for the given identifiers (none are ever gathered here).</summary>
        public static string GenerateActivationDataXml(IList<SystemIdentifier> identifiers)
        {
            return "<ActivationData />";
        }
    }

    /// <summary>
    /// A licence. The stand-in holds no licence: loading, checking, activating and refreshing all
    /// fail and leave LastError set.
    /// </summary>
    public class License
    {
        protected LicenseError m_lastError = new LicenseError(LicenseError.ServiceUnavailable);
        protected int m_installationId;
        private readonly List<SystemIdentifierAlgorithm> identifierAlgorithms = new List<SystemIdentifierAlgorithm>();
        private readonly List<string> timeServers = new List<string>();
        private readonly List<SystemIdentifier> currentIdentifiers = new List<SystemIdentifier>();

        public License(string encryptionKey, string productVersion, bool a, bool b, int productId, string webServiceUrl, string installationName)
        {
            ProductVersion = productVersion;
            ThisProductID = productId;
            InstallationName = installationName;
            CurrentSessionCode = string.Empty;
            encryptionKeyText = encryptionKey;
        }

        private readonly string encryptionKeyText;

        public LicenseError LastError { get { return m_lastError; } }

        /// <summary>No licence is loaded, so it ended long ago.</summary>
        public DateTime EffectiveEndDate { get { return DateTime.MinValue; } }

        public int ThisProductID { get; private set; }

        public string ProductVersion { get; private set; }

        public string InstallationName { get; private set; }

        public string CurrentSessionCode { get; private set; }

        public IList<SystemIdentifier> CurrentIdentifiers { get { return currentIdentifiers; } }

        public int NumberOfMatchingIdentifiers { get { return 0; } }

        public void AddIdentifierAlgorithm(SystemIdentifierAlgorithm algorithm)
        {
            identifierAlgorithms.Add(algorithm);
        }

        public void InitializeCurrentIdentifiers()
        {
            currentIdentifiers.Clear();
        }

        public void AddTimeServerCheck(string url)
        {
            timeServers.Add(url);
        }

        protected string GetEncryptionKey()
        {
            return encryptionKeyText;
        }

        /// <summary>Refuses: no licence file is read.</summary>
        public bool LoadFile(string path)
        {
            return Refuse();
        }

        /// <summary>Refuses: licence contents are never accepted.</summary>
        public bool Load(string contents)
        {
            return Refuse();
        }

        public bool CheckInstallationStatus()
        {
            return Refuse();
        }

        public bool CheckInstallationStatus(XmlActivationService client)
        {
            return Refuse();
        }

        public bool ActivateInstallationLicenseFile(int licenseId, string password, ref string licenseContent)
        {
            return ActivateInstallationLicenseFile(licenseId, password, new XmlActivationService(), ref licenseContent);
        }

        public virtual bool ActivateInstallationLicenseFile(int licenseId, string password, XmlActivationService client, ref string licenseContent)
        {
            licenseContent = string.Empty;
            return Refuse();
        }

        public bool RefreshLicense(ref string licenseContent)
        {
            licenseContent = string.Empty;
            return Refuse();
        }

        private bool Refuse()
        {
            m_lastError = new LicenseError(LicenseError.ServiceUnavailable);
            return false;
        }
    }
}
