/*
 * Shows one upload item as a row of four cells in a TableLayoutPanel: name, destination, a status
 * cell and a cancel button. In the status cell a progress bar and a panel share the same space.
 * The bar shows only while uploading, and the panel holds the status icon, the link and the copy
 * and mail buttons. The constructor builds and wires the controls and syncs them once from the
 * item. AddToTable places them in the table's last row, syncs again and subscribes to the item's
 * three change events, and Dispose undoes both. Item events may arrive off the UI thread, so each
 * handler re-posts itself through _txtName before touching any control.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Resources;
using Teldera.Utility;
using log4net;

namespace Teldera.Plugin.Uploader
{
	public class BaseUploadRow : IDisposable
	{
		/// <summary>
		/// Used only to log a failure to start the mail client in btnSendMail_Click.
		/// </summary>
		private static readonly ILog _logger = LogManager.GetLogger(typeof(BaseUploadRow));

		private readonly Label _txtName = new Label
		{
			AutoSize = false,
			AutoEllipsis = true,
			Dock = DockStyle.Fill,
			TextAlign = ContentAlignment.TopLeft
		};

		private readonly Label _txtDestination = new Label
		{
			AutoSize = false,
			AutoEllipsis = true,
			Dock = DockStyle.Fill,
			TextAlign = ContentAlignment.TopLeft
		};

		/// <summary>
		/// A Label used as a 16x16 icon holder. Its Image comes from _statusImages, and clicking it
		/// opens the error list when the item has errors.
		/// </summary>
		private readonly Label _imgStatus = new Label
		{
			AutoSize = false,
			Size = new Size(16, 16)
		};
		
		/// <summary>
		/// Sits at x 22, just right of the 16 px icon. Its width is set in the constructor, and the
		/// Right anchor keeps the space for the buttons as the panel resizes.
		/// </summary>
		private readonly SelectableLinkLabel _txtStatusLink = new SelectableLinkLabel
		{
			AutoSize = false,
			AutoEllipsis = true,
			Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right),
			TextAlign = ContentAlignment.TopLeft,
			Location = new Point(22, 0),
			Height = 16,
			Padding = new Padding(0)
		};

		private readonly Label _btnCopy = new Label
		{
			AutoSize = false,
			Anchor = (AnchorStyles.Top | AnchorStyles.Right),
			Size = new Size(20, 20),
			Image = LinkShareImages.CopytoClipboard,
			Cursor = Cursors.Hand,
			Visible = false
		};

		private readonly Label _btnSendMail = new Label
		{
			AutoSize = false,
			Anchor = (AnchorStyles.Top | AnchorStyles.Right),
			Size = new Size(20, 20),
			Image = LinkShareImages.SendMail,
			Cursor = Cursors.Hand,
			Visible = false
		};

		/// <summary>
		/// Shares the third table cell with _progressBar. uploadItem_StatusChanged makes exactly
		/// one of the two visible.
		/// </summary>
		private readonly Panel _progressPanel = new Panel
		{
			Dock = DockStyle.Fill,
			Margin = new Padding(3, 0, 3, 0)
		};

		/// <summary>
		/// Its Value is copied from the item's PercentDone. ProgressBar rejects values outside
		/// Minimum..Maximum with an exception.
		/// </summary>
		private readonly ProgressBar _progressBar = new ProgressBar
		{
			Dock = DockStyle.Fill,
			Maximum = 105
		};

		private readonly Button _cancelButton = new Button
		{
			Dock = DockStyle.Fill,
			Margin = new Padding(0, 1, 0, 1),
			Text = "Cancel"
		};
		
		private readonly MouseDragObserver _mouseDragObserver;
		/// <summary>
		/// One inner array per table column, indexed by column number. The third entry puts the
		/// panel and the bar in the same cell.
		/// </summary>
		private readonly Control[][] _allControls;
		private readonly BaseUploadItem _uploadItem;
		private readonly ToolTip _toolTip;
		/// <summary>
		/// Uploading maps to null, so no icon is drawn while the bar is shown. A status with no key
		/// here makes the indexer in uploadItem_StatusChanged throw KeyNotFoundException.
		/// </summary>
		private static readonly IDictionary<UploadStatus, Image>
			_statusImages = new Dictionary<UploadStatus, Image>
			                	{
									{UploadStatus.InQueue, UploadProgressImages.Waiting},
									{UploadStatus.Uploading, null},
									{UploadStatus.Complete, UploadProgressImages.Success},
									{UploadStatus.Cancelled, UploadProgressImages.Cancelled},
									{UploadStatus.Error, UploadProgressImages.Failure},
									{UploadStatus.PartialSuccess, UploadProgressImages.PartialSuccess},				              
			                	};

		/// <summary>
		/// Tooltip text for the status icon. When the item has errors, the entry is passed to
		/// String.Format as the format string.
		/// </summary>
		private static readonly IDictionary<UploadStatus, string> _statusText =
			new Dictionary<UploadStatus, string>
				{
					{UploadStatus.InQueue, "Waiting..."},		
					{UploadStatus.Uploading, String.Empty},
					{UploadStatus.Complete, "Done"},
					{UploadStatus.Cancelled, "Cancelled"},
					{UploadStatus.Error, "Errors"},
					{UploadStatus.PartialSuccess, "Partial success"},					
				};
		
		public BaseUploadRow(BaseUploadItem uploadItem, ToolTip toolTip)
		{
			ArgumentValidator.ValidateNotNull(uploadItem, "uploadItem");
			ArgumentValidator.ValidateNotNull(toolTip, "toolTip");
			_uploadItem = uploadItem;
			_toolTip = toolTip;

			// Name and destination are read once here, and no handler in this class refreshes
			// them.
			_txtName.Text = uploadItem.Name;
			_txtDestination.Text = uploadItem.Destination;
			_mouseDragObserver = new MouseDragObserver(_txtStatusLink);
			// Dragging the link carries plain Unicode text: a newline, the item name, a blank
			// line, the link, then a blank line.
			_mouseDragObserver.MouseDragStart += delegate
			                                     	{
			                                     		DataObject data = new DataObject();
			                                     		data.SetData(DataFormats.UnicodeText, 
			                                     		             Environment.NewLine + _uploadItem.Name + Environment.NewLine + Environment.NewLine +
			                                     		             _uploadItem.StatusLink + Environment.NewLine + Environment.NewLine);
			                                     		_txtStatusLink.DoDragDrop(data, DragDropEffects.All);
			                                     	};
			_txtStatusLink.Click += delegate
			                        	{
				                        	// An empty link does nothing. Otherwise the link is
				                        	// handed to the shell, which opens it with the default
				                        	// handler.
				                        	if (!StringUtility.IsNullOrEmpty(_uploadItem.StatusLink))
				                        	{
												Process.Start(_uploadItem.StatusLink);
				                        	}
			                        	};
			// Leaves 46 px right of the link for the two 20 px buttons: copy at link.Right + 1,
			// mail 5 px after copy, so 1 + 20 + 5 + 20 = 46.
			_txtStatusLink.Width = (_progressPanel.Width - _txtStatusLink.Left) - 46;
			_progressPanel.Controls.Add(_btnSendMail);
			_progressPanel.Controls.Add(_btnCopy);
			_progressPanel.Controls.Add(_txtStatusLink);
			_progressPanel.Controls.Add(_imgStatus);
			_btnCopy.Left = _txtStatusLink.Right + 1;
			_btnSendMail.Left = (_btnCopy.Right + 5);
			_cancelButton.Click += btnCancel_Click;
			// Only items with errors react to a click. If the error dialog returns OK,
			// LoadErrors.txt in the bin folder is opened.
			_imgStatus.Click += delegate
			                    	{
			                    		if (_uploadItem.HasErrors)
			                    		{
			                    			DialogResult result = new ErrorListForm(_uploadItem).ShowDialog();
			                    			if (result == DialogResult.OK)
			                    			{
			                    				Process.Start(Path.Combine(ApplicationPaths.BinFolder, "LoadErrors.txt"));
			                    			}
			                    		}
			                    	};
			_btnCopy.Click += new EventHandler(btnCopy_Click);
			_btnSendMail.Click += new EventHandler(btnSendMail_Click);
			_btnCopy.MouseLeave += new EventHandler(label_MouseLeave);
			_btnCopy.MouseEnter += new EventHandler(label_MouseEnter);
			_btnSendMail.MouseLeave += new EventHandler(label_MouseLeave);
			_btnSendMail.MouseEnter += new EventHandler(label_MouseEnter);
			_allControls = new[]
			               	{
			               		new Control[] {_txtName},
			               		new Control[] {_txtDestination},
			               		new Control[] {_progressPanel, _progressBar},
			               		new Control[] {_cancelButton}
			               	};

			// First sync, before any parent exists. The cancel button's visibility is skipped here
			// because the panel has no parent yet.
			uploadItem_PercentDoneChanged(null, null);
			uploadItem_StatusChanged(null, null);
			uploadItem_StatusLinkChanged(null, null);

			toolTip.SetToolTip(_btnCopy, "Copy link to clipboard");
			toolTip.SetToolTip(_btnSendMail, "Create an e-mail with the link");
		}

		public event EventHandler StatusLinkCopied;

		public Button CancelButton
		{
			get { return _cancelButton; }
		}


		/// <summary>
		/// Uses RowCount - 1 as the target row, so the caller must grow RowCount before calling.
		/// Each control goes into the column given by its index in _allControls.
		/// </summary>
		public virtual void AddToTable(TableLayoutPanel table)
		{
			int row = table.RowCount - 1;
			table.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
			for (int col = 0; col < _allControls.Length; col++)
			{
				for (int j = 0; j < _allControls[col].Length; j++)
				{
					table.Controls.Add(_allControls[col][j], col, row);
				}
			}

			// Re-syncs now that the panel has a parent, so the cancel button's visibility is
			// finally set. Subscription comes after this so later changes arrive as events.
			uploadItem_PercentDoneChanged(null, null);
			uploadItem_StatusChanged(null, null);
			uploadItem_StatusLinkChanged(null, null);

			_uploadItem.PercentDoneChanged += uploadItem_PercentDoneChanged;
			_uploadItem.StatusChanged += uploadItem_StatusChanged;
			_uploadItem.StatusLinkChanged += uploadItem_StatusLinkChanged;
		}
		
		/// <summary>
		/// The status icon and the link live inside the progress panel; they are disposed again
		/// after the panel, and disposing twice causes no error. The row leaves the item's change
		/// events first, since the item may go on running after the row is gone.
		/// </summary>
		public virtual void Dispose()
		{
			_uploadItem.PercentDoneChanged -= uploadItem_PercentDoneChanged;
			_uploadItem.StatusChanged -= uploadItem_StatusChanged;
			_uploadItem.StatusLinkChanged -= uploadItem_StatusLinkChanged;
			for (int i = 0; i < _allControls.Length; i++)
			{
				for (int j = 0; j < _allControls[i].Length; j++)
				{
					_allControls[i][j].Dispose();
				}
			}
			// The drag observer was created over _txtStatusLink in the constructor and is released
			// with the row.
			_mouseDragObserver.Dispose();
			_imgStatus.Dispose();
			_txtStatusLink.Dispose();
		}
		
		/// <summary>
		/// Reverses what btnCopy_Click changed: the copy tooltip and the link's selected look.
		/// </summary>
		public virtual void ResetStatusLinkCopiedState()
		{
			_toolTip.SetToolTip(_btnCopy, "Copy link to clipboard");
			_txtStatusLink.Selected = false;
		}
		
		#region Event Invocators
		protected virtual void OnStatusLinkCopied(EventArgs e)
		{
			// A null e is rejected before any subscriber runs. Subscribers receive this row as
			// sender.
			ArgumentValidator.ValidateNotNull(e, "e");
			if (StatusLinkCopied != null) StatusLinkCopied(this, e);
		}
		#endregion

		#region Event Handlers

		void btnCancel_Click(object sender, EventArgs e)
		{
			// Only asks the item to cancel; the button hides later when the item's status changes.
			_uploadItem.RaiseUserCancelled();
		}

		void uploadItem_StatusLinkChanged(object sender, EventArgs e)
		{
			if (_txtName.InvokeRequired)
			{
				// BeginInvoke returns at once. The handler runs again on the UI thread and reads
				// whatever StatusLink holds at that time.
				_txtName.BeginInvoke(new EventHandler(uploadItem_StatusLinkChanged));
				return;
			}             
			_txtStatusLink.Text = _uploadItem.StatusLink;
			// Copy and mail appear only when a link exists. btnCopy_Click checks this visibility
			// before copying.
			_btnCopy.Visible = _btnSendMail.Visible = !StringUtility.IsNullOrEmpty(_uploadItem.StatusLink);
		}

		void uploadItem_StatusChanged(object sender, EventArgs e)
		{
			if (_txtName.InvokeRequired)
			{
				// Unlike the other two handlers, this one uses Invoke, so the raising thread waits
				// until the UI has been updated.
				_txtName.Invoke(new EventHandler(uploadItem_StatusChanged));
				return;
			}
			if (_progressPanel.Parent != null)
			{
				// Cancel stays visible while queued, or while uploading if the item allows
				// cancelling. For example, Uploading with CanBeCancelled false hides it.
				if (_uploadItem.Status == UploadStatus.InQueue ||
				    (_uploadItem.CanBeCancelled && _uploadItem.Status == UploadStatus.Uploading))
				{
					_cancelButton.Visible = true;
				}
				else
				{
					_cancelButton.Visible = false;
				}
			}
			_imgStatus.Image = _statusImages[_uploadItem.Status];
			_progressBar.Visible = _uploadItem.Status == UploadStatus.Uploading;
			_progressPanel.Visible = _uploadItem.Status != UploadStatus.Uploading;
			if (_uploadItem.HasErrors)
			{
				_imgStatus.Cursor = Cursors.Hand;
				// The "(click icon to view)" hint is passed only when there is more than one
				// error; a single error passes an empty string.
				_toolTip.SetToolTip(_imgStatus, String.Format(_statusText[_uploadItem.Status], _uploadItem.Errors.Count,
				                                              (_uploadItem.Errors.Count > 1 ? "(click icon to view)" : String.Empty)));
			}
			else
			{
				_imgStatus.Cursor = Cursors.Default;
				_toolTip.SetToolTip(_imgStatus, _statusText[_uploadItem.Status]);
			}
		}

		void btnSendMail_Click(object sender, EventArgs e)
		{
			// The body is this empty prefix followed by the status link.
			string platform = String.Empty;

			// The subject is the item name and the body the status link.
			string url = String.Format("mailto:?Subject={0}&Body={1}{2}",
				                       _uploadItem.Name,
									   platform,
									   _uploadItem.StatusLink);
			// Starting the mailto URL opens the default mail handler. A failure is logged and not
			// rethrown, so the click just has no effect.
			try
			{
				Process.Start(url);
			}
			catch(Exception mailEx)
			{
				_logger.Error("Error trying to send an e-mail with the eventLink", mailEx);
			}
		}

		void btnCopy_Click(object sender, EventArgs e)
		{
			// Guarded by visibility, so a hidden button never copies an empty link.
			if (_btnCopy.Visible)
			{
				Clipboard.SetDataObject(_uploadItem.StatusLink);
				_toolTip.SetToolTip(_btnCopy, "Link copied to Clipboard");
				_txtStatusLink.Selected = true;
				OnStatusLinkCopied(EventArgs.Empty);
			}
		}

		void uploadItem_PercentDoneChanged(object sender, EventArgs e)
		{
			if (_txtName.InvokeRequired)
			{
				_txtName.BeginInvoke(new EventHandler(uploadItem_PercentDoneChanged));
				return;
			}
			// Runs on the UI thread after the marshalling above.
			_progressBar.Value = _uploadItem.PercentDone;
		}

		/// <summary>
		/// Both hover handlers are shared by the copy and mail labels, so sender is always one of
		/// those Labels.
		/// </summary>
		private void label_MouseEnter(object sender, EventArgs e)
		{
			((Label)sender).BackColor = SystemColors.ButtonHighlight;
		}

		private void label_MouseLeave(object sender, EventArgs e)
		{
			((Label)sender).BackColor = SystemColors.Control;
		}

		#endregion
	}
}
