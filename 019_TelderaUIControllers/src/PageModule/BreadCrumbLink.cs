using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Teldera.Utility;

namespace Teldera.UI.Controllers.PageModule
{
   /// <summary>
   /// Represents the clickable link button that will serve as the breadcrumb link.
   /// </summary>
   public partial class BreadCrumbLink : UserControl
   {
      private readonly ToolTip captionToolTip;

      private Page linkedPage;
      private bool navigable;

      /// <summary>
      /// Creates a new instance of the <see cref="BreadCrumbLink" /> class.
      /// </summary>
      public BreadCrumbLink()
      {
         InitializeComponent();
         this.captionToolTip = new ToolTip();
      }

      /// <summary>
      /// Gets the <see cref="Page" /> object that is linked to this instance of <see cref="BreadCrumbLink" /> object.
      /// </summary>
      [Browsable (false)]
      [DesignerSerializationVisibility (DesignerSerializationVisibility.Hidden)]
      public Page LinkedPage
      {
         get
         {
            return this.linkedPage;
         }
         set
         {
            this.linkedPage = value;
         }
      }

      /// <summary>
      /// Gets or sets a value that indicates whether clicking this instance of <see cref="BreadCrumbLink" /> will cause the View to set this to the <see cref="Page" /> that is linked to this instance.
      /// </summary>
      [DefaultValue(false)]
      [DesignerSerializationVisibility (DesignerSerializationVisibility.Visible)]
      public bool Navigable
      {
         get
         {
            return this.navigable;
         }
         set
         {
            this.navigable = value;
         }
      }

      /// <summary>
      /// Lays out the controls based on the state of the properties.
      /// </summary>
      public void LayoutControls()
      {
         // Layout needs a linked page with a non-empty caption and key, and fails otherwise.
         ArgumentValidator.ValidateNotNull (LinkedPage, "LinkedPage");
         ArgumentValidator.ValidateNotNullAndEmpty (LinkedPage.Caption, "LinkedPage.Caption");
         ArgumentValidator.ValidateNotNullAndEmpty (LinkedPage.Key, "LinkedPage.Key");

         this.iconLabel.Top = 1;
         this.iconLabel.Visible = false;
         this.captionLinkLabel.Top = 1;

         this.iconLabel.Left = 0;

         this.captionLinkLabel.Left = 0;
         this.captionLinkLabel.Text = LinkedPage.Caption;

         // A navigable crumb links its whole caption and shows a trailing separator; the current
         // page gets no link area and no separator.
         if (navigable)
         {
            this.captionLinkLabel.LinkArea = new LinkArea (0, this.captionLinkLabel.Text.Length);
            this.captionToolTip.SetToolTip (this.captionLinkLabel, string.Format (@"Click here to view ""{0}"".", LinkedPage.Caption));
            this.separatorLabel.Left = this.captionLinkLabel.Right + 1;
            this.separatorLabel.Visible = true;
            // The width ends at the separator, so sibling crumbs placed by width do not overlap.
            this.Width = this.separatorLabel.Right;
         }
         else
         {
            this.captionLinkLabel.LinkArea = new LinkArea (0, 0);
            this.captionToolTip.SetToolTip (this.captionLinkLabel, string.Format (@"""{0}"" is the current active page.", LinkedPage.Caption));
            this.separatorLabel.Visible = false;
            this.Width = this.captionLinkLabel.Right;
         }
      }

      /// <summary>
      /// Builds a 16 by 16 icon to match the size of iconLabel.
      /// </summary>
      private Icon CreateIconScaleFromHeight (Icon sourceIcon)
      {
         var result = new Icon (sourceIcon, 16, 16);
         return result;
      }
   }
}
