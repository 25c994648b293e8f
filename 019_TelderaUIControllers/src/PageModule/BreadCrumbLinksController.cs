/*
 * Shows a two-level breadcrumb in the sidebar: a fixed home link, and a sub-page link that appears
 * only while a page other than the home page is active. Init takes PageController from the
 * controllers dictionary, adds both links to the breadcrumb panel and subscribes to
 * ActivePageChanged, which drives the links' state from then on. Clicking the home link sets
 * PageController.ActivePageKey back to the home key, which raises that same event. The home link's
 * caption is painted by hand as a gradient box with rounded corners.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Teldera.UI.Framework;
using Teldera.UI.Resources;
using View = Teldera.UI.Framework.View;
namespace Teldera.UI.Controllers.PageModule
{
    public class BreadCrumbLinksController : BaseController
    {
        /// <summary>
        /// PageController.NAME is the second base argument, and it is also the one entry Init reads
        /// from the controllers dictionary and casts, so that controller must be registered under
        /// that name.
        /// </summary>
        public BreadCrumbLinksController() : base(NAME, new string[] {PageController.NAME})
        {
            //Setup Home Page
            _homePageLink=new BreadCrumbLink();
            // Starts non-navigable because PageController also starts with the home page active;
            // OnActivePageChanged flips this flag each time the active page changes.
            _homePageLink.Navigable = false;
            _homePageLink.Location = new Point(2, 2);
            // AutoSize is off so the label keeps a fixed 49 by 20 box, the same area the paint
            // handler fills and outlines.
            _homePageLink.CaptionLinkLabel.AutoSize = false;
            _homePageLink.CaptionLinkLabel.Height = 20;
            _homePageLink.CaptionLinkLabel.Width = 49;
            _homePageLink.CaptionLinkLabel.TextAlign = ContentAlignment.TopCenter;
            _homePageLink.CaptionLinkLabel.BackColor = Color.Transparent;
            _homePageLink.CaptionLinkLabel.ForeColor = Color.White;
           
            //Setup SubPage
            _subPageLink=new BreadCrumbLink();
            // The sub-page link shares the home link's top edge and stays hidden until a non-home
            // page becomes active; its Left is set in OnActivePageChanged.
            _subPageLink.Top = _homePageLink.Top;
            _subPageLink.Visible = false;
            // Vertical gradient from orange at the top to orange-red 20 pixels down, which is the
            // label height. The 1-pixel width does not matter, because a vertical gradient is
            // constant along x and the brush repeats sideways. This brush fills the home caption
            // in OnHomePageLinkPaint.
            _subPageLinkBrush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, 1, _homePageLink.CaptionLinkLabel.Height), Color.Orange, Color.OrangeRed,System.Drawing.Drawing2D.LinearGradientMode.Vertical);       
        }



        /// <summary>
        /// Win32 call that returns a handle to a new rounded-rectangle region, or zero on failure;
        /// the caller owns the handle and must release it with DeleteObject, as OnHomePageLinkPaint
        /// does.
        /// </summary>
        [DllImport("Gdi32.dll")]
        static extern IntPtr CreateRoundRectRgn
        (
            int nLeftRect,   // left
            int nTopRect,     // top
            int nRightRect,   // right
            int nBottomRect,  // bottom
            int nWidthEllipse, // width of ellipse
            int nHeightEllipse // height of ellipse
        );
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        public const string NAME="BreadCrumbLinksController";
        private readonly BreadCrumbLink _homePageLink;
        private readonly BreadCrumbLink _subPageLink;
        private readonly Brush _subPageLinkBrush;
        private PageController _pageController;

        public BreadCrumbLink HomePageLink
        {
            get { return _homePageLink; }
        }

        public BreadCrumbLink SubPageLink
        {
            get { return _subPageLink; }
        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);
            // The home link is bound to the home page and laid out before it is added to the
            // panel, so it shows its caption from the start.
            _pageController = (PageController)controllers[PageController.NAME];
            _homePageLink.LinkedPage = _pageController.HomePage;
            _homePageLink.LayoutControls();
            View.Sidebar.BreadCrumbPanel.Controls.Add(_homePageLink);
            View.Sidebar.BreadCrumbPanel.Controls.Add(_subPageLink);
            
            // From here on, every active-page switch in PageController calls OnActivePageChanged;
            // Dispose removes these three handlers again.
            _pageController.ActivePageChanged += OnActivePageChanged;
            _homePageLink.CaptionLinkLabel.LinkClicked += OnHomePageLinkClicked;
            _homePageLink.CaptionLinkLabel.Paint+=OnHomePageLinkPaint;
        }
       
        public override void Dispose()
        {
            // The Disposed check stops a second Dispose call from unsubscribing again before
            // base.Dispose runs.
            if(!Disposed)
            {
                _pageController.ActivePageChanged -= OnActivePageChanged;
                _homePageLink.CaptionLinkLabel.LinkClicked -= OnHomePageLinkClicked;
                _homePageLink.CaptionLinkLabel.Paint-=OnHomePageLinkPaint;

            }
            base.Dispose();
        }

        private void OnActivePageChanged(object sender,ActivePageChangedEventArgs e)
        {
            // With the home page active, the home link becomes plain text and the sub link is
            // hidden. For any other page, the home link becomes clickable and the sub link takes
            // the new page and sits 1 pixel to the right of the home link.
            if (e.CurrentActivePage.Key==PageController.HOME_PAGE_KEY)
            {
                _homePageLink.Navigable = false;
                _homePageLink.LayoutControls();
                _subPageLink.Visible = false;
            }
            else
            {
                _homePageLink.Navigable = true;
                _homePageLink.LayoutControls();
                _subPageLink.Navigable = false;
                _subPageLink.LinkedPage = e.CurrentActivePage;
                _subPageLink.LayoutControls();
                _subPageLink.Visible = true;
                // Set after the home link's LayoutControls call, so it uses the home link's
                // current Right. For example, a home link at Left 2 with Width 49 has Right 51, so
                // the sub link goes to Left 52.
                _subPageLink.Left = _homePageLink.Right + 1;
            }
        }

        private void OnHomePageLinkClicked(object sender,LinkLabelLinkClickedEventArgs e)
        {
            // Navigable is false while the home page is already active, so a click then does
            // nothing. Otherwise a BeforeActivePageChange handler can still cancel the switch, and
            // the breadcrumb then stays as it is.
            if(_homePageLink.Navigable)
            {
                _pageController.ActivePageKey = PageController.HOME_PAGE_KEY;    
            }
        }

        private void OnHomePageLinkPaint(object sender, PaintEventArgs e)
        {
            IntPtr ptrRgn;
            try
            {
                // The 10 by 10 corner ellipse rounds each corner of a region that covers the whole
                // label, 49 by 20 as set in the constructor.
                ptrRgn = CreateRoundRectRgn(0, 0, _homePageLink.CaptionLinkLabel.Width, _homePageLink.CaptionLinkLabel.Height, 10, 10);
            }
            catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
            {
                // No Windows GDI here (Mono): the box gets square corners.
                ptrRgn = IntPtr.Zero;
                e.Graphics.FillRectangle(_subPageLinkBrush, 0, 0, _homePageLink.CaptionLinkLabel.Width, _homePageLink.CaptionLinkLabel.Height);
            }
            // A zero handle means no region was made, either in the fallback above or from a
            // failed call, so no rounded fill is drawn.
            if (ptrRgn != IntPtr.Zero)
            try
            {
                Region r = Region.FromHrgn(ptrRgn);
                e.Graphics.FillRegion(_subPageLinkBrush, r);
            }
            finally
            {
                // Frees the GDI region handle even if FromHrgn or FillRegion throws.
                DeleteObject(ptrRgn);
            }
            // With the separator visible, the caption is drawn bold and underlined; otherwise it
            // uses the label's own font. Either way, white text starts at (3, 1) over the
            // gradient.
            if (_homePageLink.SeparatorLabel.Visible)
            {
                Font underlinedFont = new Font(_homePageLink.CaptionLinkLabel.Font, FontStyle.Bold | FontStyle.Underline);
                e.Graphics.DrawString(_homePageLink.CaptionLinkLabel.Text, underlinedFont, new SolidBrush(Color.White), 3, 1);
            }
            else
            {
                e.Graphics.DrawString(_homePageLink.CaptionLinkLabel.Text, _homePageLink.CaptionLinkLabel.Font, new SolidBrush(Color.White), 3, 1);
            }
            
            // The outline runs to Width-1 and Height-1 because DrawRectangle covers one pixel past
            // its right and bottom coordinates, which keeps the border inside the 49 by 20 label.
            e.Graphics.DrawRectangle(new Pen(_homePageLink.CaptionLinkLabel.BackColor),Rectangle.FromLTRB(0,0,_homePageLink.CaptionLinkLabel.Width-1,_homePageLink.CaptionLinkLabel.Height-1));

        }
    }
}
