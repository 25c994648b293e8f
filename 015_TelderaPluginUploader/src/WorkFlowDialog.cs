/*
 * A dialog that keeps one UploadControlCollection per UploadItemType. Each collection puts its
 * header table into _pHeader and its items table into _pUploads, and only the pair for the current
 * UploadItemType is visible. Setting UploadItemType, either from code or from a radio button once
 * the dialog is shown, switches that visibility, stacks the panels to fit the new header's height
 * and raises UploadItemTypeChanged. OnShown sets the radio buttons to match the current type
 * before _shown lets radio clicks through.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Teldera.Utility;

using Wintellect.PowerCollections;

using log4net;

namespace Teldera.Plugin.Uploader {
	public partial class WorkFlowDialog : Form {
		#region Public static fields

		/// <summary>
		/// There is no entry for None.
		/// </summary>
		public static readonly IDictionary<UploadItemType, string>
							UploadItemCaptions = Algorithms.ReadOnly(new Dictionary<UploadItemType, string> {
								{ UploadItemType.File, "Create dataset and batch(es) from file(s)" },
								{ UploadItemType.Attachment, "Create dataset and batch(es) from attachment(s)" },
								{ UploadItemType.Email, "Create dataset and batch(es) from e-mail" },
								{ UploadItemType.EmailAndAttachment, "Create dataset and batch(es) from e-mail and all its attachment(s)" }
							});

		#endregion

		#region Private static fields

		private static readonly ILog _log = LogManager.GetLogger(typeof(WorkFlowDialog));

		/// <summary>
		/// These are Win32 values: the style index for GetWindowLong and the vertical-scroll-bar
		/// style bit.
		/// </summary>
		private const int GWL_STYLE = -16;
		private const int WS_VSCROLL = 0x00200000;

		#endregion

		#region Private fields
		
		/// <summary>
		/// Every UploadItemType constant, None included, has a collection, so the indexer finds an
		/// entry for each defined value and the constructor builds five table pairs.
		/// </summary>
		private readonly IDictionary<UploadItemType, UploadControlCollection>
							_uploadControls = Algorithms.ReadOnly(new Dictionary<UploadItemType, UploadControlCollection> {
								{ UploadItemType.None, new UploadControlCollection() },
								{ UploadItemType.File, new UploadControlCollection() },
								{ UploadItemType.Attachment, new UploadControlCollection() },
								{ UploadItemType.Email, new UploadControlCollection() },
								{ UploadItemType.EmailAndAttachment, new UploadControlCollection() }
							});

		/// <summary>
		/// Starts as None, so no table pair is visible until a type is set.
		/// </summary>
		private UploadItemType _uploadItemType;
		/// <summary>
		/// Stays false until OnShown has synced the radio buttons, so their CheckedChanged events
		/// before then do not change the type.
		/// </summary>
		private bool _shown;

		#endregion

		#region Public event members

		public event EventHandler UploadItemTypeChanged;

		#endregion

		#region Public constructors

		public WorkFlowDialog() {
			InitializeComponent();

			// The tags let one shared CheckedChanged handler turn the clicked button into its
			// type.
			_rbuAttachment.Tag = UploadItemType.Attachment;
			_rbuEmail.Tag = UploadItemType.Email;
			_rbuEmailAndAttachment.Tag = UploadItemType.EmailAndAttachment;

			foreach (var kvp in _uploadControls) {
				InitUploadItemsPanel(_pHeader, kvp.Value.HeaderTable);
				InitUploadItemsPanel(_pUploads, kvp.Value.ItemsTable);
				kvp.Value.ItemsTable.SizeChanged += UploadItemsTable_SizeChanged;
			}
		}

		#endregion

		#region Public instance properties

		public UploadItemType UploadItemType {
			get { return _uploadItemType; }
			set {
				ArgumentValidator.ValidateEnumConstant(value, "value");

				// Setting the same value again does nothing and raises no event.
				if (_uploadItemType != value) {
					_uploadItemType = value;
					_log.DebugFormat("UploadItemTypeChanged -> {0}", _uploadItemType);

					foreach (var kvp in _uploadControls) {
						kvp.Value.ItemsTable.Visible = (_uploadItemType == kvp.Key);
						kvp.Value.HeaderTable.Visible = (_uploadItemType == kvp.Key);
					}

					// With None, all tables are hidden and the panel layout is left as it was.
					if (_uploadItemType != UploadItemType.None) {
						SuspendLayout();
						var headerHeight = _uploadControls[_uploadItemType].HeaderTable.Height;

						// For example, with Padding 10, a visible choice panel 45 high and a
						// header 40 high: header top is 55, uploads top is 95, uploads height is
						// 362 − 10 − 50 − 95 = 207, and the buttons go to top 302.
						_pHeader.Top = Padding.Top + (_pUploadChoice.Visible ? _pUploadChoice.Height : 0);
						_pHeader.Height = headerHeight;
						_pUploads.Top = _pHeader.Bottom;
						_pUploads.Height = ClientSize.Height - Padding.Bottom - _pButtons.Height - _pUploads.Top;
						_pButtons.Top = ClientSize.Height - Padding.Bottom - _pButtons.Height;
						ResumeLayout();
					}
					OnUploadItemTypeChanged(EventArgs.Empty);
				}
			}
		}

		public Boolean UploadChoicesShown {
			get { return _pUploadChoice.Visible; }
			set { _pUploadChoice.Visible = value; }
		}

		public Button UploadBtn { get { return _bUpload; } }
		public Button CancelBtn { get { return _bCancel; } }
		public ToolTip ToolTip { get { return _tt; } }

		public UploadControlCollection this[UploadItemType uploadItemType] {
			get {
				ArgumentValidator.ValidateEnumConstant(uploadItemType, "uploadItemType");

				if (!_uploadControls.ContainsKey(uploadItemType)) return null;
				return _uploadControls[uploadItemType];
			}
		}

		#endregion

		#region Overridden methods

		/// <summary>
		/// Checked is set while _shown is still false, so these changes do not call back into the
		/// setter.
		/// </summary>
		protected override void OnShown(EventArgs e) {
			base.OnShown(e);

			_rbuAttachment.Focus();
			_rbuAttachment.Checked = (_uploadItemType == UploadItemType.Attachment);
			_rbuEmail.Checked = (_uploadItemType == UploadItemType.Email);
			_rbuEmailAndAttachment.Checked = (_uploadItemType == UploadItemType.EmailAndAttachment);

			_shown = true;
		}

		#endregion

		#region Protected instance methods

		protected virtual void OnUploadItemTypeChanged(EventArgs e) {
			ArgumentValidator.ValidateNotNull(e, "e");

			if (UploadItemTypeChanged != null)
				UploadItemTypeChanged(this, e);
		}

		#endregion

		#region Private instance methods

		/// <summary>
		/// With AutoSize on and Height 0, the table grows only as rows are added. It starts hidden,
		/// and the setter later shows it.
		/// </summary>
		private void InitUploadItemsPanel(Panel p, TableLayoutPanel tlp) {
			tlp.Margin = new Padding(0);
			tlp.AutoSize = true;
			tlp.Width = p.Width;
			tlp.Height = 0;

			tlp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tlp.Visible = false;
			p.Controls.Add(tlp);
		}

		private void UploadChoice_CheckedChanged(object sender, EventArgs e) {
			if (_shown) {
				var rb = (RadioButton)sender;
				// Unchecking also raises CheckedChanged, so only the newly checked button sets the
				// type.
				if (rb.Checked) UploadItemType = (UploadItemType)rb.Tag;
			}
		}

		/// <summary>
		/// Narrows the header by the scroll bar's width while _pUploads scrolls, so the header
		/// columns stay over the item columns.
		/// </summary>
		private void UploadItemsTable_SizeChanged(object sender, EventArgs e) {
			_pHeader.Width = ClientSize.Width - Padding.Horizontal -
					(IsVertScrollbarVisible(_pUploads) ? SystemInformation.VerticalScrollBarWidth : 0);
		}

		private static bool IsVertScrollbarVisible(Control control) {
			try {
				// The style bit can only be read once a window handle exists, so without one this
				// returns false.
				return control.IsHandleCreated && (NativeFunctions.GetWindowLong(control.Handle, GWL_STYLE) & WS_VSCROLL) != 0;
			} catch (DllNotFoundException) {
				// No user32 (Mono): the panel tells it itself.
				return ((ScrollableControl)control).VerticalScroll.Visible;
			} catch (EntryPointNotFoundException) {
				return ((ScrollableControl)control).VerticalScroll.Visible;
			}
		}

		#endregion
	}

}
