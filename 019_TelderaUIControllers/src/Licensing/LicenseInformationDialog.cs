/*
 * Shows license details in a four-column list view with an OK button. The dialog adds no rows
 * itself. The list view and the button are exposed through properties, so other code can fill and
 * wire them before showing the dialog.
 */
using System;
using System.Windows.Forms;
using com.softwarekey.Client.Licensing;
using System.Collections.Generic;
using Teldera.UI.Controls;

namespace Teldera.UI.Controllers.Licensing
{
	/// <summary>
	/// The dialog that displays license information for the application.
	/// </summary>
	public class LicenseInformationDialog : Form
	{
		/// <summary>
		/// Designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ColumnHeader productColumnHeader;
		private System.Windows.Forms.ColumnHeader expirationColumnHeader;
		private System.Windows.Forms.ColumnHeader optionColumnHeader;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.ColumnHeader quantityColumnHeader;
		/// <summary>
		/// Columns are added in the order Product Type, Option, License Expiration, Quantity, so
		/// each row's subitems must follow that order to land under the right header.
		/// </summary>
		private ListViewEx licenseInfoListView;

		/// <summary>
		/// Initialize LicenseInformationDialog.
		/// </summary>
		public LicenseInformationDialog()
		{
			InitializeComponent();

			Icon = Resources.GeneralResources.Teldera;
		}

		#region Properties

		/// <summary>
		/// The ListiView containing the license information.
		/// </summary>
		public ListViewEx LicenseInfoListView
		{
			get { return licenseInfoListView; }
		}

		/// <summary>
		/// The ok button.
		/// </summary>
		public Button OkButton
		{
			// OK has DialogResult.Cancel and is the form's CancelButton, so clicking it or
			// pressing Escape closes the dialog with Cancel.
			get { return okButton; }
		}

		#endregion

		/// <summary>
		/// Designer generated method.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region  Designer generated code

		/// <summary>
		/// Designer generated method.
		/// </summary>
		private void InitializeComponent()
		{
			productColumnHeader    = new System.Windows.Forms.ColumnHeader();
			optionColumnHeader     = new System.Windows.Forms.ColumnHeader();
			expirationColumnHeader = new System.Windows.Forms.ColumnHeader();
			okButton               = new System.Windows.Forms.Button();
			quantityColumnHeader   = new System.Windows.Forms.ColumnHeader();
			licenseInfoListView    = new ListViewEx();
			this.SuspendLayout();
			// 
			// productColumnHeader
			// 
			productColumnHeader.Text = @"Product Type";
			productColumnHeader.Width = 85;
			// 
			// optionColumnHeader
			// 
			optionColumnHeader.Text = "Option";
			optionColumnHeader.Width = 94;
			// 
			// expirationColumnHeader
			// 
			expirationColumnHeader.Text = @"License Expiration";
			expirationColumnHeader.Width = 91;
			// 
			// okButton
			// 
			okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			okButton.Location = new System.Drawing.Point(147, 119);
			okButton.Name     = "okButton";
			okButton.Size     = new System.Drawing.Size(70, 23);
			okButton.TabIndex   = 1;
			okButton.Text       = "OK";
			okButton.UseVisualStyleBackColor = true;
			// 
			// quantityColumnHeader
			// 
			quantityColumnHeader.Text = @"Quantity";
			quantityColumnHeader.Width = 78;
			// 
			// licenseInfoListView
			// 
			licenseInfoListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            productColumnHeader,
            optionColumnHeader,
            expirationColumnHeader,
            quantityColumnHeader});
			licenseInfoListView.GridLines = true;
			licenseInfoListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			licenseInfoListView.Location = new System.Drawing.Point(8, 12);
			licenseInfoListView.Name     = "licenseInfoListView";
			licenseInfoListView.Size     = new System.Drawing.Size(352, 98);
			licenseInfoListView.TabIndex = 0;
			licenseInfoListView.UseCompatibleStateImageBehavior = false;
			licenseInfoListView.View     = System.Windows.Forms.View.Details;
			// 
			// LicenseInformationDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton  = okButton;
			this.ClientSize    = new System.Drawing.Size(370, 154);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.licenseInfoListView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox      = false;
			this.Name           = "LicenseInformationDialog";
			this.StartPosition  = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text           = "License Agreement";
			this.ResumeLayout(false);

		}

		#endregion
	}
}
