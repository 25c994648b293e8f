/*
 * Builds the Tags page, a search box docked along the top with the tag list filling the space
 * below it, and exposes both controls for others to wire up.
 */
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Controls.Custom;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// The Tags page: a search box above the list of tags.
    /// </summary>
    public class TagsPageView : UserControl
    {
        private readonly SearchTextBox searchTextBox = new SearchTextBox();
        private readonly TagListView tagListView = new TagListView();

        public TagsPageView()
        {
            SuspendLayout();
            BackColor = Color.White;
            searchTextBox.Dock = DockStyle.Top;
            searchTextBox.GhostIconTextBox.GhostText = "Search tags";
            tagListView.Dock = DockStyle.Fill;
            // Adding the filled list before the top-docked box makes the box dock first, so the
            // list fills only the space left beneath it.
            Controls.Add(tagListView);
            Controls.Add(searchTextBox);
            ResumeLayout(false);
        }

        public SearchTextBox SearchTextBox
        {
            get { return searchTextBox; }
        }

        public TagListView TagListView
        {
            get { return tagListView; }
        }
    }
}
