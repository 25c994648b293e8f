using System;
using System.Windows.Forms;
using System.Diagnostics;
using Teldera.UI.Resources;
using Teldera.Utility;
using System.Threading;
using Teldera.UI.Controls;
using System.Drawing;

namespace Teldera.UI.Controllers.Licensing
{
	/// <summary>
	/// This dialog is used to accept license keys and to activate the product on-line.
	/// </summary>
	public class ActivationDialog : Form
	{
		/// <summary>
		/// Designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The ToolTip object that provides extra information when the user hovers over the status image.
		/// </summary>
		private readonly ToolTip tooltip      = new ToolTip();

		/// <summary>
		/// The current license object.
		/// </summary>
		private readonly IClientLicense license;

		/// <summary>
		/// The web address containing information about the license.
		/// </summary>
		private readonly string        link;

		/// <summary>
		/// The license's display name.
		/// </summary>
		private readonly string        moduleName;

		/// <summary>
		/// Whether the license is a trial license or not.
		/// </summary>
		private readonly bool          isTrial;

		/// <summary>
		/// Flag indicating an activation attempt is currently in progress.
		/// </summary>
		private volatile bool          connectionInProgress;

		private System.Windows.Forms.Label daysLabel;
		private System.Windows.Forms.Button activateButton;
		private Teldera.UI.Controls.GhostTextBox licenseNumberTextBox;
		private Teldera.UI.Controls.GhostTextBox activationCodeTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Label purchaseLinkLabel;
		private System.Windows.Forms.LinkLabel contactUsLink;
		private System.Windows.Forms.Button purchaseButton;
		private Teldera.UI.Controls.AnimatedPictureBox warningImage;
		private System.Windows.Forms.Label moduleImage;

		/// <summary>
		/// Initialize the ActivationDialog with corresponding parameters.
		/// </summary>
		/// <param name="license">The licnese object being activated.</param>
		/// <param name="purchaseLink">The web page that allows the user to purchase the license.</param>
		/// <param name="moduleName">The display name of the license.</param>
		/// <param name="daysLeft">The number of days remaining on the license.</param>
		/// <param name="isTrial">Whether the license is a trial license or not.</param>
		/// <param name="moduleIcon">The license's display icon.</param>
		/// <param name="isEnterprise"><c>Enterprise</c> activation has been selected.</param>
		public ActivationDialog(IClientLicense license, string purchaseLink, string moduleName, int daysLeft,
			bool isTrial, Image moduleIcon, bool isEnterprise)
		{
			// InitializeComponent must run first; every control used below is created there.
			InitializeComponent();

			this.moduleName = moduleName;
			this.isTrial    = isTrial;
			this.license    = license;
			this.link       = purchaseLink;

			Icon = GeneralResources.Teldera;

			// Title reads e.g. "Search Trial Activation Code" for a trial, "Search Activation
			// Code" otherwise.
			Text = string.Format("{0} {1}Activation Code", moduleName, isTrial ? "Trial " : string.Empty);

			// Zero counts as days remaining; only a negative value takes the expired branch.
			if (daysLeft >= 0)
			{
				// The same daysLeft fills every {0} placeholder in these messages, so e.g. 5
				// appears as "5.stl" too.
				daysLabel.Text  = isTrial ? string.Format(@"Your trial expires in {0} days. " +
					"Buy {0}.stl software online to ensure you continue receiving our best search indexer, find feature.",
					daysLeft) : string.Format(@"Your 14-day trial has expired. You have {0} days left to activate to " +
					"remain using {0}.stl search. Buy software online before {0} days to not lose {0}.stl functionality " +
					"after your trial.", daysLeft);
			}
			else
			{
				daysLabel.Text = isTrial ? "Your trial has expired." : 
					@"Your 14-day trial has expired.";                                                
			}

			// The loading indicator is assigned here but kept hidden until a status needs showing.
			warningImage.Image         = LoadingIndicatorResources.LoadingIndicator;
			warningImage.Visible       = false;
			moduleImage.Image          = moduleIcon;

			// Wire up events.
			FormClosing += delegate(object sender, FormClosingEventArgs e)
			{
				// Do not allow the dialog to exit while the license request is being made.
				if (connectionInProgress)
				{
					// Cancelling the close keeps the form alive so the worker thread's Invoke
					// still has a window to marshal to.
					e.Cancel = true;
				}
			};
			// This button opens the purchase link passed to the constructor, not the activation
			// request.
			activateButton.Click                 += delegate
			{
				// Open browser to web page that allows the user to buy the product.
				Process.Start(link);
			};
			// The link opens a fixed purchase page, independent of the link field.
			contactUsLink.Click                  += OnPurchaseLinkLabelClicked;
			okButton.Click                       += OnActivationInfoEntered;
			// Editing either box hides any stale warning or progress image.
			licenseNumberTextBox.TextChanged     += OnControlTextChanged;
			activationCodeTextBox.TextChanged    += OnControlTextChanged;

			if (isEnterprise)
			{
				// Runs after the default layout exists, since positions below are computed from
				// other controls' current positions.
				Setup_Enterprise_Layout();
			}
		}

