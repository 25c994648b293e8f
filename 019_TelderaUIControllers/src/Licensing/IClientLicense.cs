using System;

namespace Teldera.UI.Controllers.Licensing
{
    /// <summary>
    /// A module licence as the licensing controller and the activation dialog use it: full or
    /// trial.
    /// </summary>
    public interface IClientLicense
    {
        /// <summary>Whether this is a trial licence.</summary>
        bool IsTrial { get; }

        /// <summary>The last day the licence is good for.</summary>
        DateTime EffectiveEndDate { get; }

        /// <summary>Whether the loaded licence is valid on this machine.</summary>
        bool IsValid();

        /// <summary>Loads the licence file.</summary>
        bool LoadFile();

        /// <summary>Activates the licence with the licence number and activation code.</summary>
        bool ActivateOnline(int licenseId, string password);
    }
}
