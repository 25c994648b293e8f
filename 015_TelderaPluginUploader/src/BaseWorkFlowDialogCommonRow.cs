/*
 * Keeps an "all" checkbox in step with the upload checkboxes of a set of item rows, in both
 * directions. Changing the box pushes its state to every row and raises UploadChanged. A change in
 * any row recounts the rows and sets the box to Checked, Unchecked or Indeterminate. The shared
 * _updatingValue flag stops each direction from re-triggering the other while it writes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Teldera.Plugin.Uploader
{
	public class BaseWorkFlowDialogCommonRow
	{
		public static readonly System.Drawing.Color GRAY = SystemColors.InactiveCaption;
		public static readonly System.Drawing.Color BLACK = SystemColors.WindowText;		
		
		private CheckBox _upload;
		private Label _name;
		private IEnumerable<BaseWorkFlowDialogItemRow> _itemRows;
		private bool _updatingValue = false;
		private EventHandler _uploadChanged;

		public event EventHandler UploadChanged
		{
			add { _uploadChanged += value; }
			remove { _uploadChanged -= value; }
		}

		protected BaseWorkFlowDialogCommonRow(IEnumerable<BaseWorkFlowDialogItemRow> itemRows)
		{
			_itemRows = itemRows;
			_upload = new CheckBox
			          	{
			          		AutoSize = false,
			          		Checked = true,
							ForeColor = GRAY,
			          		Dock = DockStyle.Fill,
			          		Text = "all",
			          		TextAlign = System.Drawing.ContentAlignment.MiddleLeft		
			          	};
			_upload.CheckedChanged += upload_CheckedChanged;
			_name = new Label();

			foreach (BaseWorkFlowDialogItemRow itemRow in itemRows)
			{
				// Every row's change triggers a recount over all rows, not only the row that
				// changed.
				itemRow.UploadChanged +=
					delegate
					{
						if (_updatingValue)
							return;
						// If setting CheckState below changes Checked, upload_CheckedChanged
						// fires; the flag makes it return without overwriting the rows.
						_updatingValue = true;
						bool atLeastOneChecked = false;
						bool atLeastOneUnchecked = false;
						foreach (BaseWorkFlowDialogItemRow row in _itemRows)
						{
							if (row.Upload.Checked)
							{
								atLeastOneChecked = true;	
							}
							else
							{
								atLeastOneUnchecked = true;
							}
						}
						// For example, with three rows of which two are checked, both flags end up
						// true, so the box becomes Indeterminate.
						if (!atLeastOneChecked)
						{
							_upload.CheckState = CheckState.Unchecked;
						}
						else if (!atLeastOneUnchecked)
						{
							_upload.CheckState = CheckState.Checked;
						}
						else
						{
							_upload.CheckState = CheckState.Indeterminate;
						}
						_updatingValue = false;
					};
			}
		}

		public virtual IList<Control> Controls
		{
			// Returns a new list on each call, in table column order: checkbox, then name label.
			get { return new List<Control> {_upload, _name}; }
		}

		public CheckBox Upload
		{
			get{ return _upload; }
		}

		public Label Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Lets subclasses share the same re-entry guard when they write to the checkboxes.
		/// </summary>
		protected bool UpdatingValue
		{
			get { return _updatingValue; }
			set { _updatingValue = value; }
		}

		void upload_CheckedChanged(object sender, System.EventArgs e)
		{
			_upload.Text = (_upload.Checked ? "all" : "all");
			// UploadChanged is raised only on this user-driven path, not when a row recount sets
			// the box.
			if (_updatingValue)
				return;
			_updatingValue = true;
			bool value = _upload.Checked;
			// If a row raises UploadChanged while it is being set here, the flag makes that row's
			// recount return early.
			foreach (BaseWorkFlowDialogItemRow itemRow in _itemRows)
			{
				itemRow.Upload.Checked = value;
			}
			_updatingValue = false;
			OnUploadChanged();
		}

		void OnUploadChanged()
		{
			if (_uploadChanged != null)
				_uploadChanged(this, new EventArgs());
		}

	}
}
