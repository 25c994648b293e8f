// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which exists only on
// Windows. Only the members the program calls. A shortcut is saved as a small text file at the
// shortcut path (target, arguments, working directory, description, hot key), not as a Windows
// .lnk file.
namespace IWshRuntimeLibrary
{
    using System.IO;
    using System.Text;

    /// <summary>A shell shortcut.</summary>
    public interface IWshShortcut
    {
        string TargetPath { get; set; }

        string Arguments { get; set; }

        string Description { get; set; }

        string Hotkey { get; set; }

        string WorkingDirectory { get; set; }

        string FullName { get; }

        void Save();
    }

    /// <summary>The script host shell: creates shortcuts.</summary>
    public class WshShell
    {
        /// <summary>Creates a shortcut object for the path; it is written by Save.</summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private sealed class WshShortcut : IWshShortcut
        {
            public WshShortcut(string fullName)
            {
                FullName = fullName;
            }

            public string TargetPath { get; set; }

            public string Arguments { get; set; }

            public string Description { get; set; }

            public string Hotkey { get; set; }

            public string WorkingDirectory { get; set; }

            public string FullName { get; private set; }

            public void Save()
            {
                string folder = Path.GetDirectoryName(FullName);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                StringBuilder text = new StringBuilder();
                text.AppendLine("[Shortcut]");
                text.AppendLine("TargetPath=" + TargetPath);
                text.AppendLine("Arguments=" + Arguments);
                text.AppendLine("WorkingDirectory=" + WorkingDirectory);
                text.AppendLine("Description=" + Description);
                text.AppendLine("Hotkey=" + Hotkey);
                File.WriteAllText(FullName, text.ToString());
            }
        }
    }
}