		/// <summary>
		/// Adjust layout for <c>enterprise</c> license activation.
		/// </summary>
		private void Setup_Enterprise_Layout()
		{
			// Move top controls.
			okButton.Location      = new System.Drawing.Point(okButton.Location.X, purchaseButton.Location.Y - 5 - okButton.Size.Height);
			// Stacks upward from okButton: 8 pixels between code box and button, 5 between the two
			// text boxes.
			activationCodeTextBox.Location = new System.Drawing.Point(activationCodeTextBox.Location.X, okButton.Location.Y - 8 - activationCodeTextBox.Size.Height);
			licenseNumberTextBox.Location  = new System.Drawing.Point(licenseNumberTextBox.Location.X, activationCodeTextBox.Location.Y - 5 - licenseNumberTextBox.Size.Height);
			activateButton.Hide();

			purchaseLinkLabel.Text         = @"Contact your network administrator for your registration code.";
			// Centres the label horizontally using its current width, then raises it 100 pixels
			// along with the link below.
			purchaseLinkLabel.Location     = new System.Drawing.Point((Size.Width - purchaseLinkLabel.Size.Width) / 2, purchaseLinkLabel.Location.Y - 100);
			contactUsLink.Location         = new System.Drawing.Point(contactUsLink.Location.X, contactUsLink.Location.Y - 100);
			okButton.Focus();
		}

		/// <summary>
		/// Handler that launches the browser when the purchase link is clicked.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		private void OnPurchaseLinkLabelClicked(object sender, EventArgs e)
		{
			Process.Start(@"http://search.example/buy.do#");
		}

