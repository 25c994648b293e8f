// Stand-in for the SoftwareKey activation web-service client (com.softwarekey.Client.WebService),
// a licence server that is not available here. Every call fails: nothing is activated.
namespace com.softwarekey.Client.WebService
{
}

namespace com.softwarekey.Client.WebService.XmlActivationService
{
    using com.softwarekey.Client.Licensing;

    /// <summary>The activation service client: only its address.</summary>
    public class XmlActivationService
    {
        public string Url { get; set; }
    }

    /// <summary>The activation call. CallWebService always fails; no licence contents come back.</summary>
    public class ActivateInstallationLicenseFile
    {
        public ActivateInstallationLicenseFile(string encryptionKey)
        {
            LicenseFileContents = string.Empty;
        }

        public int LicenseID { get; set; }
        public string Password { get; set; }
        public int ProductID { get; set; }
        public int ProdOptionID { get; set; }
        public string ProductVersion { get; set; }
        public string InstallationName { get; set; }
        public string SessionCode { get; set; }
        public string ActivationData { get; set; }
        public XmlActivationService WebServiceClient { get; set; }
        public LicenseError LastError { get; private set; }
        public string LicenseFileContents { get; private set; }
        public int InstallationID { get; private set; }

        public bool CallWebService()
        {
            LastError = new LicenseError(LicenseError.ServiceUnavailable);
            return false;
        }
    }
}
