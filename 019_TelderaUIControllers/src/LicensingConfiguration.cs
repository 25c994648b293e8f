/*
 * Holds static license settings for four modules. One table holds license error messages keyed by
 * codes 5000 to 5023. Another holds module records keyed by module name, each with a purchase or
 * support link, full and trial license file paths, two trial aliases, an enterprise flag and a
 * product option id. Every text value is fetched by number from StringDecryptor when the type
 * initialises. All four module folders sit under the common application data folder and are
 * created if missing. GetErrorMessage turns a license's last error into display text using the
 * message table.
 */
using System;
using System.Collections.Generic;
using Teldera.UI.Controllers.Licensing;
using com.softwarekey.Client.Licensing;

using System.IO;

namespace Teldera.UI.Controllers
{
    internal sealed class LicensingConfiguration
    {
        /// <summary>
        /// Maps an error code to its message text; GetErrorMessage looks up both the main and the
        /// extended error number in it.
        /// </summary>
        public static readonly IDictionary<int, string> ErrorMessages;
        /// <summary>
        /// These folder paths are shared by the module records and by the directory creation at the
        /// end of the static constructor.
        /// </summary>
        private static readonly string firstModuleFolder;
        private static readonly string secondModuleFolder;
        private static readonly string thirdModuleFolder;
        private static readonly string fourthModuleFolder;
        /// <summary>
        /// Each key is built from the same id as that record's ModuleName, so looking up a module
        /// by its own name finds it.
        /// </summary>
        public static readonly IDictionary<string, ModuleLicenseInfo> Modules;

