using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Timer = System.Threading.Timer;

namespace Teldera.Plugin.DataSource.Boxnet
{
	/// <summary>
	/// This dialog shows progress while items are being deleted.
	/// </summary>
	public class DeletingItemDialog : Form
	{
		/// <summary>
		/// Timer used to show ItemDeleting status.
		/// </summary>
		private Timer progressTimer;

		/// <summary>
		/// Session token.
		/// </summary>
		private readonly string token;

		/// <summary>
		/// Item IDs.
		/// </summary>
		private readonly IList<string> itemIds;

		/// <summary>
		/// File or Folder target.
		/// </summary>
		private readonly Target target;

		/// <summary>
		/// Crawler object for invoking apis.
		/// </summary>
		private readonly Crawler crawler;

		/// <summary>
		/// Form object for owning this object.
		/// This object is shown in this form.
		/// </summary>
		private Form parentForm;

		/// <summary>
		/// Designer components.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Label showing the status message.
		/// </summary>
		private Label messageLabel;

		/// <summary>
		/// Exposes whether this dialog processes user input.
		/// </summary>
		private bool finished = true;

		/// <summary>
		/// List of Item IDs that were successfully deleted.
		/// </summary>
		private readonly IList<string> deletedItemIds = new List<string>();

		/// <summary>
		/// Initializes an instance of DeletingItemDialog.
		/// </summary>
		public DeletingItemDialog(string token, IList<string> itemIds, Target target, Crawler crawler)
		{
			InitializeComponent();
			this.token = token;
			this.itemIds = itemIds;
			this.target = target;
			this.crawler = crawler;
			this.FormClosing += delegate(object sender, FormClosingEventArgs args)
			{
				// User and unspecified closes are cancelled until the deletes finish.
				if (args.CloseReason == CloseReason.UserClosing || args.CloseReason == CloseReason.None)
				{
					// Don't allow cancelling without user interaction.
					if (!finished)
					{
						args.Cancel = true;
					}
				}
			};
		}

		// Typically unmanaged resource,Control and its child control handles would be destroyed properly
		// when a control is being destroyed by disposing of a form object.
		// The form would dispose itself when DialogResult of the form is either OK, Cancel, Abort, Retry, Ignore or Yes.

		/// <summary>
		/// Show model dialog to indicate user proigress in deleting the specified item.
		/// Delete the item inside the dialog.
		/// When this method returns, a list ItemIDs for successful deletion are returned to the caller.
		/// </summary>
		/// <param name="owner">
		/// Any object that implements IWin32Window that represents the top-level window that will own the modal dialog box.
		/// </param>
		/// <returns>
		/// Returns list of Item IDs that were successfully deleted.
		/// </returns>
		public IList<string> ShowDialogAndDeleteItem(IWin32Window owner)
		{
			finished = false;
			parentForm = owner as Form;
			// The 100 ms one-shot delay lets the modal loop start and show the wait message before
			// deleting begins.
			progressTimer = new Timer(ProgressTimer_Elapsed, null, 100, 0);

			// Shown modal, blocking execution until the modal form is closed
			ShowDialog(owner);
			// When the task is completed or an error has occured, this dialog would closed, unblocking this execution.

			return deletedItemIds;
		}

		private void ProgressTimer_Elapsed(object timer)
		{
			// Invoke, unlike the folder dialog's BeginInvoke, blocks the timer thread until the
			// whole delete loop ends; parentForm must be a Form.
			if (parentForm.InvokeRequired)
			{
				// Ensure the updating process and the task Thread is not in parallel.
				parentForm.Invoke(new ParameterizedThreadStart(ProgressTimer_Elapsed), timer);
				return;
			}

			// Stopping and dropping the timer means the delete loop runs once per dialog.
			if (progressTimer != null)
			{
				progressTimer.Change(Timeout.Infinite, Timeout.Infinite);
				progressTimer.Dispose();
				progressTimer = null;
			}

			// Each item is tried on its own, so one failure does not stop the rest; an empty list
			// just closes the dialog and returns an empty result.
			foreach (string itemId in itemIds)
			{
				try
				{
					if (this.target == Target.Folder)
					{
						// An id that is not a valid long throws in long.Parse and is skipped like
						// a failed delete.
						if (this.crawler.DeleteFolder(long.Parse(itemId)))
							this.deletedItemIds.Add(itemId);
					}
					else
					{
						if (this.crawler.DeleteFile(long.Parse(itemId)))
							this.deletedItemIds.Add(itemId);
					}
				}
				catch (Exception)
				{
				}
			}
			// Set before Close so the FormClosing handler lets this close through.
			finished = true;
			Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.messageLabel = new Label();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.AutoSize = true;
			this.messageLabel.Location = new Point(12, 8);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new Size(136, 13);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "Deleting items, please wait...";
			// 
			// DeletingItemDialog
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(157, 30);
			this.Controls.Add(this.messageLabel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeletingItemDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Please wait";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
