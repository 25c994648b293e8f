/*
 * Displays one comment, or a reply, as a 403-pixel-wide panel with the author's avatar, name and
 * date, the comment text, Delete and Reply links, a hidden reply editor and a grey line at the
 * bottom. The constructor only creates the child controls and wires the Reply click.
 * InitializeLayout adds and positions them, each from the current size of the one above, so the
 * row height follows the comment text. Clicking Reply toggles between the normal layout and an
 * expanded one that shows the editor. The avatar image is fetched from its URL once the panel has
 * a window handle.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Resources;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet.UI
{
    public class CommentRow : Panel
    {
        private string avatarUrl;
        private readonly PictureBox authorProfilePicture;
        private readonly Label commentAuthorUserName;
        private readonly Label createdDate;
        private readonly Label reply;
        private readonly Label delete;
        private readonly Label comment;
        private readonly bool isReply;
        /// <summary>
        /// True while the reply editor is shown; each Reply click flips it and picks which layout
        /// to apply.
        /// </summary>
        private bool replayCommentBoxOpened;
        private readonly ReplyCommentEditor replyCommentEditor;
        private readonly Panel delimiterLine;
		private long originalCommentId;
		private long commentId;
		
        /// <summary>
        /// A reply row gets its avatar indented 30 pixels further and its Reply link hidden, so it
        /// offers no Reply link of its own.
        /// </summary>
        public CommentRow(bool isReply)
        {
            this.delete = new Label();
            this.reply = new Label();
            this.createdDate = new Label();
            this.commentAuthorUserName = new Label();
            this.authorProfilePicture = new PictureBox();
            this.comment = new Label();
            this.replyCommentEditor = new ReplyCommentEditor();
            this.delimiterLine = new Panel();
            this.isReply = isReply;

            this.reply.Click += delegate
                {
                    // Clear the text box before showing or hiding it
                    this.replyCommentEditor.ReplyCommentTextBox.Text = string.Empty;
                    // Reapplies the 11.25 pt comment font on every toggle, open or close.
                    this.comment.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));

                    if (!this.replayCommentBoxOpened)
                    {
                        // Grows the row to fit the editor, keeping width 403: for example a
                        // 40-pixel editor, a 40-pixel comment and a 17-pixel Delete label give
                        // 40+40+17+40 = 137 pixels.
                        this.Size = new Size(403, this.replyCommentEditor.Size.Height + this.comment.Size.Height + this.delete.Size.Height + 40);
                        this.delete.Visible = false;
                        this.reply.Text = string.Empty;
                        // While open, the Reply link becomes an 18-by-18 close icon at x 355 just
                        // above the editor, and Delete is hidden; clicking the icon collapses the
                        // row again.
                        this.reply.Image = Helper.resizeImage(Teldera.Plugin.DataSource.Boxnet.Resources.close_image, new Size(18, 18));
                        this.reply.AutoSize = false;
                        this.reply.Size = new Size(18, 18);
                        this.reply.Location = new Point(355, this.replyCommentEditor.Top - 13);
                        this.replyCommentEditor.Visible = true;
                        this.replyCommentEditor.ReplyCommentTextBox.ForceToShowGhostText();
                        this.delimiterLine.Location = new Point(this.delimiterLine.Location.X, this.replyCommentEditor.Location.Y + this.replyCommentEditor.Size.Height + 1);
                    }
                    else
                    {
                        // Restores the collapsed height and puts Delete, Reply and the grey line
                        // back where InitializeLayout placed them.
                        this.Size = new Size(403, this.comment.Size.Height + this.delete.Size.Height + 40);
                        this.delimiterLine.Location = new Point(1, this.delete.Bottom + 5);
                        this.delete.Visible = true;
                        this.reply.Text = Resources.ReplyBoxLabel;
                        this.reply.AutoSize = true;
                        this.reply.Image = null;
                        this.reply.Location = new Point(300, this.comment.Bottom + 3);
                        this.replyCommentEditor.Visible = false;
                    }
                    this.replayCommentBoxOpened = !this.replayCommentBoxOpened;
                };
        }
		
        /// <summary>
        /// Positions and the row height are computed from the labels' sizes at the time of the
        /// call, so text set later won't move Delete, Reply, the date or the line; the date sits
        /// right of the user name's width at this moment.
        /// </summary>
        public void InitializeLayout()
        {
            this.Controls.Add(this.comment);
            this.Controls.Add(this.delete);
            this.Controls.Add(this.reply);
            this.Controls.Add(this.createdDate);
            this.Controls.Add(this.commentAuthorUserName);
            this.Controls.Add(this.authorProfilePicture);
            this.Controls.Add(this.delimiterLine);
            this.Name = "commentRow";
            this.TabIndex = 0;
            if (this.isReply)
            {
                this.authorProfilePicture.Location = new System.Drawing.Point(40, 4);
            }
            else
            {
                this.authorProfilePicture.Location = new System.Drawing.Point(10, 4);
            }
            this.authorProfilePicture.Name = "eventIcon";
            this.authorProfilePicture.Size = new System.Drawing.Size(44, 44);
            this.authorProfilePicture.TabIndex = 0;
            this.authorProfilePicture.TabStop = false;
            this.authorProfilePicture.BackColor = Color.Transparent;

            this.commentAuthorUserName.AutoSize = true;
            this.commentAuthorUserName.Font = new Font("Segoe UI", 9.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.commentAuthorUserName.ForeColor = Color.DimGray;
            this.commentAuthorUserName.Location = new System.Drawing.Point(this.authorProfilePicture.Left + this.authorProfilePicture.Width + 5, 8);
            this.commentAuthorUserName.Name = "eventName";
            this.commentAuthorUserName.AutoSize = true;
            this.commentAuthorUserName.TabIndex = 1;
            this.commentAuthorUserName.BackColor = Color.Transparent;

            this.createdDate.AutoSize = true;
            this.createdDate.Font = new Font("Segoe UI", 9.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.createdDate.ForeColor = Color.DimGray;
            this.createdDate.Location = new System.Drawing.Point(this.commentAuthorUserName.Left + this.commentAuthorUserName.Width + 5, 8);
            this.createdDate.Name = "eventTime";
            this.createdDate.AutoSize = true;
            this.createdDate.TabIndex = 2;
            this.createdDate.BackColor = Color.Transparent;

            this.comment.BackColor = Color.Transparent;
            // Width 300 with height 0 makes long text wrap onto more lines and grow downward
            // instead of widening the label.
            this.comment.MaximumSize = new Size(300, 0);
            this.comment.AutoSize = true;
            this.comment.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.comment.Location = new System.Drawing.Point(this.commentAuthorUserName.Left, this.commentAuthorUserName.Top + this.commentAuthorUserName.Height + 5);
            this.comment.Name = "eventDescription";

            this.delete.Cursor = System.Windows.Forms.Cursors.Hand;
            this.delete.AutoSize = true;
            this.delete.Font = new Font("Segoe UI", 9.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.delete.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.delete.Location = new System.Drawing.Point(350, this.comment.Bottom + 3);
            this.delete.Name = "deleteEvent";
            this.delete.AutoSize = true;
            this.delete.TabIndex = 4;
            this.delete.Text = "Delete";
            this.delete.BackColor = Color.Transparent;

            this.reply.Cursor = System.Windows.Forms.Cursors.Hand;
            this.reply.AutoSize = true;
            this.reply.Font = new Font("Segoe UI", 9.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.reply.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.reply.Location = new System.Drawing.Point(300, this.comment.Bottom + 3);
            this.reply.Name = "deleteEvent";
            this.reply.AutoSize = true;
            this.reply.TabIndex = 5;
            this.reply.Text = Resources.ReplyBoxLabel;
            if (this.isReply)
            {
                this.reply.Visible = false;
            }
            this.reply.BackColor = Color.Transparent;

            this.replyCommentEditor.Visible = false;
            // Placed 5 pixels below Delete, where the grey line sits while collapsed; opening the
            // editor moves the line below it.
            this.replyCommentEditor.Location = new Point(this.comment.Location.X, this.delete.Bottom + 5);

            this.delimiterLine.Size = new Size(403, 1);
            this.delimiterLine.BackColor = Color.Gainsboro;
            this.delimiterLine.Location = new Point(1, this.delete.Bottom + 5);
            this.Controls.Add(this.delimiterLine);
            this.Controls.Add(this.replyCommentEditor);
            // Collapsed height: comment plus Delete heights plus 40 pixels of margin.
            this.Size = new Size(403, comment.Size.Height + delete.Size.Height + 40);
        }
		
		public long OriginalCommentId
		{
			get {
				return this.originalCommentId;
			}
			set {
				this.originalCommentId = value;
			}
		}
		
		public System.Windows.Forms.Label ReadOnlyComment
		{
			get {
				return this.comment;
			}
		}
		
		/// <summary>
		/// Null or empty names are ignored and keep the current text.
		/// </summary>
		public string UserName
		{
			set
            {
				if (StringUtility.IsNullOrEmpty(value))
                {
					return;
				}
				this.commentAuthorUserName.Text = value;
			}
		}
		
		public string AvatarUrl
		{
			get
            {
				return this.avatarUrl;
			}
			// Null or empty values are ignored and keep the previous URL. Each new value starts
			// its own thread to load the image, once the row's handle exists.
			set
            {
				if (StringUtility.IsNullOrEmpty(value))
                {
					return;
				}
				try
                {
					this.avatarUrl = value;
					if (this.IsHandleCreated)
					{
						new Thread(setBitmapImage).Start(value);
					}
					else
					{
						// Removing before adding keeps a single subscription even when the URL is
						// set several times before the handle exists; the handler then loads only
						// the latest URL.
						this.HandleCreated -= loadAvatarOnHandleCreated;
						this.HandleCreated += loadAvatarOnHandleCreated;
					}
				}
				catch
                {
					
				}
			}
		}
		
		public string CreatedDate
		{
			set
            {
				if (StringUtility.IsNullOrEmpty(value))
                {
					return;
				}
				this.createdDate.Text = value;
			}
		}
		
		public System.Windows.Forms.Label Delete
		{
			get {
				return this.delete;
			}
		}
		
		public System.Windows.Forms.Label Reply
		{
			get {
				return this.reply;
			}
		}
		
		public System.Windows.Forms.Panel DelimiterLine
		{
			get {
				return this.delimiterLine;
			}
		}
		
		public long CommentId
		{
			get {
				return this.commentId;
			}
			set {
				this.commentId = value;
			}
		}
		
		public ReplyCommentEditor ReplyCommentEditor
		{
			get {
				return replyCommentEditor;
			}
		}
		
		public bool IsReply
		{
			get {
				return this.isReply;
			}
		}
		
		/// <summary>
		/// Unsubscribes itself so the load runs only on the first handle creation.
		/// </summary>
		private void loadAvatarOnHandleCreated(object sender, EventArgs e)
		{
			this.HandleCreated -= loadAvatarOnHandleCreated;
			new Thread(setBitmapImage).Start(this.avatarUrl);
		}

		private void setBitmapImage(object e)
		{
			// Called on the new thread, this posts itself back to the control's thread and
			// returns, so PictureBox.Load, which downloads synchronously, runs on the UI thread.
			if (this.InvokeRequired)
            {
				this.BeginInvoke(new ParameterizedThreadStart(setBitmapImage), e);
				return;
			}
			
			string iconurl = e as string;
			if (iconurl != null)
            {
				try
                {
                    // Errors from the download or image loading are swallowed, leaving the row
                    // without a new avatar.
                    this.authorProfilePicture.Load(iconurl);
				} 
                catch
                {
					
				}
			}
		}
	}
}
