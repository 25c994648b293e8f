namespace Teldera.Plugin.DataSource.Boxnet
{
    partial class BoxnetChooseFolderForm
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
            this._buttonsPanel = new System.Windows.Forms.Panel();
            this._okBtn = new System.Windows.Forms.Button();
            this._cancelBtn = new System.Windows.Forms.Button();
            this._contentPanel = new System.Windows.Forms.Panel();
            this._boxnetPageView = new BoxnetPageView();
            this._buttonsPanel.SuspendLayout();
            this._contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _buttonsPanel
            // 
            this._buttonsPanel.BackColor = System.Drawing.SystemColors.Window;
            this._buttonsPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._buttonsPanel.Controls.Add(this._okBtn);
            this._buttonsPanel.Controls.Add(this._cancelBtn);
            this._buttonsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._buttonsPanel.Location = new System.Drawing.Point(0, 289);
            this._buttonsPanel.Name = "_buttonsPanel";
            this._buttonsPanel.Size = new System.Drawing.Size(317, 45);
            this._buttonsPanel.TabIndex = 0;
            // 
            // _okBtn
            // 
            this._okBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okBtn.Enabled = false;
            this._okBtn.Location = new System.Drawing.Point(45, 10);
            this._okBtn.Name = "_okBtn";
            this._okBtn.Size = new System.Drawing.Size(81, 23);
            this._okBtn.TabIndex = 2;
            this._okBtn.Text = "OK";
            this._okBtn.UseVisualStyleBackColor = true;
            // 
            // _cancelBtn
            // 
            this._cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelBtn.Location = new System.Drawing.Point(180, 10);
            this._cancelBtn.Name = "_cancelBtn";
            this._cancelBtn.Size = new System.Drawing.Size(81, 23);
            this._cancelBtn.TabIndex = 3;
            this._cancelBtn.Text = "Cancel";
            this._cancelBtn.UseVisualStyleBackColor = true;
            // 
            // _contentPanel
            // 
            this._contentPanel.BackColor = System.Drawing.SystemColors.Window;
            this._contentPanel.Controls.Add(this._boxnetPageView);
            this._contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._contentPanel.Location = new System.Drawing.Point(0, 0);
            this._contentPanel.Name = "_contentPanel";
            this._contentPanel.Size = new System.Drawing.Size(317, 289);
            this._contentPanel.TabIndex = 2;
            // 
            // _boxnetPageView
            // 
            this._boxnetPageView.Dock = System.Windows.Forms.DockStyle.Fill;
            this._boxnetPageView.Location = new System.Drawing.Point(0, 0);
            this._boxnetPageView.Name = "_boxnetPageView";
            this._boxnetPageView.Size = new System.Drawing.Size(317, 289);
            this._boxnetPageView.TabIndex = 0;
            // 
            // BoxnetChooseFolderForm
            // 
            this.AcceptButton = this._okBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelBtn;
            this.ClientSize = new System.Drawing.Size(317, 334);
            this.Controls.Add(this._contentPanel);
            this.Controls.Add(this._buttonsPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BoxnetChooseFolderForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Choose a Box.net folder";
            this.TopMost = true;
            this._buttonsPanel.ResumeLayout(false);
            this._contentPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel _buttonsPanel;
        private System.Windows.Forms.Button _okBtn;
        private System.Windows.Forms.Button _cancelBtn;
        private System.Windows.Forms.Panel _contentPanel;
        private BoxnetPageView _boxnetPageView;
    }
}
