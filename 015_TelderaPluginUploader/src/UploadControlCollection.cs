/*
 * Holds the controls of one upload dialog. The header and common rows are set by callers. The
 * item-row list and the two layout tables are created empty in the constructor and cannot be
 * replaced, but the list is mutable, so callers add rows to it.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Teldera.Plugin.Uploader {
	public class UploadControlCollection {
		/// <summary>
		/// This stays null, like the common row, until a caller assigns it.
		/// </summary>
		private BaseWorkFlowDialogHeaderRow _HeaderRow;
		private BaseWorkFlowDialogCommonRow _CommonRow;
		private IList<BaseWorkFlowDialogItemRow> _ItemRows;
		private TableLayoutPanel _HeaderTable;
		private TableLayoutPanel _ItemsTable;

		public UploadControlCollection() {
			ItemRows = new List<BaseWorkFlowDialogItemRow>();
			HeaderTable = new TableLayoutPanel();
			ItemsTable = new TableLayoutPanel();
		}

		public BaseWorkFlowDialogHeaderRow HeaderRow {
			get { return _HeaderRow; }
			set { _HeaderRow = value; }
		}

		public BaseWorkFlowDialogCommonRow CommonRow {
			get { return _CommonRow; }
			set { _CommonRow = value; }
		}

		/// <summary>
		/// The same list instance lives as long as this object, so references to it stay valid.
		/// </summary>
		public IList<BaseWorkFlowDialogItemRow> ItemRows {
			get { return _ItemRows; }
			private set { _ItemRows = value; }
		}

		public TableLayoutPanel HeaderTable {
			get { return _HeaderTable; }
			private set { _HeaderTable = value; }
		}

		public TableLayoutPanel ItemsTable {
			get { return _ItemsTable; }
			private set { _ItemsTable = value; }
		}
	}
}
