/*
 * Shows the comments on one file in a fixed-size window. The window has a header with the file
 * icon, path, refresh picture and unread label, a scrollable panel of comment rows, and a footer
 * for writing a new comment. The controls are exposed through read-only properties, so outside
 * code fills them and wires their events. InsertComments rebuilds the panel from a comment list,
 * stacking each top-level row and then its replies downward with 8-pixel gaps. It then subscribes
 * to each row's Resize so that a later height change re-stacks the rows.
 */
#region

using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Plugin.DataSource.Boxnet.Entities;
using Teldera.Plugin.DataSource.Boxnet.UI.Properties;
using Teldera.UI.Controls;

#endregion

namespace Teldera.Plugin.DataSource.Boxnet.UI
{
	/// <summary>
	/// Comments view.
	/// </summary>
	public class CommentsView : Form
	{
		#region Fields
		private System.ComponentModel.IContainer components;
		private Button buttonSubmit;
		private Label labelTitle;
		private PictureBox pictureFileType;
		private PictureBox pictureRefresh;
		private Label labelUnread;
		private Panel panelContentPanel;
		private Button closeButton;
		private Label labelFilePath;
		private PictureBox pictureNewComments;
		private Label labelNewComments;
		private GradientColoredPanel panelFooterPanel;
		private GradientColoredPanel panelHeader;
		private GhostTextBox textBoxComment;
		private Panel waitingPanel;
		private LoadingIndicator loadingIndicator;
		#endregion

		#region Constructor
		public CommentsView()
		{
			this.InitializeComponent();

			// The designer code sets no images on these two pictures, so they are assigned here
			// after InitializeComponent.
			pictureRefresh.Image = Resources.refresh;
			pictureNewComments.Image = Resources.no_comments;
		}
		#endregion

		#region Public Properties

		public PictureBox FileType
		{
			get { return this.pictureFileType; }
		}

		public Panel WaitingPanel
		{
			get { return this.waitingPanel; }
		}

		public Panel ContentPanel
		{
			get { return panelContentPanel; }
		}

		public Panel FooterPanel
		{
			get { return panelFooterPanel; }
		}

		public Label UnreadLabel
		{
			get { return labelUnread; }
		}

		public Label FilePathLabel
		{
			get { return labelFilePath; }
		}

		public PictureBox RefreshPictureBox
		{
			get { return pictureRefresh; }
		}

		/// <summary>
		/// Builds a new list on every call by filtering the content panel's children, skipping any
		/// control that is not a CommentRow. Changing the returned list does not change the panel.
		/// </summary>
		public IList<CommentRow> AllCommentRows
		{
			get
			{
				IList<CommentRow> commentRows = new List<CommentRow>();

				foreach (Control control in panelContentPanel.Controls)
				{
					CommentRow commentRow = control as CommentRow;

					if (commentRow != null)
						commentRows.Add(commentRow);
				}

				return commentRows;
			}
		}

		public Button SubmitNewCommentButton
		{
			get { return buttonSubmit; }
		}

		public Button CloseButton
		{
			get { return closeButton; }
		}

		public GhostTextBox CommentTextBox
		{
			get { return textBoxComment; }
		}
		#endregion

		#region public Methods
		/// <summary>
		/// Expects a non-null list, since Count is read. Old rows are disposed from the snapshot
		/// that AllCommentRows returns, so the panel's collection is not iterated while rows leave
		/// it. Clear then removes whatever remains.
		/// </summary>
		public void InsertComments(IList<BoxnetComment> comments)
		{
			// Remove the new comment image and text if there are already some comments
			foreach (CommentRow oldRow in AllCommentRows)
				oldRow.Dispose();
			panelContentPanel.Controls.Clear();

			// Despite its name, startX is the running vertical offset that is passed to
			// CreateCommentRow as startY.
			int startX = 8;

			// The "no comments" picture and label show only for an empty list.
			this.pictureNewComments.Visible = (comments.Count == 0);
			this.labelNewComments.Visible = (comments.Count == 0);

			// Add all comments
			foreach (BoxnetComment comment in comments)
			{
				CommentRow commentRow = CreateCommentRow(comment, false, startX);

				panelContentPanel.Controls.Add(commentRow);

				// For example, a first row at Y 8 with height 60 moves the next row to 8 + 60 + 8
				// = 76.
				startX += commentRow.Size.Height;
				startX += 8; // top padding

				long commentId = commentRow.CommentId;

				// Put all the children inside the group here
				if (comment.ReplyComments != null && comment.ReplyComments.Count > 0)
				{
					foreach (BoxnetComment childComment in comment.ReplyComments)
					{
						commentRow = CreateCommentRow(childComment, true, startX);
						// Replies sit in the same flat panel right after their parent, and they
						// are linked to it only through OriginalCommentId.
						commentRow.OriginalCommentId = commentId;

						panelContentPanel.Controls.Add(commentRow);

						startX += commentRow.Size.Height;
						startX += 8; // top padding
					}
				}
			}

			// Resize handlers are attached only after every row is created and placed, so resizes
			// during creation do not trigger re-stacking.
			foreach (Control control in panelContentPanel.Controls)
			{
				CommentRow commentRow = control as CommentRow;

				if (commentRow != null)
					commentRow.Resize += CommentRowResized;
			}
		}

