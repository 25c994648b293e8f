using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Resources;

namespace Teldera.UI.Controllers
{
   public partial class ModulesPageView
   {
      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer _components = null;

      /// <summary> 
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (_components != null))
         {
            _components.Dispose();
         }
         base.Dispose(disposing);
      }

      #region Component Designer generated code

      /// <summary> 
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this._modulesPanel = new System.Windows.Forms.Panel();
         this._loadingIndicator = new Teldera.UI.Controls.LoadingIndicator();
         this._backButton = new System.Windows.Forms.Button();
         this._backButtonPanel = new System.Windows.Forms.Panel();
         this._modulesPanel.SuspendLayout();
         this._backButtonPanel.SuspendLayout();
         this.SuspendLayout();
         //
         // _modulesPanel
         //
         this._modulesPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right));
         this._modulesPanel.AutoScroll = true;
         this._modulesPanel.Controls.Add(this._loadingIndicator);
         this._modulesPanel.Location = new System.Drawing.Point(1, 1);
         this._modulesPanel.Name = "_modulesPanel";
         this._modulesPanel.Size = new System.Drawing.Size(264, 296);
         this._modulesPanel.TabIndex = 0;
         //
         // _loadingIndicator
         //
         this._loadingIndicator.Anchor = System.Windows.Forms.AnchorStyles.None;
         this._loadingIndicator.Location = new System.Drawing.Point(48, 114);
         this._loadingIndicator.Message = "Scanning for modules\r\nPlease wait...";
         this._loadingIndicator.Name = "_loadingIndicator";
         this._loadingIndicator.Size = new System.Drawing.Size(173, 72);
         this._loadingIndicator.TabIndex = 0;
         //
         // _backButton
         //
         this._backButton.Anchor = System.Windows.Forms.AnchorStyles.None;
         this._backButton.Location = new System.Drawing.Point(104, 5);
         this._backButton.Name = "_backButton";
         this._backButton.Size = new System.Drawing.Size(54, 23);
         this._backButton.TabIndex = 1;
         this._backButton.Text = "Back";
         this._backButton.UseVisualStyleBackColor = true;
         //
         // _backButtonPanel
         //
         this._backButtonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this._backButtonPanel.BackColor = System.Drawing.SystemColors.Control;
         this._backButtonPanel.Controls.Add(this._backButton);
         this._backButtonPanel.Location = new System.Drawing.Point(0, 298);
         this._backButtonPanel.Name = "_backButtonPanel";
         this._backButtonPanel.Size = new System.Drawing.Size(266, 33);
         this._backButtonPanel.TabIndex = 2;
         this._backButtonPanel.Visible = false;
         //
         // ModulesPageView
         //
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.BackColor = System.Drawing.SystemColors.Window;
         this.Controls.Add(this._backButtonPanel);
         this.Controls.Add(this._modulesPanel);
         this.Name = "ModulesPageView";
         this.Size = new System.Drawing.Size(266, 331);
         this._modulesPanel.ResumeLayout(false);
         this._backButtonPanel.ResumeLayout(false);
         this.ResumeLayout(false);

      }

      #endregion

      private LoadingIndicator _loadingIndicator;

      public LoadingIndicator LoadingIndicator
      {
         get
         {
            return this._loadingIndicator;
         }
      }

      private Panel _modulesPanel;

      public Panel ModulesPanel
      {
         get
         {
            return this._modulesPanel;
         }
      }

      private Panel _backButtonPanel;
      private Button _backButton;

      public Panel BackButtonPanel
      {
         get
         {
            return this._backButtonPanel;
         }
      }

      public Button BackButton
      {
         get
         {
            return this._backButton;
         }
      }
   }
}
