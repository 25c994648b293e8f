/*
 * Lets the user turn automatic start on or off by creating or deleting a shortcut file at
 * ApplicationPaths.SHORT_CUT_PATH. Init hooks the menu item and sets its check mark from whether
 * that file exists. Each click acts on the current mark and then re-reads the file, so the mark
 * follows the disk rather than the click. The shortcut is written through the Windows Script Host
 * COM object and points at the executable in the startup folder, with the startup folder as its
 * working directory.
 */
using System;
using System.Collections.Generic;
using Teldera.UI.Framework;
using System.Windows.Forms;
using Teldera.Utility;
using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
    using IWshRuntimeLibrary;

    public class AutoStartTelderaMenuController : BaseController
    {
        public const string NAME = "AutoStartTelderaMenuController";

        private static readonly string[] DEPENDENCIES = new string[] { };
        /// <summary>
        /// Static, so the path is computed once, when the class is first used.
        /// </summary>
        private static readonly string appPath = string.Format(@"{0}\{1}", Application.StartupPath, AppPathController.TELDERA_EXECUTABLE_NAME);

        public AutoStartTelderaMenuController() : base(NAME, DEPENDENCIES)
        {
        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);
            this.View.Sidebar.MenuItems.AutoStartTelderaMenuItem.Click += this.AutoStartTelderaMenuItem_Click;
            this.View.Sidebar.MenuItems.AutoStartTelderaMenuItem.Checked = this.CheckTelderaShortcut();
        }

        /// <summary>
        /// Creates a shortcut to the given program.
        /// </summary>
        private void CreateShortcut(string programPath, string path, string description, string arguments, string hotKey, string workingDirectory)
        {
            WshShell shell = new WshShell();
            // CreateShortcut only builds the shortcut in memory, and nothing is written to disk
            // until Save is called.
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(path);
            shortcut.TargetPath = programPath;
            shortcut.Description = description;

            // Null or empty optional values are left unset, so the shortcut keeps its defaults for
            // them; the click handler passes null for both arguments and hotkey.
            if (!string.IsNullOrEmpty(arguments))
            {
                shortcut.Arguments = arguments;
            }

            if (!string.IsNullOrEmpty(hotKey))
            {
                shortcut.Hotkey = hotKey;
            }

            if (!string.IsNullOrEmpty(workingDirectory))
            {
                shortcut.WorkingDirectory = workingDirectory;
            }

            shortcut.Save();
        }

        /// <summary>
        /// Checks whether the auto-start shortcut exists
        /// </summary>
        private bool CheckTelderaShortcut()
        {
            return System.IO.File.Exists(ApplicationPaths.SHORT_CUT_PATH);
        }

        private void AutoStartTelderaMenuItem_Click(object sender, EventArgs e)
        {
            // The current check mark decides the action: unchecked means there is no shortcut yet,
            // so one is created; checked means the existing file is deleted.
            if (!this.View.Sidebar.MenuItems.AutoStartTelderaMenuItem.Checked)
            {
                this.CreateShortcut(appPath, ApplicationPaths.SHORT_CUT_PATH, "Start Teldera", null, null, Application.StartupPath); 
            }
            else
            {
                if (System.IO.File.Exists(ApplicationPaths.SHORT_CUT_PATH))
                {
                    System.IO.File.Delete(ApplicationPaths.SHORT_CUT_PATH);
                }
            }

            // Re-reading the file, rather than inverting the flag, keeps the mark in step with
            // what is actually on disk.
            this.View.Sidebar.MenuItems.AutoStartTelderaMenuItem.Checked = this.CheckTelderaShortcut();
        }

        public override void Dispose()
        {
            if (!this.Disposed)
            {
                this.View.Sidebar.MenuItems.AutoStartTelderaMenuItem.Click -= this.AutoStartTelderaMenuItem_Click;
            }
            base.Dispose();
        }
    }
}
