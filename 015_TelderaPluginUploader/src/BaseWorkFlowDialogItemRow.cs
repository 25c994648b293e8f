/*
 * A dialog row that pairs an upload checkbox, checked from the start, with a name text box. A
 * derived class supplies the item to upload, and UploadItem returns it only while the box is
 * checked. Changes to either control are passed on as the row's UploadChanged and NameChanged
 * events, with the row itself as sender.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Teldera.Utility;

namespace Teldera.Plugin.Uploader {
	public abstract class BaseWorkFlowDialogItemRow {
		private CheckBox _Upload;
		private TextBox _Name;
		private EventHandler _OnUploadChanged;
		private EventHandler _OnNameChanged;

		protected BaseWorkFlowDialogItemRow() {
			_Upload = new CheckBox {
				AutoEllipsis = true,
				AutoSize = false,
				Checked = true,
				Dock = DockStyle.Fill,
				TextAlign = ContentAlignment.MiddleLeft,
			};
			_Upload.CheckedChanged += (e, s) => ChangeUpload();
			_Name = new TextBox {
				AutoSize = true,
				Dock = DockStyle.Fill,
			};
			_Name.TextChanged += (e, s) => ChangeName();
		}

		public event EventHandler UploadChanged {
			add { _OnUploadChanged += value; }
			remove { _OnUploadChanged -= value; }
		}

		public event EventHandler NameChanged {
			add { _OnNameChanged += value; }
			remove { _OnNameChanged -= value; }
		}

		/// <summary>
		/// Called only from UploadItem, and only while the checkbox is checked.
		/// </summary>
		protected abstract BaseUploadItem GetUploadItem();

		public BaseUploadItem UploadItem {
			get {
				// An unchecked row yields null, so callers can skip it without asking why.
				return (Upload.Checked) ? GetUploadItem() : null;
			}
		}

		public virtual IList<Control> Controls {
			// Builds a new list on each read: the checkbox first, then the name box. Overrides can
			// add more.
			get { return new List<Control> { Upload, Name }; }
		}

		public CheckBox Upload {
			get { return _Upload; }
		}

		public TextBox Name {
			get { return _Name; }
		}

		private void ChangeUpload() {
			if (_OnUploadChanged != null) {
				_OnUploadChanged(this, new EventArgs());
			}
		}

		private void ChangeName() {
			if (_OnNameChanged != null) {
				_OnNameChanged(this, new EventArgs());
			}
		}
	}
}
