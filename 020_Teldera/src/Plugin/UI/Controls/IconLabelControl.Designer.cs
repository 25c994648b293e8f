namespace Teldera.Plugin.UI.Controls {
    partial class IconLabelControl {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label iconLabel;
        private System.Windows.Forms.Label textLabel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent() {
            this.iconLabel = new System.Windows.Forms.Label();
            this.textLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // iconLabel
            // 
            this.iconLabel.BackColor = System.Drawing.Color.Transparent;
            this.iconLabel.Location = new System.Drawing.Point(0, 4);
            this.iconLabel.Size = new System.Drawing.Size(16, 16);
            this.iconLabel.TabIndex = 0;
            // 
            // textLabel
            // 
            this.textLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textLabel.AutoEllipsis = true;
            this.textLabel.Location = new System.Drawing.Point(20, 4);
            this.textLabel.Size = new System.Drawing.Size(158, 16);
            this.textLabel.TabIndex = 1;
            this.textLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // IconLabelControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.textLabel);
            this.Controls.Add(this.iconLabel);
            this.Size = new System.Drawing.Size(178, 24);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
