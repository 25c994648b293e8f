/*
 * Shows title/value label pairs stacked in 13-pixel rows, with two right-anchored links placed
 * below the last row. The Controls collection always holds the two links at indexes 0 and 1,
 * followed by one property label and one content label per row. The row count is derived from that
 * layout, and adding rows, clearing them and resizing the panel all recompute positions from it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Roughneck.UI
{
    public class SummaryInfoPanel : Panel
    {
        private const int ROW_HEIGHT = 13;

        /// <summary>
        /// These two links must stay the first two controls, because RowCount, OnSizeChanged and
        /// ClearAllSummaryInfo all assume pairs start at index 2.
        /// </summary>
        private LinkLabel viewLink;
        private LinkLabel mailLink;

        private IContainer components;

        public SummaryInfoPanel()
            : base()
        {
            InitializeComponent();

            viewLink = new LinkLabel();
            viewLink.AutoSize = true;
            viewLink.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            viewLink.Text = StringLibrary.SummaryInfoPanel_ViewLinkFromFederatedSites;

            mailLink = new LinkLabel();
            mailLink.AutoSize = true;
            mailLink.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            mailLink.Text = StringLibrary.SummaryInfoPanel_MailLink;

            this.Controls.Add(viewLink);
            this.Controls.Add(mailLink);
            // With no rows yet, the links sit at y = 5.
            AdjustLinkLocations();
        }

        #region public methods
        public void AddSummaryInfo(string title, string content)
        {
            // A null or empty title is rejected, while a null content value is shown as an empty
            // string.
            ArgumentValidator.ValidateNotNullAndEmpty(title, StringLibrary.Parameter_title);

            Label propertyLabel = new Label()
            {
                Text = title + StringLibrary.SummaryInfoPanel_TitleDelimiter,
                ForeColor = SystemColors.GrayText,
                TextAlign = ContentAlignment.MiddleRight,
                AutoEllipsis = true,
                AutoSize = false,
            };

            Label content1 = new Label()
            {
                Text = (content == null ? String.Empty : content),
                TextAlign = ContentAlignment.MiddleLeft,
                AutoEllipsis = true,
                AutoSize = false,
            };

            // RowCount is read before the pair is added, so the new pair takes the next free row.
            // For example, with 2 rows (6 controls) the new pair goes to row 2, at y = 27.
            ResizeContents(propertyLabel, content1, RowCount);
            
            this.Controls.Add(propertyLabel);
            this.Controls.Add(content1);

            AdjustLinkLocations();
        }

        public void ClearAllSummaryInfo()
        {
            // Disposes the pairs from the last index down to 2, leaving the links alone. Disposing
            // a child removes it from Controls, and walking downward keeps the remaining indexes
            // valid. Clear then removes the links, which are added back so they stay at indexes 0
            // and 1.
            for (int i = this.Controls.Count - 1; i >= 2; i--)
            {
                this.Controls[i].Dispose();
            }
            this.Controls.Clear();

            this.Controls.Add(viewLink);
            this.Controls.Add(mailLink);

            AdjustLinkLocations();
        }
        #endregion

        #region properties
        public LinkLabel ViewLink
        {
            get { return viewLink; }
        }

        public LinkLabel MailLink
        {
            get { return mailLink; }
        }
        #endregion

        #region protected methods
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            for (int i = 0; i < RowCount; i++)
            {
                // Row i's property label is at index 2 + 2i and its content label at 3 + 2i; row
                // 1, for example, uses controls 4 and 5.
                int iIndex = 2 + i * 2;
                ResizeContents(Controls[iIndex] as Label, Controls[iIndex+1] as Label, i);
            }

            AdjustLinkLocations();
        }
        #endregion

        #region private methods
        private void ResizeContents(Label property, Label content, int row)
        {
            property.Location = new Point(0, row * ROW_HEIGHT + 1);
            property.Size = new Size(PropertyWidth, ROW_HEIGHT);
            // Content starts 2 pixels right of the property label. With Width 200, the property
            // label spans 0 to 79 and the content spans 81 to 200.
            content.Location = new Point(property.Right + 2, row * ROW_HEIGHT + 1);
            content.Size = new Size(ContentWidth, ROW_HEIGHT);
        }

        private void AdjustLinkLocations()
        {
            // The view link is right-aligned with a 1-pixel margin, and the mail link sits
            // immediately to its left, both 5 pixels below the last row.
            viewLink.Location = new Point(Width - viewLink.Width - 1, RowCount * ROW_HEIGHT + 5);
            mailLink.Location = new Point(viewLink.Location.X - mailLink.Width - 1, RowCount * ROW_HEIGHT + 5);
        }

        private int PropertyWidth
        {
            // Width is split 40/60. For example, Width 200 gives 79 for the property label and 119
            // for the content.
            get { return (int)(Width * 0.4f) - 1; }
        }

        private int ContentWidth
        {
            get { return (int)(Width * 0.6f) - 1; }
        }

        private int RowCount
        {
            // Subtracts the two links and halves the rest: 6 controls give 2 rows.
            get { return (Controls.Count - 2) / 2; }
        }
        #endregion

        #region dispose
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region generated code
        ///<summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        ///</summary>
        private void InitializeComponent()
        {
            this.components = new Container();
        }
        #endregion
    }
}