		/// <summary>
		/// Copies the comment fields onto a new row, places it at (0, startY) and lays it out. It
		/// then stores the row in the Tag of its Delete and Reply buttons, so a click handler that
		/// receives the button as sender can reach the row.
		/// </summary>
		private CommentRow CreateCommentRow(BoxnetComment comment, bool isChildComment, int startY)
		{
			CommentRow commentRow = new CommentRow(isChildComment);

			commentRow.CommentId = comment.Id;
			commentRow.UserName = comment.UserName;
			commentRow.AvatarUrl = comment.AvatarUrl;
			commentRow.ReadOnlyComment.Text = comment.Message;
			commentRow.CreatedDate = comment.Created.ToString();
			commentRow.Location = new Point(0, startY);
			commentRow.InitializeLayout();
			commentRow.Delete.Tag = commentRow;
			commentRow.ReplyCommentEditor.ReplyCommentButton.Tag = commentRow;
			return commentRow;
		}

		/// <summary>
		/// Ignores which row changed. It keeps the first control where it is and restacks every
		/// later control below it in collection order. For example, with control 0 at Y 8 and
		/// height 100, control 1 moves to 116. This relies on the panel order matching insertion
		/// order.
		/// </summary>
		private void CommentRowResized(object sender, System.EventArgs e)
		{
			if (panelContentPanel.Controls.Count > 0)
			{
				int currentY = panelContentPanel.Controls[0].Location.Y +
				               panelContentPanel.Controls[0].Size.Height +
				               8;

				// Reposition the comment rows being showed
				if (panelContentPanel.Controls.Count > 1)
				{
					for (int i = 1; i < panelContentPanel.Controls.Count; i++)
					{
						panelContentPanel.Controls[i].Location =
							new Point(0, currentY);

						currentY += panelContentPanel.Controls[i].Size.Height;
						currentY += 8;
					}
				}
			}
		}
		#endregion