		/// <summary>
		/// Event handler that is called when the ok button is clicked. If validation succeeds the activation begins.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		private void OnActivationInfoEntered(object sender, EventArgs e)
		{
			int licenseId;
			// Checks run in tab order and stop at the first failure, focusing the field to
			// correct.
			if (StringUtility.IsNullOrEmpty(licenseNumberTextBox.RealText))
			{
				warningImage.Visible = true;
				warningImage.Image   = GeneralResources.Warning32;
				tooltip.SetToolTip(warningImage, "License Number cannot be empty");
				licenseNumberTextBox.Focus();
				return;
			}
			// Non-numeric text or values outside the int range fail here, e.g. "12a" or
			// "3000000000".
			if (!int.TryParse(licenseNumberTextBox.RealText, out licenseId))
			{
				warningImage.Visible = true;
				warningImage.Image = GeneralResources.Warning32;
				tooltip.SetToolTip(warningImage, "License Number must be an integer");
				licenseNumberTextBox.Focus();
				return;
			}
			if (StringUtility.IsNullOrEmpty(activationCodeTextBox.RealText))
			{
				warningImage.Visible = true;
				warningImage.Image = GeneralResources.Warning32;
				tooltip.SetToolTip(warningImage, "Activation Code cannot be empty");
				activationCodeTextBox.Focus();
				return;
			}

			// Set before the thread starts so a close request during activation is always refused.
			connectionInProgress  = true;

			bool succeeded        = false;

			warningImage.Visible  = true;
			warningImage.Image    = LoadingIndicatorResources.LoadingIndicator;
			tooltip.SetToolTip(warningImage, "License verification in progress...");

			// Both buttons stay disabled until the outcome is known, preventing a second
			// concurrent activation.
			okButton.Enabled      = purchaseButton.Enabled = false;

			new Thread((ThreadStart)delegate
			{
				// Runs off the UI thread; the activation code text is read from this worker
				// thread.
				succeeded           = license.ActivateOnline(licenseId, activationCodeTextBox.RealText);
				// Cleared before Invoke so the Close call in the success branch is not cancelled
				// by FormClosing.
				connectionInProgress = false;
				// All control updates are marshalled back to the UI thread.
				Invoke(new EventHandler(delegate
				{
					if (succeeded)
					{
						var dialog        = new ActivationSuccessDialog(moduleName, isTrial);
						dialog.ShowDialog();

						// Setting DialogResult tells the caller activation succeeded; Cancel comes
						// only from purchaseButton.
						DialogResult      = DialogResult.OK;
						Close();
					}
					else
					{
						warningImage.Image = GeneralResources.Warning32;
						// The error detail is looked up only when the license is this library's
						// License type.
						tooltip.SetToolTip(warningImage, string.Format("Invalid License Number and/or Activation Code. {0}", LicensingConfiguration.GetErrorMessage(license as global::com.softwarekey.Client.Licensing.License)));

						okButton.Enabled  = purchaseButton.Enabled = true;
					}
				}));
			}).Start();
		}

		/// <summary>
		/// Event handler that is called when the text of any TextBox is changed. Hide status image.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		private void OnControlTextChanged(object sender, EventArgs e)
		{
			// Hides whichever image is showing, warning or progress.
			warningImage.Visible = false;
		}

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

