using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.UI.Controllers.PageModule
{
   /// <summary>
   /// Represents the clickable link button that will serve as the breadcrumb link.
   /// </summary>
   public partial class BreadCrumbLink
   {
      /// <summary>
      /// Contains the container of all controls and components used in this instance of a <see cref="BreadCrumbLink" /> object. 
      /// </summary>
      private IContainer components = null;

      private Label separatorLabel;
      private Label iconLabel;
      private LinkLabel captionLinkLabel;

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      /// <param name="disposing">
      /// <see langword="true" /> if managed resources should be disposed; otherwise, <see langword="false" />.
      /// </param>
      protected override void Dispose (bool disposing)
      {
         if (disposing && (this.components != null))
         {
            this.components.Dispose();
         }

         base.Dispose (disposing);
      }

      #region Component Designer generated code

      /// <summary>
      /// Required method for Designer support - Do not modify the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.separatorLabel = new System.Windows.Forms.Label();
         this.iconLabel = new System.Windows.Forms.Label();
         this.captionLinkLabel = new System.Windows.Forms.LinkLabel();
         this.SuspendLayout();
         // 
         // separatorLabel
         // 
         this.separatorLabel.BackColor = System.Drawing.Color.Transparent;
         this.separatorLabel.ForeColor = System.Drawing.Color.White;
         this.separatorLabel.Location = new System.Drawing.Point(71, 4);
         this.separatorLabel.Margin = new System.Windows.Forms.Padding(0);
         this.separatorLabel.Name = "separatorLabel";
         this.separatorLabel.Size = new System.Drawing.Size(9, 13);
         this.separatorLabel.TabIndex = 0;
         this.separatorLabel.Text = ">";
         this.separatorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // iconLabel
         // 
         this.iconLabel.Location = new System.Drawing.Point(0, 0);
         this.iconLabel.Name = "iconLabel";
         this.iconLabel.Size = new System.Drawing.Size(16, 16);
         this.iconLabel.TabIndex = 1;
         // 
         // captionLinkLabel
         // 
         this.captionLinkLabel.AutoSize = true;
         this.captionLinkLabel.BackColor = System.Drawing.Color.Transparent;
         this.captionLinkLabel.Font = new System.Drawing.Font ("Arial", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (134)));
         this.captionLinkLabel.ForeColor = System.Drawing.Color.Orange;
         this.captionLinkLabel.LinkArea = new System.Windows.Forms.LinkArea (0, 0);
         this.captionLinkLabel.LinkColor = System.Drawing.Color.White;
         this.captionLinkLabel.Location = new System.Drawing.Point(19, 2);
         this.captionLinkLabel.Name = "captionLinkLabel";
         this.captionLinkLabel.Size = new System.Drawing.Size(49, 17);
         this.captionLinkLabel.TabIndex = 2;
         this.captionLinkLabel.Text = "Caption";
         this.captionLinkLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
         this.captionLinkLabel.VisitedLinkColor = System.Drawing.Color.White;
         // 
         // BreadCrumbLink
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.AutoSize = true;
         this.BackColor = System.Drawing.Color.Transparent;
         this.Controls.Add (this.captionLinkLabel);
         this.Controls.Add (this.iconLabel);
         this.Controls.Add (this.separatorLabel);
         this.Name = "BreadCrumbLink";
         this.Size = new System.Drawing.Size(150, 24);
         this.ResumeLayout (false);
         this.PerformLayout();
      }

      #endregion

      /// <summary>
      /// Gets the <see cref="Label" /> object that will serve as the separator.
      /// </summary>
      [DesignerSerializationVisibility (DesignerSerializationVisibility.Content)]
      public Label SeparatorLabel
      {
         get
         {
            return this.separatorLabel;
         }
      }

      /// <summary>
      /// Gets the <see cref="Label" /> object that will display the icon.
      /// </summary>
      [DesignerSerializationVisibility (DesignerSerializationVisibility.Content)]
      public Label IconLabel
      {
         get
         {
            return this.iconLabel;
         }
      }

      /// <summary>
      /// Gets the <see cref="LinkLabel" /> object that will display the caption.
      /// </summary>
      [DesignerSerializationVisibility (DesignerSerializationVisibility.Content)]
      public LinkLabel CaptionLinkLabel
      {
         get
         {
            return this.captionLinkLabel;
         }
      }
   }
}
