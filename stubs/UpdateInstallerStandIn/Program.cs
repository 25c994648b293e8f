// Stand-in for the Teldera setup program offered by the update server (the real installer can't
// be had). It installs nothing: it records that it ran, with its arguments, in installer-ran.txt
// beside itself, and exits with 0.
using System;
using System.IO;

namespace UpdateInstallerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "installer-ran.txt"),
                DateTime.Now.ToString("s") + " " + string.Join(" ", args) + Environment.NewLine);
            return 0;
        }
    }
}
