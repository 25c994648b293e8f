namespace Teldera.Plugin.DataSource.Boxnet
{
    partial class AuthenticationWaitDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._waitLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _waitLabel
            // 
            this._waitLabel.AutoSize = true;
            this._waitLabel.Location = new System.Drawing.Point(12, 9);
            this._waitLabel.Name = "_waitLabel";
            this._waitLabel.Size = new System.Drawing.Size(164, 13);
            this._waitLabel.TabIndex = 0;
            this._waitLabel.Text = "Connecting to Box.net...";
            // 
            // AuthenticationWaitDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(186, 32);
            this.Controls.Add(this._waitLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuthenticationWaitDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Box.net";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label _waitLabel;
    }
}
