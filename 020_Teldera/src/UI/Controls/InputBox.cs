using System;
using System.Drawing;
using System.Windows.Forms;

using Teldera.Utility;
using Teldera.UI.Resources;


namespace Teldera.UI.Controls
{
    /// <summary>Represents a small input box, that asks the user for input and returns that input to you.</summary>
    public class InputBox : Form
    {
        /// <summary>
        /// Fixed at construction; decides whether an empty entry may be confirmed.
        /// </summary>
        private readonly bool _valueRequired;


        /// <summary>Creates a new WinUI::InputBox object.</summary>
        /// <param name="caption">The caption (dialog title).</param>
        /// <param name="text">The text to display.</param>
        /// <param name="value">The user input?</param>
        /// <param name="valueRequired">true to disallow empty input; otherwise, false.</param>
        private InputBox(string caption, string text, string value, bool valueRequired)
        {
            // Private so the dialog is only created through Show, which also disposes it.
            InitializeComponent();

            Icon = GeneralResources.Teldera;

            valueTextBox.TextChanged += new EventHandler(valueTextBox_TextChanged);

            // The label is AutoSize, so its width changes with the new text; the text box and the
            // dialog are then moved and widened by the same amount. A label growing from 28 to 88
            // pixels moves the text box from 53 to 113 and widens the form by 60.
            int originalRight = textLabel.Right;

            Text = caption;
            textLabel.Text = text;
            valueTextBox.Text = value;

            valueTextBox.Left += (textLabel.Right - originalRight);
            Width += (textLabel.Right - originalRight);

            _valueRequired = valueRequired;
            // Run once more now that the flag is set: an empty initial value raises no TextChanged.
            valueTextBox_TextChanged(valueTextBox, EventArgs.Empty);
        }


        /// <summary>Pop up a dialog box having the specified owner, caption and text.</summary>
        /// <param name="owner">The window that owns the dialog.</param>
        /// <param name="caption">The caption (dialog title).</param>
        /// <param name="text">The text to display.</param>
        /// <param name="value">The user input?</param>
        public static DialogResult Show(IWin32Window owner, string caption, string text, ref string value)
        {
            // This overload always requires a non-empty value.
            return Show(owner, caption, text, true, ref value);
        }


        /// <summary>Pop up a dialog box having the specified owner, caption and text.</summary>
        /// <param name="owner">The window that owns the dialog.</param>
        /// <param name="caption">The caption (dialog title).</param>
        /// <param name="text">The text to display.</param>
        /// <param name="value">The user input?</param>
        /// <param name="valueRequired">true to disallow empty input; otherwise, false.</param>
        public static DialogResult Show(IWin32Window owner, string caption, string text, bool valueRequired, ref string value)
        {
            InputBox inputBox = new InputBox(caption, text, value, valueRequired);

            DialogResult result = inputBox.ShowDialog(owner);
            // The value is overwritten even when the dialog is cancelled; callers decide by the
            // returned result.
            value = inputBox.valueTextBox.Text;

            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // after its text has been read.
            inputBox.Dispose();
            return result;
        }

        #region Event handlers

        private void valueTextBox_TextChanged(object sender, EventArgs e)
        {
            // OK stays enabled unless a value is required and the box is empty.
            okayButton.Enabled = (!_valueRequired || !StringUtility.IsNullOrEmpty(valueTextBox.Text));
        }

        #endregion // Event handlers


        /// <summary>Clean up any resources being used.</summary>
        /// <param name="disposing"> true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // No components were added by the designer, so this may be null.
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>Required designer variable</summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>Required method for Designer support - do not modify the contents of this method with the code
        /// editor.</summary>
        private void InitializeComponent()
        {
            this.okayButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.textLabel = new System.Windows.Forms.Label();
            this.valueTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // okayButton
            // 
            this.okayButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.okayButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okayButton.Location = new System.Drawing.Point(71, 48);
            this.okayButton.Name = "okayButton";
            this.okayButton.Size = new System.Drawing.Size(75, 23);
            this.okayButton.TabIndex = 1;
            this.okayButton.Text = "&OK";
            this.okayButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(167, 48);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // textLabel
            // 
            this.textLabel.AutoSize = true;
            this.textLabel.Location = new System.Drawing.Point(12, 12);
            this.textLabel.Name = "textLabel";
            this.textLabel.Size = new System.Drawing.Size(28, 13);
            this.textLabel.TabIndex = 2;
            this.textLabel.Text = "Text";
            // 
            // valueTextBox
            // 
            this.valueTextBox.Location = new System.Drawing.Point(53, 9);
            this.valueTextBox.Name = "valueTextBox";
            this.valueTextBox.Size = new System.Drawing.Size(189, 20);
            this.valueTextBox.TabIndex = 0;
            this.valueTextBox.Text = "Value";
            // 
            // InputBox
            // 
            this.AcceptButton = this.okayButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(259, 86);
            this.Controls.Add(this.valueTextBox);
            this.Controls.Add(this.textLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okayButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputBox";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "InputBox";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Component Designer generated fields

        /// <summary>The OK button.</summary>
        private System.Windows.Forms.Button okayButton;

        /// <summary>The Cancel button.</summary>
        private System.Windows.Forms.Button cancelButton;

        /// <summary>The text preceding the input box.</summary>
        private System.Windows.Forms.Label textLabel;

        /// <summary>The input box.</summary>
        private System.Windows.Forms.TextBox valueTextBox;

        #endregion // Component Designer generated fields
    }
}
