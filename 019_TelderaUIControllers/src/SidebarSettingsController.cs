using System;
using System.Collections.Generic;
using Teldera.UI.Controls;
using Teldera.UI.Framework;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Keeps the sidebar's state (expanded, docked, docking edge) in the view settings: it
    /// initializes the sidebar model from them at start, with the sidebar expanded and docked on
    /// the right when nothing is stored, and writes every change back, so that the state saved
    /// with the view settings at shutdown is restored at the next start.
    /// </summary>
    public class SidebarSettingsController : BaseController
    {
        public const string NAME = "SidebarSettingsController";

        public const string KEY_IS_EXPANDED = "SidebarSettingsController_IsExpanded";
        public const string KEY_IS_DOCKED = "SidebarSettingsController_IsDocked";
        public const string KEY_DOCK_EDGE = "SidebarSettingsController_DockEdge";

        private static readonly string[] DEPENDENCIES = new string[] { };

        public SidebarSettingsController() : base(NAME, DEPENDENCIES)
        {
        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);

            bool isExpanded = this.ReadSetting(KEY_IS_EXPANDED, true);
            bool isDocked = this.ReadSetting(KEY_IS_DOCKED, true);
            ApplicationBarEdge? dockEdge = ApplicationBarEdge.Right;
            object storedEdge;
            if (this.Model.ViewSettings.TryGetValue(KEY_DOCK_EDGE, out storedEdge))
            {
                string edgeName = storedEdge as string;
                dockEdge = string.IsNullOrEmpty(edgeName) ? (ApplicationBarEdge?)null : (ApplicationBarEdge)Enum.Parse(typeof(ApplicationBarEdge), edgeName);
            }

            if (isDocked && dockEdge == null)
            {
                dockEdge = ApplicationBarEdge.Right;
            }
            else if (!isDocked)
            {
                dockEdge = null;
            }

            this.Model.Sidebar.IsExpandedChanged += this.SidebarModel_Changed;
            this.Model.Sidebar.IsDockedChanged += this.SidebarModel_Changed;
            this.Model.Sidebar.DockEdgeChanged += this.SidebarModel_Changed;

            this.Model.Sidebar.initialize(isExpanded, isDocked, dockEdge);
            this.SaveSettings();
        }

        public override void Dispose()
        {
            if (!this.Disposed)
            {
                this.SaveSettings();
                this.Model.Sidebar.IsExpandedChanged -= this.SidebarModel_Changed;
                this.Model.Sidebar.IsDockedChanged -= this.SidebarModel_Changed;
                this.Model.Sidebar.DockEdgeChanged -= this.SidebarModel_Changed;
            }

            base.Dispose();
        }

        /// <summary>
        /// Writes the sidebar model's state into the view settings.
        /// </summary>
        public void SaveSettings()
        {
            SidebarModel sidebar = this.Model.Sidebar;
            this.Model.ViewSettings[KEY_IS_EXPANDED] = sidebar.IsExpanded;
            this.Model.ViewSettings[KEY_IS_DOCKED] = sidebar.IsDocked;
            this.Model.ViewSettings[KEY_DOCK_EDGE] = sidebar.DockEdge == null ? string.Empty : sidebar.DockEdge.Value.ToString();
        }

        private bool ReadSetting(string key, bool defaultValue)
        {
            object value;
            if (this.Model.ViewSettings.TryGetValue(key, out value) && value is bool)
            {
                return (bool)value;
            }

            return defaultValue;
        }

        private void SidebarModel_Changed(object sender, EventArgs e)
        {
            this.SaveSettings();
        }
    }
}
