using System;
using System.Windows.Forms;
using log4net;
using Teldera.UI.Controls;
using Peldetix.Roughneck.WebServices;

namespace Teldera.Plugin.DataSource.Roughneck
{
	/// <summary>
	/// Renames one attachment on the server while a wait dialog is shown.
	/// </summary>
	public class RenamingFileDialog : WaitDialog
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(RenamingFileDialog));

		private readonly int attachmentId;
		private readonly string newName;
		private readonly string token;
		private bool succeeded;

		public RenamingFileDialog(int attachmentId, string newName, string token)
			: base("Rename File", "Renaming the file in Roughneck...")
		{
			this.attachmentId = attachmentId;
			this.newName = newName;
			this.token = token;
			BackgroundThread += OnBackgroundThread;
		}

		/// <summary>
		/// Shows the dialog until the rename ends; true when the server renamed the attachment.
		/// </summary>
		public bool ShowDialogAndRenameFolder(IWin32Window owner)
		{
			ShowDialog(owner);

			return succeeded;
		}

		private void OnBackgroundThread(object sender, EventArgs e)
		{
			try
			{
				var factory = Helper.CreateChannelFactory<IAttachmentWebService>();
				try
				{
					factory.CreateChannel().RenameAttachment(token, attachmentId, newName);
					succeeded = true;
				}
				finally
				{
					Helper.DestroyChannelFactory(factory);
				}
			}
			catch (Exception exception)
			{
				logger.Error("Failed to rename the attachment " + attachmentId, exception);
			}
			finally
			{
				BeginInvoke(new MethodInvoker(Close));
			}
		}
	}
}
