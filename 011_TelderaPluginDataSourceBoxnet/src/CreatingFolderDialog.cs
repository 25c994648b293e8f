using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Timer = System.Threading.Timer;

namespace Teldera.Plugin.DataSource.Boxnet
{
	/// <summary>
	/// This dialog shows progress while a folder is being created.
	/// </summary>
	public class CreatingFolderDialog : Form
	{
		/// <summary>
		/// Timer used to show FolderCreating status.
		/// </summary>
		private Timer progressTimer;

		/// <summary>
		/// Newly created folder.
		/// </summary>
		private BoxnetFolder newFolder;

		/// <summary>
		/// Parent folder where the new forlder is to be created.
		/// </summary>
		private readonly BoxnetFolder parentFolder;
		
		/// <summary>
		/// Name of the folder to be created.
		/// </summary>
		private readonly string folderName;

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
		/// Initializes an instance of CreatingFolderDialog.
		/// </summary>
		public CreatingFolderDialog(BoxnetFolder parentFolder, string folderName, Crawler crawler)
		{
			InitializeComponent();
			this.parentFolder = parentFolder;
			this.folderName = folderName;
			this.crawler = crawler;
			this.FormClosing += delegate(object sender, FormClosingEventArgs args)
			{
				// While work is pending, user and unspecified closes are cancelled; closes for
				// other reasons, such as shutdown, still go through.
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
		/// Show model dialog to indicate user proigress in creating the specified folder.
		/// Create the folder inside the dialog.
		/// When this method returns, the newly created folder or null (if creating the folder fails) may be returned.
		/// </summary>
		/// <param name="owner">
		/// Any object that implements IWin32Window that represents the top-level window that will own the modal dialog box.
		/// </param>
		/// <returns>
		/// Returns BoxnetFolder of the newly created folder.
		/// Returns null if it fails to create the folder.
		/// </returns>
		public BoxnetFolder ShowDialogAndCreateFolder(IWin32Window owner)
		{
			finished = false;
			parentForm = owner as Form;
			// The 100 ms one-shot delay lets ShowDialog start its message loop first, so the work
			// runs while the wait message is visible.
			progressTimer = new Timer(ProgressTimer_Elapsed, null, 100, 0);
			
			// Shown modal, blocking execution until the modal form is closed.
			ShowDialog(owner);
			// When the task is completed or an error has occured, this dialog would closed, unblocking this execution.
			
			return newFolder;
		}

		private void ProgressTimer_Elapsed(object timer)
		{
			// The timer fires on a thread-pool thread, so the call is marshalled to the owner's UI
			// thread before touching the dialog; parentForm must be a Form, or this throws.
			if (parentForm.InvokeRequired)
			{
				// Ensure the updating process and the task Thread is not in parallel.
				parentForm.BeginInvoke(new ParameterizedThreadStart(ProgressTimer_Elapsed), timer);
				return;
			}

			// Stopping and dropping the timer first means the folder is created only once per
			// dialog even if the callback is queued again.
			if (progressTimer != null)
			{
				progressTimer.Change(Timeout.Infinite, Timeout.Infinite);
				progressTimer.Dispose();
				progressTimer = null;
			}

			try
			{
				// The create call runs on the UI thread, so the wait message stays up but the
				// dialog cannot repaint until it returns.
				this.newFolder = this.crawler.CreateFolder(parentFolder, folderName);
			}
			catch (Exception)
			{
				// Any failure is reported to the caller only as a null result.
				this.newFolder = null;
			}
			finally
			{
				// Setting finished before Close lets the FormClosing handler allow this close.
				finished = true;
				Close();
			}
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
			this.messageLabel.Location = new Point(6, 9);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new Size(143, 13);
			this.messageLabel.TabIndex = 0;
			this.messageLabel.Text = "Creating folder, please wait...";
			// 
			// CreatingFolderDialog
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(161, 31);
			this.Controls.Add(this.messageLabel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreatingFolderDialog";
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
