using System;
using System.IO;
using com.softwarekey.Client.Licensing;

namespace Teldera.UI.Controllers.Licensing
{
    /// <summary>
    /// A trial licence of a module. Its file lies beside the full licence file; the aliases are
    /// further copies that mark that a trial was started on this machine. A fresh trial is
    /// requested from the activation service and written to the trial file and its aliases.
    /// </summary>
    public class TrialClientLicense : License, IClientLicense
    {
        private readonly string fullLicenseFile;
        private readonly string trialLicenseFile;
        private readonly string[] trialLicenseFileAliases;

        public TrialClientLicense(string fullLicenseFilePath, string trialLicenseFilePath, string[] trialLicenseFileAliases)
            : base(
            "WinCore-1.3.4.3",
            "10.0.16.4",
            true,
            true,
            196264,
            @"https://webservices.softwarekey.com/Servers/{00000000-0000-0000-0000-000000000000}/Services/ActivationService.asmx",
            string.Empty)
        {
            this.fullLicenseFile = fullLicenseFilePath;
            this.trialLicenseFile = trialLicenseFilePath;
            this.trialLicenseFileAliases = trialLicenseFileAliases ?? new string[0];
        }

        /// <summary>
        /// Always true for a trial licence.
        /// </summary>
        public bool IsTrial
        {
            get { return true; }
        }

        /// <summary>
        /// Loads the trial licence file.
        /// </summary>
        public bool LoadFile()
        {
            return LoadFile(trialLicenseFile);
        }

        /// <summary>
        /// A trial is valid while its installation checks out and its end date has not passed.
        /// </summary>
        public bool IsValid()
        {
            if (!CheckInstallationStatus())
            {
                return false;
            }

            if (EffectiveEndDate < DateTime.Now.Date)
            {
                m_lastError = new LicenseError(9400);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts a fresh trial: refused when a trial was already started here (an alias file
        /// exists) or a full licence file exists; otherwise the trial licence is requested from the
        /// activation service and saved to the trial file and its aliases.
        /// </summary>
        public bool CreateFreshTrial()
        {
            foreach (string path in trialLicenseFileAliases)
            {
                if (File.Exists(path))
                {
                    m_lastError = new LicenseError(9201);
                    return false;
                }
            }

            if (File.Exists(fullLicenseFile))
            {
                m_lastError = new LicenseError(9201);
                return false;
            }

            string licenseContent = string.Empty;
            if (!ActivateInstallationLicenseFile(0, string.Empty, ref licenseContent))
            {
                return false;
            }

            try
            {
                File.WriteAllText(trialLicenseFile, licenseContent);
                foreach (string path in trialLicenseFileAliases)
                {
                    File.WriteAllText(path, licenseContent);
                }
            }
            catch (Exception error)
            {
                m_lastError = new LicenseError(9201, error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A trial is upgraded through the full licence, so it cannot be activated itself.
        /// </summary>
        public bool ActivateOnline(int licenseId, string password)
        {
            m_lastError = new LicenseError(9201);
            return false;
        }
    }
}
