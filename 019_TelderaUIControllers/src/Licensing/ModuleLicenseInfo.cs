/*
 * Holds one module's licensing settings as plain settable properties, with no checks and no
 * defaults beyond the field defaults. LicensingController reads these from
 * LicensingConfiguration.Modules to build full and trial licence objects and to choose the
 * dialog's link and link text.
 */
namespace Teldera.UI.Controllers.Licensing
{
    public class ModuleLicenseInfo
    {
        #region Fields

        private string moduleName;

        private string purchaseOrSupportLink;

        /// <summary>
        /// Used for the full licence and also given as the first path to the trial licence.
        /// </summary>
        private string fullLicenseFilePath;

        private string trialLicenseFilePath;

        /// <summary>
        /// Passed with TrialLicenseFilePath to the trial licence; it stays null unless set, as
        /// nothing here supplies a default.
        /// </summary>
        private string[] trialLicenseFileAliases;

        /// <summary>
        /// When true, the information list shows Support... instead of Purchase Upgrade...; it is
        /// also passed to the activation dialog.
        /// </summary>
        private bool isEnterprise;

        /// <summary>
        /// Given with FullLicenseFilePath to each full licence object.
        /// </summary>
        private int productOptionId;

        #endregion

        #region Public Properties

        public string ModuleName
        {
            get
            {
                return this.moduleName;
            }

            set
            {
                this.moduleName = value;
            }
        }

        public string PurchaseOrSupportLink
        {
            get
            {
                return this.purchaseOrSupportLink;
            }

            set
            {
                this.purchaseOrSupportLink = value;
            }
        }

        public string FullLicenseFilePath
        {
            get
            {
                return this.fullLicenseFilePath;
            }

            set
            {
                this.fullLicenseFilePath = value;
            }
        }

        public string TrialLicenseFilePath
        {
            get
            {
                return this.trialLicenseFilePath;
            }

            set
            {
                this.trialLicenseFilePath = value;
            }
        }

        public string[] TrialLicenseFileAliases
        {
            get
            {
                return this.trialLicenseFileAliases;
            }

            set
            {
                this.trialLicenseFileAliases = value;
            }
        }

        public bool IsEnterprise
        {
            get
            {
                return this.isEnterprise;
            }

            set
            {
                this.isEnterprise = value;
            }
        }

        public int ProductOptionId
        {
            get
            {
                return this.productOptionId;
            }

            set
            {
                this.productOptionId = value;
            }
        }

        #endregion
    }
}
