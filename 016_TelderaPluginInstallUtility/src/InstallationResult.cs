/*
 * Carries an operation's outcome: a success flag, a message and an optional exception.
 */
using System;

namespace Teldera.PluginInstallUtility {
    public class InstallationResult {
        public bool Succeeded { get; set; }
        public string Message { get; set; }
        public Exception Cause { get; set; }
    }
}
