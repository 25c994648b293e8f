/*
 * Drives a comments window for one Box.net file. ViewComments binds the window to a file and loads
 * or creates a stored record of the comment and reply ids already seen. Show then opens the window
 * and fetches comments on a worker thread. Adding, replying and deleting each call BoxnetApi on a
 * new thread, update the record, refetch the full list and marshal it to the UI thread through
 * DisplayCommentsView. UpdateCommentsView compares fetched ids with the record to bold unseen
 * rows, then saves them as seen. ViewComments must be called before every Show, since Show and all
 * handlers use commentsView, fileId and record.
 */
namespace Teldera.Plugin.DataSource.Boxnet.UI
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;

    using log4net;

    using Teldera.DataStore;
    using Teldera.Entities;
    using Teldera.Plugin.DataSource.Boxnet.Api;
    using Teldera.Plugin.DataSource.Boxnet.Entities;
    using Teldera.UI.Framework;
    using View = Teldera.UI.Framework.View;
    using Teldera.UI.Resources;
    using Teldera.Utility;
    using Strings = global::Strings;

    /// <summary>
    /// Holds one window and one record at a time; calling ViewComments for another file rebinds
    /// both.
    /// </summary>
    internal sealed class CommentsController
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(CommentsController));

        private readonly AuthenticationController authenticationController;

        private readonly DataStoreManager dataStoreManager;

        private CommentsView commentsView;

        /// <summary>
        /// Id of the file.
        /// </summary>
        private long fileId;

        /// <summary>
        /// The name of the file
        /// </summary>
        private string fileName;

        /// <summary>
        /// The path to the file inside the Boxnet's account
        /// </summary>
        private string filePath;

        /// <summary>
        /// True from the moment Show displays the window until CloseClick or DisplayErrorMessage
        /// closes it; Show uses it to choose between refreshing the open window and showing it
        /// again.
        /// </summary>
        private bool isCommentsViewInUse;

        /// <summary>
        /// Record where the comments already viewed for the file are stored.
        /// </summary>
        private CommentsRecord record;

        /// <summary>
        /// BoxnetView in where the boxnet interface can be displayed
        /// </summary>
        private readonly View view;

        /// <summary>
        /// Each argument is checked for null before any field is set, so a failed check leaves no
        /// half-built controller.
        /// </summary>
        public CommentsController(AuthenticationController authenticationController, DataStoreManager dataStoreManager,
            View view)
        {
            ArgumentValidator.ValidateNotNull(authenticationController, Strings.Get(977133436));
            ArgumentValidator.ValidateNotNull(dataStoreManager, Strings.Get(977133403));
            ArgumentValidator.ValidateNotNull(view, Strings.Get(977135895));

            this.authenticationController = authenticationController;
            this.dataStoreManager = dataStoreManager;
            this.view = view;
        }

        /// <summary>
        /// The window is reused unless none exists or it was disposed. Handlers are attached only
        /// when a new window is built, so repeated calls do not add duplicate handlers.
        /// </summary>
        public void ViewComments(long id, string fileName, string path)
        {
            if (this.commentsView == null || this.commentsView.IsDisposed)
            {
                this.commentsView = new CommentsView();
                this.commentsView.Icon = GeneralResources.Teldera;
                this.isCommentsViewInUse = false;

                this.commentsView.SubmitNewCommentButton.Click += this.SubmitComment;
                this.commentsView.RefreshPictureBox.Click += this.RefreshClick;
                this.commentsView.CloseButton.Click += this.CloseClick;
            }
            this.fileId = id;
            this.fileName = fileName;
            this.filePath = path;

            // filePath and fileName are joined with nothing in between, after a fixed prefix.
            this.commentsView.FilePathLabel.Text = Strings.Get(977135906) + this.filePath + this.fileName;
            this.commentsView.FileType.Image =
                ImageUtility.GetIconImage(FileUtility.GetExtension(this.fileName), 40);

            // Linear scan for the record whose Id equals the file id; the first match wins.
            IList<CommentsRecord> records = this.dataStoreManager.Record.GetAllRecords<CommentsRecord>();
            this.record = null;
            foreach (var rec in records)
            {
                if (rec.Id == this.fileId)
                {
                    this.record = rec;
                    break;
                }
            }

            // A file not seen before gets an empty record, saved at once, so the Append and Remove
            // methods always have lists to work on.
            if (this.record == null)
            {
                this.record = new CommentsRecord
                {
                    Key = Record.KEY_NOT_SET,
                    Id = this.fileId,
                    CommentIds = new List<long>(),
                    Replies = new Dictionary<long, List<long>>()
                };

                this.dataStoreManager.Record.CreateRecord(this.record);
            }
        }

        public void Show()
        {
            // Show the Boxnet's CommentsView
            if (this.isCommentsViewInUse && !this.commentsView.IsDisposed)
                this.commentsView.Refresh();
            else
            {
                this.isCommentsViewInUse = true;
                this.commentsView.Show(this.view.Sidebar);
            }
            // The waiting panel hides content until DisplayCommentsView swaps it back after a
            // successful fetch.
            this.ShowWaitingImage();

            try
            {
                // The Box.net call runs off the UI thread; its result reaches the window only
                // through DisplayCommentsView. Any failure is logged and passed to
                // DisplayErrorMessage, which also closes the window. The outer catch only covers
                // creating and starting the thread.
                new Thread(delegate()
                               {
                                   try
                                   {
                                       var comments = BoxnetApi.GetComments(this.authenticationController.AuthToken.Token,
                                           this.fileId, null);
                                       this.DisplayCommentsView(comments);
                                   }
                                   catch (Exception excep)
                                   {
                                       var message = string.Format(Strings.Get(977136473), this.fileName, excep.Message);
                                       // One specific exception message is replaced by a shorter
                                       // text that names only the file.
                                       if (excep.Message.Equals(Strings.Get(977136397)))
                                           message = string.Format(Strings.Get(977136426), this.fileName);
                                       LOG.ErrorFormat(message);
                                       this.DisplayErrorMessage(message);
                                   }
                               }).Start();
            }
            catch
            {
            }
        }

        // -- CONTROLLER EVENTS --
        private void CloseClick(object sender, EventArgs e)
        {
            // The flag keeps a second click from closing an already closed window; clearing
            // commentsView makes the next ViewComments build a new one.
            if (this.isCommentsViewInUse)
            {
                this.commentsView.Close();
                this.isCommentsViewInUse = false;
                this.commentsView = null;
            }
        }

        /// <summary>
        /// Runs on the UI thread only, reached through DisplayCommentsView. Rows are inserted
        /// first, so UpdateCommentsView and the loop below see all of them.
        /// </summary>
        private void FillCommentsViewWithComments(IList<BoxnetComment> comments)
        {
            this.commentsView.InsertComments(comments);
            this.UpdateCommentsView(comments);

            // Add event handlers.
            //
            // IMPORTANT:
            // No need to remove event handlers because  each time the comments view it's cleared,
            // like a closure creation, all comments views with the event handlers are removed from
            // memory pointers.

            foreach (CommentRow commentRow in this.commentsView.AllCommentRows)
            {
                // The row comes from the clicked label's Tag rather than the loop variable; a
                // label without a CommentRow tag does nothing.
                commentRow.Delete.Click += delegate(object sender, EventArgs e)
                                               {
                                                   var clickedCommentRow = ((Label) sender).Tag as CommentRow;
                                                   if (clickedCommentRow == null)
                                                       return;
                                                   IList<BoxnetComment> boxnetComments = null;

                                                   this.ShowWaitingImage();
                                                   try
                                                   {
                                                       new Thread(delegate()
                                                                      {
                                                                          try
                                                                          {
                                                                              BoxnetApi.DeleteComment(
                                                                                  this.authenticationController.
                                                                                      AuthToken.Token,
                                                                                  clickedCommentRow.CommentId, null);

                                                                              // A reply is removed from its parent's list; a
                                                                              // top-level comment is removed together with its
                                                                              // whole list of replies.
                                                                              if (clickedCommentRow.IsReply)
                                                                                  this.RemoveReplyFromRecord(
                                                                                      clickedCommentRow.
                                                                                          OriginalCommentId,
                                                                                      clickedCommentRow.CommentId);
                                                                              else
                                                                                  this.RemoveCommentFromRecord(
                                                                                      clickedCommentRow.CommentId);
                                                                              // The full list is fetched again after the delete,
                                                                              // so the window is rebuilt from server state rather
                                                                              // than edited locally.
                                                                              boxnetComments =
                                                                                  BoxnetApi.GetComments(
                                                                                      this.authenticationController.
                                                                                          AuthToken.Token, this.fileId, null);
                                                                              this.DisplayCommentsView(boxnetComments);
                                                                          }
                                                                          catch (Exception excep)
                                                                          {
                                                                              var message = string.Format(
                                                                                  Strings.Get(977136134), this.fileName,
                                                                                  excep.Message);
                                                                              if (excep.Message.Equals(
                                                                                  Strings.Get(977136187)))
                                                                                  message = string.Format(
                                                                                      Strings.Get(977136086),
                                                                                      this.fileName);
                                                                              LOG.ErrorFormat(message);
                                                                              this.DisplayErrorMessage(message);
                                                                          }
                                                                          return;
                                                                      }).Start();
                                                   }
                                                   catch
                                                   {
                                                   }
                                               };

                // One shared SubmitReply handler serves every row; it finds its row through the
                // button's Tag.
                commentRow.ReplyCommentEditor.ReplyCommentButton.Click += this.SubmitReply;
            }
        }

        private void SubmitComment(object sender, EventArgs e)
        {
            // The text is copied into a local before the box is cleared, so the worker thread
            // still posts what the user typed.
            var commentText = this.commentsView.CommentTextBox.RealText;
            if (StringUtility.IsNullOrEmpty(commentText))
            {
                this.ShowEmptyInputScreen(this.commentsView);
                return;
            }

            this.commentsView.CommentTextBox.Text = String.Empty;
            this.commentsView.CommentTextBox.ForceToShowGhostText();
            IList<BoxnetComment> comments = null;

            this.ShowWaitingImage();
            try
            {
                new Thread(delegate()
                               {
                                   try
                                   {
                                       var boxnetComment =
                                           BoxnetApi.AddComment(this.authenticationController.AuthToken.Token,
                                               Strings.Get(977127552), this.fileId, commentText, null);

                                       // The new comment is marked as seen before the refetch, so
                                       // the author's own comment is not counted as unread.
                                       this.AppendCommentToRecord(boxnetComment.Id);
                                       comments = BoxnetApi.GetComments(this.authenticationController.AuthToken.Token,
                                           this.fileId, null);
                                       this.DisplayCommentsView(comments);
                                   }
                                   catch (Exception excep)
                                   {
                                       var message = string.Format(Strings.Get(977136364), this.fileName, excep.Message);
                                       if (excep.Message.Equals(Strings.Get(977136294)))
                                           message = string.Format(Strings.Get(977136318), this.fileName);
                                       LOG.ErrorFormat(message);
                                       this.DisplayErrorMessage(message);
                                   }
                                   return;
                               }).Start();
            }
            catch
            {
            }
        }

        private void SubmitReply(object sender, EventArgs e)
        {
            // Clicks from anything other than a Button whose Tag is a CommentRow are ignored.
            var clickedReplyButton = sender as Button;
            if (clickedReplyButton == null)
                return;
            var clickedCommentRow = clickedReplyButton.Tag as CommentRow;
            if (clickedCommentRow == null)
                return;

            if (StringUtility.IsNullOrEmpty(clickedCommentRow.ReplyCommentEditor.ReplyCommentTextBox.RealText))
            {
                this.ShowEmptyInputScreen(this.commentsView);
                return;
            }


            IList<BoxnetComment> boxnetComments = null;

            this.ShowWaitingImage();
            try
            {
                new Thread(delegate()
                               {
                                   try
                                   {
                                       var newReplies = BoxnetApi.AddComment(this.authenticationController.AuthToken.Token,
                                           Strings.Get(977127532), clickedCommentRow.CommentId,
                                           clickedCommentRow.ReplyCommentEditor.ReplyCommentTextBox.RealText, null);

                                       // The parent comment must already have an entry in
                                       // record.Replies; otherwise a KeyNotFoundException is
                                       // thrown and handled by the catch below as a failed reply.
                                       this.AppendRepliesToRecord(clickedCommentRow.CommentId, newReplies.Id);

                                       boxnetComments = BoxnetApi.GetComments(this.authenticationController.AuthToken.Token,
                                           this.fileId, null);
                                       this.DisplayCommentsView(boxnetComments);
                                   }
                                   catch (Exception excep)
                                   {
                                       var message = string.Format(Strings.Get(977136025), this.fileName, excep.Message);
                                       if (excep.Message.Equals(Strings.Get(977136294)))
                                           message = string.Format(Strings.Get(977135949), this.fileName);
                                       LOG.ErrorFormat(message);
                                       this.DisplayErrorMessage(message);
                                   }
                               }).Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Duplicate ids are ignored; a new comment starts with an empty reply list, keeping every
        /// id in CommentIds matched by a key in Replies.
        /// </summary>
        private void AppendCommentToRecord(long commentId)
        {
            if (!this.record.CommentIds.Contains(commentId))
            {
                this.record.CommentIds.Add(commentId);
                this.record.Replies[commentId] = new List<long>();
                this.dataStoreManager.Record.UpdateRecord(this.record);
            }
        }

        /// <summary>
        /// The record is saved even when the reply id was already present.
        /// </summary>
        private void AppendRepliesToRecord(long commentId, long replyId)
        {
            if (!this.record.Replies[commentId].Contains(replyId))
                this.record.Replies[commentId].Add(replyId);
            this.dataStoreManager.Record.UpdateRecord(this.record);
        }

        /// <summary>
        /// Both the id and its reply list are dropped together, keeping CommentIds and Replies in
        /// step; unknown ids cause no save.
        /// </summary>
        private void RemoveCommentFromRecord(long commentId)
        {
            if (this.record.CommentIds.Contains(commentId))
            {
                this.record.Replies.Remove(commentId);
                this.record.CommentIds.Remove(commentId);
                this.dataStoreManager.Record.UpdateRecord(this.record);
            }
        }

        private void RemoveReplyFromRecord(long commentId, long replyId)
        {
            // All three checks must pass, so an unknown parent or reply leaves the record unsaved
            // and throws nothing.
            if (this.record.CommentIds.Contains(commentId) && this.record.Replies.ContainsKey(commentId) &&
                this.record.Replies[commentId].Contains(replyId))
            {
                this.record.Replies[commentId].Remove(replyId);
                this.dataStoreManager.Record.UpdateRecord(this.record);
            }
        }

        /// <summary>
        /// The object parameter matches ParameterizedThreadStart, so a worker-thread call can
        /// re-post itself to the UI thread with BeginInvoke. A null or non-list state is ignored,
        /// and the waiting panel then stays up.
        /// </summary>
        private void DisplayCommentsView(object stateObject)
        {
            if (this.commentsView.InvokeRequired)
            {
                this.commentsView.BeginInvoke(new ParameterizedThreadStart(this.DisplayCommentsView), stateObject);
                return;
            }

            var comments = stateObject as IList<BoxnetComment>;
            if (comments != null)
            {
                this.FillCommentsViewWithComments(comments);
                this.HideWaitingImage();
                if (this.isCommentsViewInUse && !this.commentsView.IsDisposed)
                    this.commentsView.Refresh();
            }
        }

        /// <summary>
        /// Counts unseen comments and replies against the record. For example, if the record has
        /// comment 1 with reply 10, and the fetch has comment 1 with replies 10 and 11 plus comment
        /// 2 with reply 20, then 11, 2 and 20 are unread. The count is 3, and those three rows are
        /// shown in bold.
        /// </summary>
        private void UpdateCommentsView(IList<BoxnetComment> comments)
        {
            var commentIds = new List<long>();
            var replies = new Dictionary<long, List<long>>();
            foreach (var comment in comments)
            {
                commentIds.Add(comment.Id);
                replies[comment.Id] = new List<long>();
                // A comment with null ReplyComments still gets an empty list, so replies[id] is
                // always present in the loops below.
                if (comment.ReplyComments != null)
                    foreach (var reply in comment.ReplyComments)
                        replies[comment.Id].Add(reply.Id);
            }

            IList<long> unreadIds = new List<long>();

            foreach (var id in commentIds)
            {
                if (!this.record.CommentIds.Contains(id))
                {
                    unreadIds.Add(id);
                    foreach (var reply in replies[id])
                        unreadIds.Add(reply);
                }
                else
                    foreach (var reply in replies[id])
                        if (!this.record.Replies[id].Contains(reply))
                            unreadIds.Add(reply);
            }

            if (unreadIds.Count != 0)
            {
                this.commentsView.UnreadLabel.Visible = true;
                this.commentsView.UnreadLabel.Text = string.Format(Strings.Get(977135913), unreadIds.Count);

                foreach (var commentRow in this.commentsView.AllCommentRows)
                {
                    if (unreadIds.Contains(commentRow.CommentId))
                    {
                        commentRow.ReadOnlyComment.Font = new Font(Strings.Get(977135932), 11.25F, FontStyle.Bold,
                            GraphicsUnit.Point, 134);
                    }
                    else
                    {
                        commentRow.ReadOnlyComment.Font = new Font(Strings.Get(977135932), 11.25F,
                            FontStyle.Regular, GraphicsUnit.Point, 134);
                    }

                    // Delete and Reply sit 3 pixels below the comment text, the row is 403 wide
                    // and 40 pixels taller than text plus button, and the delimiter sits 5 below
                    // Delete. This layout runs only when something is unread.
                    commentRow.Delete.Location = new Point(commentRow.Delete.Location.X,
                        commentRow.ReadOnlyComment.Bottom + 3);
                    commentRow.Reply.Location = new Point(commentRow.Reply.Location.X,
                        commentRow.ReadOnlyComment.Bottom + 3);
                    commentRow.Size = new Size(403, commentRow.ReadOnlyComment.Size.Height +
                        commentRow.Delete.Size.Height + 40);
                    commentRow.DelimiterLine.Location = new Point(commentRow.DelimiterLine.Location.X,
                        commentRow.Delete.Bottom + 5);
                }

                // The record is replaced by the fetched ids only when something was unread, so ids
                // of comments deleted elsewhere drop out at that point.
                this.record.CommentIds = commentIds;
                this.record.Replies = replies;

                this.dataStoreManager.Record.UpdateRecord(this.record);
            }
            else
            {
                // When nothing is unread, row fonts and layout are left as they are.
                this.commentsView.UnreadLabel.Visible = false;
                this.commentsView.UnreadLabel.Text = String.Empty;
            }
        }

        private void RefreshClick(object sender, EventArgs e)
        {
            // Refreshing repeats the full fetch through Show on the same window.
            this.Show();
        }

        private void ShowEmptyInputScreen(Form parent)
        {
            MessageBox.Show(parent, Strings.Get(977135835), Strings.Get(977127174),
                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        private void ShowWaitingImage()
        {
            // Hides the footer and content so no action can be started while a request is running;
            // HideWaitingImage reverses exactly these four steps.
            this.commentsView.WaitingPanel.Show();
            this.commentsView.UnreadLabel.Hide();
            this.commentsView.FooterPanel.Hide();
            this.commentsView.ContentPanel.Hide();
        }

        private void HideWaitingImage()
        {
            this.commentsView.WaitingPanel.Hide();
            this.commentsView.FooterPanel.Show();
            this.commentsView.UnreadLabel.Show();
            this.commentsView.ContentPanel.Show();
        }

        private void DisplayErrorMessage(string message)
        {
            // Worker threads call this method. The message box opens on the calling thread without
            // an owner, and the window is then closed through BeginInvoke on its UI thread.
            MessageBox.Show(message + Strings.Get(977135753), Strings.Get(977135785),
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            if (this.commentsView != null && !this.commentsView.IsDisposed)
            {
                this.commentsView.BeginInvoke(new ThreadStart(delegate
                                                                  {
                                                                      // Clearing the flag and the field here makes the
                                                                      // next ViewComments build a fresh window with new
                                                                      // handlers.
                                                                      this.commentsView.Close();
                                                                      this.isCommentsViewInUse = false;
                                                                      this.commentsView = null;
                                                                  }));
            }
        }
    }
}
