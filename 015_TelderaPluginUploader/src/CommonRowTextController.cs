/*
 * Keeps one common control's text in step with a set of row controls. When every row control holds
 * the same non-empty text, the common control shows it in black. Otherwise it shows gray help text
 * while unfocused, or an empty black field while focused. Typing into the common control copies
 * its text into every row control. IsUpdating stops each direction from setting off the other.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.Utility;
using Wintellect.PowerCollections;

namespace Teldera.Plugin.Uploader {
	public class CommonRowTextController {
		private readonly Control CommonRowControl;
		private readonly IList<Control> RowControls;
		private readonly string CommonRowHelpText;
		private bool IsUpdating;
		
		public CommonRowTextController(Control commonRowControl, IList<Control> rowControls, string commonRowHelpText) {
			ArgumentValidator.ValidateNotNull(commonRowControl, "commonRowControl");
			ArgumentValidator.ValidateList(rowControls, "rowControls");
			CommonRowControl = commonRowControl;
			// A read-only copy, so later changes to the caller's list do not change which controls
			// are synced.
			RowControls = Algorithms.ReadOnly(new List<Control>(rowControls));
			CommonRowHelpText = commonRowHelpText;
			commonRowControl.GotFocus += HandleCommonControlGotFocus;
			commonRowControl.LostFocus += (e, s) => UpdateCommon();
			commonRowControl.TextChanged += HandleCommonControlTextChanged;
			foreach (Control control in rowControls) {
				control.TextChanged += (e, s) => {
					if (!IsUpdating) {
						UpdateCommon();
					}
				};
			}
			UpdateCommon();
		}

		/// <summary>
		/// The value stays non-null only if all row texts match: "a","a" gives "a", while "a","b"
		/// gives null.
		/// </summary>
		private void UpdateCommon() {
			string value = null;
			foreach (Control control in RowControls) {
				if (control.Text != value) {
					if (value == null) {
						value = control.Text;
					}
					else {
						value = null;
						break;
					}
				}
			}
			// This flag stops the common control's own TextChanged from pushing help text or the
			// blank back into the rows.
			IsUpdating = true;
			Color? color = null;
			string text = null;
			// If the texts are mixed or empty and there is no help text, neither color nor text is
			// set, so the common control keeps what it had.
			if (!String.IsNullOrEmpty(value)) {
				color = BaseWorkFlowDialogCommonRow.BLACK;
				text = value;
			}
			else if (!String.IsNullOrEmpty(CommonRowHelpText)) {
				// Called on focus gain, so the gray hint clears before the user types. Focus loss
				// then restores it.
				if (CommonRowControl.ContainsFocus) {
					color = BaseWorkFlowDialogCommonRow.BLACK;
					text = String.Empty;
				}
				else {
					color = BaseWorkFlowDialogCommonRow.GRAY;
					text = CommonRowHelpText;
				}
			}
			if(color != null) {
				CommonRowControl.ForeColor = color.Value;
			}
			if(text != null) {
				// SetTextSilent is used here instead of the Text setter.
				if(CommonRowControl is AutoCompleteTextBox) {
					(CommonRowControl as AutoCompleteTextBox).SetTextSilent(text);
				}
				else {
					CommonRowControl.Text = text;
				}
			}
			IsUpdating = false;
		}

		private void HandleCommonControlGotFocus(object sender, EventArgs e) {
			UpdateCommon();
		}

		private void HandleCommonControlTextChanged(object sender, EventArgs e) {
			if (!IsUpdating) {
				IsUpdating = true;
				// Each row control's own TextChanged skips UpdateCommon while this loop runs.
				foreach (Control control in RowControls) {
					if(control is AutoCompleteTextBox) {
						(control as AutoCompleteTextBox).SetTextSilent(CommonRowControl.Text);
					}
					else {
						control.Text = CommonRowControl.Text;
					}
				}
				IsUpdating = false;
			}
		}
	}
}