		#region Designer
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: the header covers Y 1–91, the content panel 92–500 and the footer
		/// 501–593. Controls added earlier sit higher in z-order, so the waiting panel covers
		/// everything, and the empty placeholder draws above the content panel.
		/// </summary>
		private void InitializeComponent()
		{
			this.panelContentPanel = new Panel();
			this.pictureNewComments = new PictureBox();
			this.labelNewComments = new Label();
			this.panelHeader = new GradientColoredPanel();
			this.labelFilePath = new Label();
			this.pictureFileType = new PictureBox();
			this.labelUnread = new Label();
			this.pictureRefresh = new PictureBox();
			this.labelTitle = new Label();
			this.panelFooterPanel = new GradientColoredPanel();
			this.textBoxComment = new GhostTextBox();
			this.closeButton = new Button();
			this.buttonSubmit = new Button();
			this.waitingPanel = new Panel();
			this.loadingIndicator = new LoadingIndicator();
			((System.ComponentModel.ISupportInitialize)(this.pictureNewComments)).BeginInit();
			this.panelHeader.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureFileType)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureRefresh)).BeginInit();
			this.panelFooterPanel.SuspendLayout();
			this.waitingPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelContentPanel
			// 
			this.panelContentPanel.AutoScroll = true;
			this.panelContentPanel.Location = new Point(0, 92);
			this.panelContentPanel.Name = "panelContentPanel";
			this.panelContentPanel.Size = new Size(421, 408);
			this.panelContentPanel.TabIndex = 2;
			// 
			// pictureNewComments
			// 
			this.pictureNewComments.Location = new Point(179, 266);
			this.pictureNewComments.Name = "pictureNewComments";
			this.pictureNewComments.Size = new Size(64, 64);
			this.pictureNewComments.TabIndex = 4;
			this.pictureNewComments.TabStop = false;
			// 
			// labelNewComments
			// 
			this.labelNewComments.AutoSize = true;
			this.labelNewComments.Font = new Font("Segoe UI", 10.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.labelNewComments.Location = new Point(151, 335);
			this.labelNewComments.Name = "labelNewComments";
			this.labelNewComments.Size = new Size(121, 17);
			this.labelNewComments.TabIndex = 5;
			this.labelNewComments.Text = "No comments yet";
			// 
			// panelHeader
			// 
			this.panelHeader.Controls.Add(this.labelFilePath);
			this.panelHeader.Controls.Add(this.pictureFileType);
			this.panelHeader.Controls.Add(this.labelUnread);
			this.panelHeader.Controls.Add(this.pictureRefresh);
			this.panelHeader.Controls.Add(this.labelTitle);
			this.panelHeader.EndColor = Color.RoyalBlue;
			this.panelHeader.EndY = 100;
			this.panelHeader.Location = new Point(0, 1);
			this.panelHeader.Name = "panelHeader";
			this.panelHeader.SeparatorColor = Color.Transparent;
			this.panelHeader.Size = new Size(421, 90);
			this.panelHeader.StartColor = Color.CornflowerBlue;
			this.panelHeader.StartY = 0;
			this.panelHeader.TabIndex = 7;
			// 
			// labelFilePath
			// 
			this.labelFilePath.AutoEllipsis = true;
			this.labelFilePath.BackColor = SystemColors.GradientActiveCaption;
			this.labelFilePath.Font = new Font("Segoe UI", 10.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.labelFilePath.ForeColor = Color.RoyalBlue;
			this.labelFilePath.Location = new Point(0, 62);
			this.labelFilePath.Name = "labelFilePath";
			this.labelFilePath.Size = new Size(421, 28);
			this.labelFilePath.TabIndex = 4;
			this.labelFilePath.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// pictureFileType
			// 
			this.pictureFileType.BackColor = Color.Transparent;
			this.pictureFileType.Location = new Point(12, 13);
			this.pictureFileType.Name = "pictureFileType";
			this.pictureFileType.Size = new Size(40, 40);
			this.pictureFileType.TabIndex = 1;
			this.pictureFileType.TabStop = false;
			// 
			// labelUnread
			// 
			this.labelUnread.AutoSize = true;
			this.labelUnread.BackColor = Color.Transparent;
			this.labelUnread.ForeColor = SystemColors.ButtonHighlight;
			this.labelUnread.Location = new Point(341, 46);
			this.labelUnread.Name = "labelUnread";
			this.labelUnread.Size = new Size(0, 13);
			this.labelUnread.TabIndex = 2;
			// 
			// pictureRefresh
			// 
			this.pictureRefresh.BackColor = Color.Transparent;
			this.pictureRefresh.Cursor = Cursors.Hand;
			this.pictureRefresh.Location = new Point(353, 9);
			this.pictureRefresh.Name = "pictureRefresh";
			this.pictureRefresh.Size = new Size(32, 32);
			this.pictureRefresh.TabIndex = 3;
			this.pictureRefresh.TabStop = false;
			// 
			// labelTitle
			// 
			this.labelTitle.AutoSize = true;
			this.labelTitle.BackColor = Color.Transparent;
			this.labelTitle.Font = new Font("Segoe UI", 20F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
			this.labelTitle.ForeColor = SystemColors.ControlLightLight;
			this.labelTitle.Location = new Point(127, 13);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new Size(153, 31);
			this.labelTitle.TabIndex = 0;
			this.labelTitle.Text = "Comments";
			// 
			// panelFooterPanel
			// 
			this.panelFooterPanel.Controls.Add(this.textBoxComment);
			this.panelFooterPanel.Controls.Add(this.closeButton);
			this.panelFooterPanel.Controls.Add(this.buttonSubmit);
			this.panelFooterPanel.EndColor = Color.DarkGray;
			this.panelFooterPanel.EndY = 100;
			this.panelFooterPanel.Location = new Point(0, 501);
			this.panelFooterPanel.Name = "panelFooterPanel";
			this.panelFooterPanel.SeparatorColor = Color.Transparent;
			this.panelFooterPanel.Size = new Size(421, 92);
			this.panelFooterPanel.StartColor = Color.Gainsboro;
			this.panelFooterPanel.StartY = 0;
			this.panelFooterPanel.TabIndex = 6;
			// 
			// textBoxComment
			// 
			this.textBoxComment.Font = new Font("Segoe UI", 10.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.textBoxComment.ForeColor = Color.Gray;
			this.textBoxComment.GhostText = Resources.new_comment;
			this.textBoxComment.Location = new Point(11, 9);
			this.textBoxComment.Multiline = true;
			this.textBoxComment.Name = "textBoxNewComment";
			this.textBoxComment.Size = new Size(400, 40);
			this.textBoxComment.TabIndex = 4;
			this.textBoxComment.Text = Resources.new_comment;
			// 
			// closeButton
			// 
			this.closeButton.AutoSize = true;
			this.closeButton.BackColor = Color.CornflowerBlue;
			this.closeButton.Cursor = Cursors.Hand;
			this.closeButton.FlatStyle = FlatStyle.Popup;
			this.closeButton.Font = new Font("Segoe UI", 9.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.closeButton.ForeColor = SystemColors.ControlLightLight;
			this.closeButton.Location = new Point(221, 58);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new Size(59, 26);
			this.closeButton.TabIndex = 2;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = false;
			// 
			// buttonSubmit
			// 
			this.buttonSubmit.AutoSize = true;
			this.buttonSubmit.BackColor = Color.CornflowerBlue;
			this.buttonSubmit.Cursor = Cursors.Hand;
			this.buttonSubmit.FlatStyle = FlatStyle.Popup;
			this.buttonSubmit.Font = new Font("Segoe UI", 9.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.buttonSubmit.ForeColor = SystemColors.ControlLightLight;
			this.buttonSubmit.Location = new Point(140, 58);
			this.buttonSubmit.Name = "buttonSubmit";
			this.buttonSubmit.Size = new Size(63, 26);
			this.buttonSubmit.TabIndex = 1;
			this.buttonSubmit.Text = Resources.control_reply;
			this.buttonSubmit.UseVisualStyleBackColor = false;
			// 
			// waitingPanel
			// 
			this.waitingPanel.Controls.Add(this.loadingIndicator);
			this.waitingPanel.Location = new Point(91, 253);
			this.waitingPanel.Name = "waitingPanel";
			this.waitingPanel.Size = new Size(220, 122);
			this.waitingPanel.TabIndex = 9;
			this.waitingPanel.Visible = false;
			// 
			// loadingIndicator
			// 
			this.loadingIndicator.Font = new Font("Segoe UI", 9.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
			this.loadingIndicator.Location = new Point(32, 31);
			this.loadingIndicator.Message = "Loading...";
			this.loadingIndicator.Name = "loadingIndicator";
			this.loadingIndicator.Size = new Size(150, 59);
			this.loadingIndicator.TabIndex = 4;
			// 
			// CommentsView
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.ControlLightLight;
			this.ClientSize = new Size(422, 594);
			this.Controls.Add(this.waitingPanel);
			this.Controls.Add(this.panelHeader);
			this.Controls.Add(this.panelFooterPanel);
			this.Controls.Add(this.labelNewComments);
			this.Controls.Add(this.pictureNewComments);
			this.Controls.Add(this.panelContentPanel);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CommentsView";
			this.StartPosition = FormStartPosition.CenterScreen;
			((System.ComponentModel.ISupportInitialize)(this.pictureNewComments)).EndInit();
			this.panelHeader.ResumeLayout(false);
			this.panelHeader.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureFileType)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureRefresh)).EndInit();
			this.panelFooterPanel.ResumeLayout(false);
			this.panelFooterPanel.PerformLayout();
			this.waitingPanel.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