		/// <summary>
		/// Designer generated method.
		/// </summary>
		private void InitializeComponent()
		{
			daysLabel             = new System.Windows.Forms.Label();
			activateButton        = new System.Windows.Forms.Button();
			licenseNumberTextBox  = new Teldera.UI.Controls.GhostTextBox();
			activationCodeTextBox = new Teldera.UI.Controls.GhostTextBox();
			okButton              = new System.Windows.Forms.Button();
			purchaseLinkLabel     = new System.Windows.Forms.Label();
			contactUsLink         = new System.Windows.Forms.LinkLabel();
			purchaseButton        = new System.Windows.Forms.Button();
			warningImage          = new Controls.AnimatedPictureBox();
			moduleImage           = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.warningImage)).BeginInit();
			this.SuspendLayout();
			// 
			// daysLabel
			// 
			daysLabel.Anchor  = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)| System.Windows.Forms.AnchorStyles.Right)));
			daysLabel.Location = new System.Drawing.Point(1, 74);
			daysLabel.Name     = "daysLabel";
			daysLabel.Size     = new System.Drawing.Size(387, 13);
			daysLabel.TabIndex = 0;
			daysLabel.Text     = @"activation_notice_message";
			daysLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// activateButton
			// 
			activateButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
			activateButton.Location = new System.Drawing.Point(132, 98);
			activateButton.Name     = "activateButton";
			activateButton.Size     = new System.Drawing.Size(122, 23);
			activateButton.TabIndex   = 1;
			activateButton.Text       = @"Activate / Buy";
			activateButton.UseVisualStyleBackColor = true;
			// 
			// licenseNumberTextBox
			// 
			licenseNumberTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top;
			licenseNumberTextBox.ForeColor = System.Drawing.Color.Gray;
			licenseNumberTextBox.GhostText = @"License Number";
			licenseNumberTextBox.Location = new System.Drawing.Point(108, 133);
			licenseNumberTextBox.Name      = "licenseNumberTextBox";
			licenseNumberTextBox.Size      = new System.Drawing.Size(166, 20);
			licenseNumberTextBox.TabIndex  = 2;
			licenseNumberTextBox.Text      = @"License Number";
			// 
			// activationCodeTextBox
			// 
			activationCodeTextBox.Anchor = System.Windows.Forms.AnchorStyles.Top;
			activationCodeTextBox.ForeColor = System.Drawing.Color.Gray;
			activationCodeTextBox.GhostText = @"Activation Code";
			activationCodeTextBox.Location = new System.Drawing.Point(108, 159);
			activationCodeTextBox.Name     = "activationCodeTextBox";
			activationCodeTextBox.Size     = new System.Drawing.Size(166, 20);
			activationCodeTextBox.TabIndex   = 4;
			activationCodeTextBox.Text       = @"Activation Code";
			// 
			// okButton
			// 
			okButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
			okButton.Location = new System.Drawing.Point(132, 193);
			okButton.Name     = "okButton";
			okButton.Size     = new System.Drawing.Size(122, 23);
			okButton.TabIndex   = 6;
			okButton.Text       = @"OK";
			okButton.UseVisualStyleBackColor = true;
			// 
			// purchaseLinkLabel
			// 
			purchaseLinkLabel.Anchor    = System.Windows.Forms.AnchorStyles.Top;
			purchaseLinkLabel.AutoSize = true;
			purchaseLinkLabel.Location = new System.Drawing.Point(166, 228);
			purchaseLinkLabel.Name     = "purchaseLinkLabel";
			purchaseLinkLabel.Size     = new System.Drawing.Size(62, 13);
			purchaseLinkLabel.TabIndex = 7;
			purchaseLinkLabel.Text     = "Don\'t have a key?";
			// 
			// contactUsLink
			// 
			contactUsLink.Anchor     = System.Windows.Forms.AnchorStyles.Top;
			contactUsLink.AutoSize     = true;
			contactUsLink.Location     = new System.Drawing.Point(154, 248);
			contactUsLink.Name         = "contactUsLink";
			contactUsLink.Size         = new System.Drawing.Size(84, 13);
			contactUsLink.TabIndex     = 8;
			contactUsLink.TabStop      = true;
			contactUsLink.Text         = "Purchase Here";
			// 
			// purchaseButton
			// 
			purchaseButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
			purchaseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			purchaseButton.Location = new System.Drawing.Point(132, 277);
			purchaseButton.Name     = "purchaseButton";
			purchaseButton.Size     = new System.Drawing.Size(122, 23);
			purchaseButton.TabIndex   = 9;
			purchaseButton.Text       = "Buy";
			purchaseButton.UseVisualStyleBackColor = true;
			// 
			// warningImage
			// 
			warningImage.Anchor = System.Windows.Forms.AnchorStyles.Top;
			warningImage.Image = null;
			warningImage.Location = new System.Drawing.Point(303, 141);
			warningImage.Name     = "warningImage";
			warningImage.Size     = new System.Drawing.Size(32, 32);
			warningImage.TabIndex = 10;
			warningImage.TabStop  = false;
			// 
			// moduleImage
			// 
			moduleImage.Anchor = System.Windows.Forms.AnchorStyles.None;
			moduleImage.Location = new System.Drawing.Point(163, 4);
			moduleImage.Name     = "moduleImage";
			moduleImage.Size     = new System.Drawing.Size(64, 64);
			moduleImage.TabIndex = 11;
			// 
			// LicenseActivationDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton  = purchaseButton;
			this.ClientSize    = new System.Drawing.Size(390, 307);
			this.Controls.Add(this.moduleImage);
			this.Controls.Add(this.warningImage);
			this.Controls.Add(this.purchaseButton);
			this.Controls.Add(this.contactUsLink);
			this.Controls.Add(this.purchaseLinkLabel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.activationCodeTextBox);
			this.Controls.Add(this.licenseNumberTextBox);
			this.Controls.Add(this.activateButton);
			this.Controls.Add(this.daysLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox      = false;
			this.Name           = "LicenseActivationDialog";
			this.StartPosition  = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text           = "Activation";
			((System.ComponentModel.ISupportInitialize)(this.warningImage)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