        /// <summary>
        /// Runs once, on first use of the type. Each table is built in a local and assigned to its
        /// public field only when complete.
        /// </summary>
        static LicensingConfiguration()
        {
            Dictionary<int, string> errorMessages = new Dictionary<int, string>();
            // Dictionary.Add throws on a repeated key, and an exception thrown from a static
            // constructor leaves the whole type unusable for the rest of the process.
            errorMessages.Add(5000, StringDecryptor.GetString(1046972702));
            errorMessages.Add(5001, StringDecryptor.GetString(1046972924));
            errorMessages.Add(5002, StringDecryptor.GetString(1046972886));
            errorMessages.Add(5003, StringDecryptor.GetString(1046972849));
            errorMessages.Add(5004, StringDecryptor.GetString(1046972840));
            errorMessages.Add(5005, StringDecryptor.GetString(1046972805));
            errorMessages.Add(5006, StringDecryptor.GetString(1046973052));
            errorMessages.Add(5007, StringDecryptor.GetString(1046973019));
            errorMessages.Add(5008, StringDecryptor.GetString(1046972978));
            errorMessages.Add(5009, StringDecryptor.GetString(1046972944));
            errorMessages.Add(5010, StringDecryptor.GetString(1046972940));
            errorMessages.Add(5011, StringDecryptor.GetString(1046973156));
            errorMessages.Add(5012, StringDecryptor.GetString(1046973121));
            errorMessages.Add(5013, StringDecryptor.GetString(1046973119));
            errorMessages.Add(5014, StringDecryptor.GetString(1046973084));
            errorMessages.Add(5015, StringDecryptor.GetString(1046973302));
            errorMessages.Add(5016, StringDecryptor.GetString(1046973269));
            errorMessages.Add(5017, StringDecryptor.GetString(1046973234));
            errorMessages.Add(5018, StringDecryptor.GetString(1046973201));
            errorMessages.Add(5019, StringDecryptor.GetString(1046973424));
            errorMessages.Add(5020, StringDecryptor.GetString(1046973414));
            errorMessages.Add(5021, StringDecryptor.GetString(1046973389));
            errorMessages.Add(5022, StringDecryptor.GetString(1046973348));
            errorMessages.Add(5023, StringDecryptor.GetString(1046973342));
            ErrorMessages = errorMessages;

            // Each folder is CommonApplicationData joined with a fetched name; Path.Combine
            // returns the second part alone if that part is a rooted path.
            firstModuleFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringDecryptor.GetString(1046975589));
            secondModuleFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringDecryptor.GetString(1046975549));
            thirdModuleFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringDecryptor.GetString(1046975721));
            fourthModuleFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringDecryptor.GetString(1046975637));

            Dictionary<string, ModuleLicenseInfo> modules = new Dictionary<string, ModuleLicenseInfo>();

            ModuleLicenseInfo firstModule = new ModuleLicenseInfo();
            firstModule.ModuleName = StringDecryptor.GetString(1046975809);
            firstModule.PurchaseOrSupportLink = StringDecryptor.GetString(1046975823);
            // The full license file, the trial file and both trial aliases all live in the
            // module's own folder.
            firstModule.FullLicenseFilePath = Path.Combine(firstModuleFolder, StringDecryptor.GetString(1046975974));
            firstModule.TrialLicenseFilePath = Path.Combine(firstModuleFolder, StringDecryptor.GetString(1046975947));
            firstModule.TrialLicenseFileAliases = new string[]
            {
                Path.Combine(firstModuleFolder, StringDecryptor.GetString(1046975888)),
                Path.Combine(firstModuleFolder, StringDecryptor.GetString(1046976125))
            };
            // Only the first module is marked as not enterprise; the other three are marked
            // enterprise.
            firstModule.IsEnterprise = false;
            // Product option ids are fixed per module, and all four differ.
            firstModule.ProductOptionId = 13947;
            // The key comes from the same id as ModuleName, and GetString caches by id, so this
            // second call returns the string already fetched.
            modules.Add(StringDecryptor.GetString(1046975809), firstModule);

            ModuleLicenseInfo secondModule = new ModuleLicenseInfo();
            secondModule.ModuleName = StringDecryptor.GetString(1046976070);
            secondModule.PurchaseOrSupportLink = StringDecryptor.GetString(1046976055);
            secondModule.FullLicenseFilePath = Path.Combine(secondModuleFolder, StringDecryptor.GetString(1046976024));
            secondModule.TrialLicenseFilePath = Path.Combine(secondModuleFolder, StringDecryptor.GetString(1046976225));
            secondModule.TrialLicenseFileAliases = new string[]
            {
                Path.Combine(secondModuleFolder, StringDecryptor.GetString(1046976198)),
                Path.Combine(secondModuleFolder, StringDecryptor.GetString(1046976175))
            };
            secondModule.IsEnterprise = true;
            secondModule.ProductOptionId = 14852;
            modules.Add(StringDecryptor.GetString(1046976070), secondModule);

            ModuleLicenseInfo thirdModule = new ModuleLicenseInfo();
            thirdModule.ModuleName = StringDecryptor.GetString(1046976372);
            thirdModule.PurchaseOrSupportLink = StringDecryptor.GetString(1046976356);
            thirdModule.FullLicenseFilePath = Path.Combine(thirdModuleFolder, StringDecryptor.GetString(1046976328));
            thirdModule.TrialLicenseFilePath = Path.Combine(thirdModuleFolder, StringDecryptor.GetString(1046976273));
            thirdModule.TrialLicenseFileAliases = new string[]
            {
                Path.Combine(thirdModuleFolder, StringDecryptor.GetString(1046976502)),
                Path.Combine(thirdModuleFolder, StringDecryptor.GetString(1046976479))
            };
            thirdModule.IsEnterprise = true;
            thirdModule.ProductOptionId = 14854;
            modules.Add(StringDecryptor.GetString(1046976372), thirdModule);

            ModuleLicenseInfo fourthModule = new ModuleLicenseInfo();
            fourthModule.ModuleName = StringDecryptor.GetString(1046976420);
            fourthModule.PurchaseOrSupportLink = StringDecryptor.GetString(1046976407);
            fourthModule.FullLicenseFilePath = Path.Combine(fourthModuleFolder, StringDecryptor.GetString(1046974586));
            fourthModule.TrialLicenseFilePath = Path.Combine(fourthModuleFolder, StringDecryptor.GetString(1046974531));
            fourthModule.TrialLicenseFileAliases = new string[]
            {
                Path.Combine(fourthModuleFolder, StringDecryptor.GetString(1046974504)),
                Path.Combine(fourthModuleFolder, StringDecryptor.GetString(1046974705))
            };
            fourthModule.IsEnterprise = true;
            fourthModule.ProductOptionId = 14853;
            modules.Add(StringDecryptor.GetString(1046976420), fourthModule);

            Modules = modules;

            // Folder creation runs after both tables are assigned. Any exception here is
            // swallowed, so the type still initialises even when a folder could not be made.
            try
            {
                if (!Directory.Exists(firstModuleFolder))
                {
                    Directory.CreateDirectory(firstModuleFolder);
                }
                if (!Directory.Exists(secondModuleFolder))
                {
                    Directory.CreateDirectory(secondModuleFolder);
                }
                if (!Directory.Exists(thirdModuleFolder))
                {
                    Directory.CreateDirectory(thirdModuleFolder);
                }
                if (!Directory.Exists(fourthModuleFolder))
                {
                    Directory.CreateDirectory(fourthModuleFolder);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tries the main error number first, then the extended one. The first match returns the
        /// number, a fetched separator and the message; for example, code 5003 yields "5003", the
        /// separator and the 5003 message. With no match, the license's own error string is
        /// returned unchanged.
        /// </summary>
        public static string GetErrorMessage(License license)
        {
            if (ErrorMessages.ContainsKey(license.LastError.ErrorNumber))
            {
                // string.Concat converts the int with ToString, so the code appears in decimal.
                return string.Concat(license.LastError.ErrorNumber, StringDecryptor.GetString(1046972694), ErrorMessages[license.LastError.ErrorNumber]);
            }

            if (ErrorMessages.ContainsKey(license.LastError.ExtendedErrorNumber))
            {
                return string.Concat(license.LastError.ExtendedErrorNumber, StringDecryptor.GetString(1046972694), ErrorMessages[license.LastError.ExtendedErrorNumber]);
            }

            return license.LastError.ErrorString;
        }
    }
}
