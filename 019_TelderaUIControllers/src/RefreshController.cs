using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Raises Refresh when the user presses F5 in the sidebar, so that the data sources re-read
    /// their items. The sidebar previews its keys for this; a data source turns the preview off
    /// while one of its pop-ups takes the keys.
    /// </summary>
    public class RefreshController : BaseController
    {
        public const string NAME = "RefreshController";

        private static readonly string[] DEPENDENCIES = new string[] { };

        public RefreshController() : base(NAME, DEPENDENCIES)
        {
        }

        /// <summary>
        /// Raised when the user asks for the items to be refreshed.
        /// </summary>
        public event EventHandler Refresh;

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);

            this.View.Sidebar.KeyPreview = true;
            this.View.Sidebar.KeyDown += this.Sidebar_KeyDown;
        }

        public override void Dispose()
        {
            if (!this.Disposed)
            {
                this.View.Sidebar.KeyDown -= this.Sidebar_KeyDown;
            }

            base.Dispose();
        }

        /// <summary>
        /// Raises the <see cref="Refresh"/> event.
        /// </summary>
        public void RefreshItems()
        {
            this.OnRefresh(EventArgs.Empty);
        }

        protected virtual void OnRefresh(EventArgs e)
        {
            if (this.Refresh != null)
            {
                this.Refresh(this, e);
            }
        }

        private void Sidebar_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
            {
                e.Handled = true;
                this.RefreshItems();
            }
        }
    }
}
