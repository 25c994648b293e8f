/*
 * Deletes attachments behind a wait dialog. The handler for the base dialog's BackgroundThread
 * event deletes each id through the attachment web service and then closes the dialog.
 * ShowDialogAndDeleteItem shows the dialog and returns the ids whose deletion succeeded. tokens
 * and itemIds are parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using log4net;

using Teldera.UI.Controls;

using Peldetix.Roughneck.WebServices;

namespace Teldera.Plugin.DataSource.Roughneck
{
	public class DeletingItemDialog : WaitDialog
	{
		private readonly IList<string> tokens;
		private readonly IList<int> itemIds;
		private readonly IList<int> deletedItemIds = new List<int>();

		/// <param name="tokens">For each id, the token of the account the attachment belongs to.</param>
		public DeletingItemDialog(IList<string> tokens, IList<int> itemIds)
			: base(a.ab(-387534297), a.ab(-387532233))
		{
			this.tokens = tokens;
			this.itemIds = itemIds;
			base.BackgroundThread += OnBackgroundThread;
		}

		#region Private Fields
		
		// Logger instance
		private static readonly ILog logger = LogManager.GetLogger(typeof(DeletingItemDialog));

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the list that the handler fills, so any id whose deletion failed is absent from
		/// it.
		/// </summary>
		public IList<int> ShowDialogAndDeleteItem(IWin32Window owner)
		{
			ShowDialog(owner);

			return deletedItemIds;
		}

		#endregion

		#region Event Handler Methods

		/// <summary>
		/// Each id gets its own channel factory, which is closed in finally even when the call
		/// fails. The token is taken at the position of the id's first occurrence in itemIds, so
		/// duplicate ids reuse the first token. A failure is logged, the id is left out of
		/// deletedItemIds, and the loop continues.
		/// </summary>
		private void OnBackgroundThread(object sender, EventArgs e)
		{
			foreach (int attachmentId in itemIds)
			{
				try
				{
					var attachmentWebServiceFactory = Helper.CreateChannelFactory<IAttachmentWebService>();
					try
					{
						var attachmentWebService = attachmentWebServiceFactory.CreateChannel();
						attachmentWebService.DeleteAttachment(tokens[itemIds.IndexOf(attachmentId)], attachmentId);
					}
					finally
					{
						Helper.DestroyChannelFactory(attachmentWebServiceFactory);
					}

					deletedItemIds.Add(attachmentId);
				}
				catch (Exception exception)
				{
					logger.Error(a.ab(-387532260), exception);
				}
			}

			Close();
		}

		#endregion
	}
}
