/*
 * Builds the item tab's layout: a search box docked at the top over a panel that fills the rest.
 * The panel stacks the three lists, the drag-in tips and a loading image, all filling the same
 * area. The controls are only exposed through properties, so other code decides which one is
 * visible.
 */
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Controls.Custom;
using Teldera.UI.Resources;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// The content of the sidebar's item tab: a search box above the file, mail and contact lists
    /// (one shows at a time), the drag-in tips over an empty list, and a loading image while a
    /// search runs.
    /// </summary>
    public class ItemsTabControl : UserControl
    {
        /// <summary>
        /// Each child is created once with the control and only handed out by the getters below,
        /// never replaced.
        /// </summary>
        private readonly SearchTextBox searchTextBox = new SearchTextBox();
        private readonly Panel listPanel = new Panel();
        private readonly FileListView fileListView = new FileListView();
        private readonly MailListView mailListView = new MailListView();
        private readonly ContactListView contactListView = new ContactListView();
        private readonly DragInTips dragInTips = new DragInTips();
        private readonly AnimatedPictureBox loadingPictureBox = new AnimatedPictureBox();

        public ItemsTabControl()
        {
            SuspendLayout();
            BackColor = Color.White;

            searchTextBox.Dock = DockStyle.Top;
            searchTextBox.GhostIconTextBox.GhostText = "Search";

            listPanel.Dock = DockStyle.Fill;
            fileListView.Dock = DockStyle.Fill;
            mailListView.Dock = DockStyle.Fill;
            contactListView.Dock = DockStyle.Fill;
            dragInTips.Dock = DockStyle.Fill;
            // Both overlays start hidden so a list shows until other code turns one of them on.
            dragInTips.Visible = false;
            loadingPictureBox.Dock = DockStyle.Fill;
            loadingPictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
            loadingPictureBox.Image = LoadingIndicatorResources.LoadingIndicator;
            loadingPictureBox.Visible = false;

            // The tips and the loading image lie over the lists.
            listPanel.Controls.Add(dragInTips);
            // The first control added lies on top: the tips cover the loading image, which covers
            // the lists.
            listPanel.Controls.Add(loadingPictureBox);
            // Among the lists, the file list lies above the mail and contact lists while all are
            // visible.
            listPanel.Controls.Add(fileListView);
            listPanel.Controls.Add(mailListView);
            listPanel.Controls.Add(contactListView);

            // Docking runs from the last added control to the first, so the search box takes its
            // strip at the top before the panel fills what remains.
            Controls.Add(listPanel);
            Controls.Add(searchTextBox);
            ResumeLayout(false);
        }

        public SearchTextBox SearchTextBox
        {
            get { return searchTextBox; }
        }

        public FileListView FileListView
        {
            get { return fileListView; }
        }

        public MailListView MailListView
        {
            get { return mailListView; }
        }

        public ContactListView ContactListView
        {
            get { return contactListView; }
        }

        public DragInTips DragInTips
        {
            get { return dragInTips; }
        }

        public PictureBox LoadingPictureBox
        {
            get { return loadingPictureBox; }
        }
    }
}
