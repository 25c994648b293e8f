using System;

namespace Teldera.Updater
{
    /// <summary>
    /// Entry of Teldera.Updater.exe, started by UpdateController.InstallUpdateIfPresent with the
    /// ready installer's path: installs it once Teldera.Application has exited.
    /// </summary>
    public static class UpdaterEntry
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                return 1;
            }
            return UpdateInstaller.InstallUpdate(args[0]) ? 0 : 1;
        }
    }
}
