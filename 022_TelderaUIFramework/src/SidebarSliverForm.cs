using System;
using Teldera.UI.Controls;
using Teldera.Utility;
using Teldera.UI.Framework;
using System.Drawing;
using Teldera.UI.Resources;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Teldera.UI.Framework
{
	/// <summary>
	/// Provides a tall sliver containing options pertaining to a <see cref = "SidebarForm" />
	/// </summary>
	public class SidebarSliverForm : ApplicationBarForm
	{
		/// <summary>
		/// Used to outline the sidebar form
		/// </summary>
		private readonly Pen[] topBorderPens = new Pen[] {
		    new Pen(Colors.Sidebar.TopLight),
		    new Pen(Colors.Sidebar.Top),
		    new Pen(Colors.Sidebar.TopDark)
		};

		/// <summary>
		/// Used to outline the sidebar form
		/// </summary>
		private readonly Pen[] bottomBorderPens = new Pen[] {
		    new Pen(Colors.Sidebar.BottomDark),
		    new Pen(Colors.Sidebar.Bottom),
		    new Pen(Colors.Sidebar.BottomLight)
		};

		/// <summary>
		/// Used to outline the sidebar form
		/// </summary>
		private Pen[] sideBorderPens;

		/// <summary>
		/// Last size of the sliver
		/// </summary>
		private Size lastSize;

		/// <summary>
		/// Tool tip display
		/// </summary>
		private readonly ToolTip toolTip = new ToolTip { ShowAlways = true };

		/// <summary>
		/// Teldera icon label
		/// </summary>
		private Label telderaIconLabel;

		/// <summary>
		/// Expand label
		/// </summary>
		private Label expandLabel;

		/// <summary>
		/// Teldera text label
		/// </summary>
		private Label telderaTextLabel;

		/// <summary>
		/// Background brush
		/// </summary>
		private Brush backgroundBrush;

		/// <summary>
		/// Expanded width
		/// </summary>
		public const int EXPANDED_WIDTH = 2;

		/// <summary>
		/// Minimized width
		/// </summary>
		public const int MINIMIZED_WIDTH = 28;

		/// <summary>
		/// Border size
		/// </summary>
		public const int BORDER_SIZE = 3;

		/// <summary>
		/// Instantiates a new sliver
		/// </summary>
		public SidebarSliverForm()
		{
			// InitializeComponent must run first, because the labels it creates are used at the
			// end of this constructor.
			this.InitializeComponent();

			// Initialize members that are "hard-coded"
			this.BackColor = Color.DimGray;
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.TopMost = true;
			this.Icon = GeneralResources.Teldera;
			this.Text = string.Empty;
			this.ControlBox = false;

			// Side bar application bar options
			this.IsFullScreen = true;
			// Right is the default edge. Once set, a change of edge triggers a repaint through the
			// override below.
			this.ScreenEdge = ApplicationBarEdge.Right;
			this.ApplicationBarBounds = new Rectangle(0, 0, EXPANDED_WIDTH, 0);
			// Seeds the size tracking, so the first OnSizeChanged compares against the size at
			// construction.
			this.lastSize = this.Size;

			// Create gradients
			this.CreateGradients();

			// Initialize controls
			this.telderaIconLabel.Image = (Image)new Icon(GeneralResources.Teldera, this.telderaIconLabel.Size).ToBitmap();
			// Shrinks the label from the designer's 25x13 to 19x14.
			this.expandLabel.Text = string.Empty;
			this.expandLabel.Size = new Size(19, 14);
			this.telderaTextLabel.Image = SidebarResources.SliverText;
		}

		/// <summary>
		/// Gets or sets which edge of the screen to anchor the application bar to
		/// </summary>
		public override ApplicationBarEdge ScreenEdge
		{
			get
			{
				return base.ScreenEdge;
			}
			set
			{
				if (base.ScreenEdge != value)
				{
					// Invalidate only queues a repaint. It runs after base.ScreenEdge is updated,
					// so the side border is drawn on the new edge.
					this.Invalidate();
				}
				base.ScreenEdge = value;
			}
		}

		/// <summary>
		/// Invoked before the sliver is closed and form disposed of
		/// </summary>
		public event EventHandler BeforeClose;

		/// <summary>
		/// Creates the parameters used to create the handle of the control
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp;
				cp = base.CreateParams;
				// Clearing this style bit keeps the window from showing the thin frame a
				// FixedToolWindow would otherwise get.
				cp.Style &= ~WindowsConstants.WS_BORDER;
				return cp;
			}
		}

		/// <summary>
		/// Gets the tool tip of this form
		/// </summary>
		public ToolTip ToolTip
		{
			get { return this.toolTip; }
		}

		/// <summary>
		/// Gets the teldera icon label
		/// </summary>
		public Label TelderaIconLabel
		{
			get { return this.telderaIconLabel; }
		}

		/// <summary>
		/// Gets the teldera text label
		/// </summary>
		public Label TelderaTextLabel
		{
			get { return this.telderaTextLabel; }
		}

		/// <summary>
		/// Gets the expand label
		/// </summary>
		public Label ExpandLabel
		{
			get { return this.expandLabel; }
		}

		/// <summary>
		/// Invokes <see cref = "BeforeClose" />
		/// </summary>
		/// <param name = "e">Data associated with the event</param>
		protected virtual void OnBeforeClose(EventArgs e)
		{
			ArgumentValidator.ValidateNotNull(e, "e");

			if (this.BeforeClose != null)
			{
				this.BeforeClose(this, e);
			}
		}

		/// <summary>
		/// Invokes when the form is closing
		/// </summary>
		/// <param name = "e">Event arguments</param>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);

			// BeforeClose is skipped when a FormClosing handler cancelled, so listeners run only
			// for a close that proceeds.
			if (!e.Cancel)
			{
				this.OnBeforeClose(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises the Paint event
		/// </summary>
		/// <param name="e">An System.Windows.Forms.PaintEventArgs that contains the event data</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// The background is painted after base.OnPaint, so it covers anything drawn by Paint
			// handlers. The border is drawn only when Width equals MINIMIZED_WIDTH, 28. Each of
			// the three pen arrays is indexed by the border pass from 0 to 2, so BORDER_SIZE must
			// not exceed their length of 3.
			base.OnPaint(e);

			// Fill backed first
			e.Graphics.FillRectangle(this.backgroundBrush, new Rectangle(0, 0, this.Width, this.Height));

			// Only draw the border when minimized
			if (this.Width == MINIMIZED_WIDTH)
			{
				// Draw border
				for (int inc = 0; inc < BORDER_SIZE; inc += 1)
				{
					// Top
					e.Graphics.DrawLine(this.topBorderPens[inc], 0, inc, this.Width - inc - 1, inc);
					// Bottom
					e.Graphics.DrawLine(this.bottomBorderPens[inc], 0, this.Height - inc - 1, this.Width - inc - 1, this.Height - inc - 1);

					// Only the Left and Right edges get a side line. The side line is drawn on the
					// edge facing away from the screen, offset inward by one pixel per pass.
					if (this.ScreenEdge == ApplicationBarEdge.Right)
					{
						// Side
						e.Graphics.DrawLine(this.sideBorderPens[inc], this.Width - inc - 1, inc, this.Width - inc - 1, this.Height - inc);
					}
					else if (this.ScreenEdge == ApplicationBarEdge.Left)
					{
						// Side
						e.Graphics.DrawLine(this.sideBorderPens[inc], inc, inc, inc, this.Height - inc);
					}
				}
			}
		}

		/// <summary>
		/// Forces an update on the bounds
		/// </summary>
		public void ForceUpdateBounds()
		{
			// Lets the base helper snap the current bounds to the chosen edge, then applies the
			// result.
			Rectangle r = this.Bounds;
			ApplicationBarForm.NormalizeApplicationBarBounds(this.Handle, ref r, this.ScreenEdge, this.IsFullScreen);
			this.Bounds = r;
		}

		/// <summary>
		/// Invoked when the size of the control has changed
		/// </summary>
		/// <param name="e">Data associated with the event</param>
		protected override void OnSizeChanged(EventArgs e)
		{
			// A height change rebuilds the gradients, because they span the full height. A
			// widening only invalidates the new strip. For example, going from 2 to 28 wide
			// dirties columns 2 to 27. A narrowing invalidates nothing here.
			base.OnSizeChanged(e);

			// If the height of the control is modified, recreate the gradients and
			// redraw the *entire* sliver.
			if (this.Height != this.lastSize.Height)
			{
				// Recreate the graphics
				this.CreateGradients();

				// Draw
				this.Invalidate();
			}

				// If the width has increased on the control, perform a partial update on the border
			else if (this.Width > this.lastSize.Width)
			{
				// Dirty the control with the old size as the starting point
				this.Invalidate(Rectangle.FromLTRB(this.lastSize.Width, 0, this.Width - 1, this.Height - 1));
			}

			// Update the size that we are tracking
			this.lastSize = this.Size;
		}

		/// <summary>
		/// Construct graphics
		/// </summary>
		private void CreateGradients()
		{
			// The rectangle is one pixel wide because only the vertical extent matters for a
			// vertical gradient. It must match the current Height, or the colours repeat or stop
			// short.
			Rectangle rc = new Rectangle(0, 0, 1, this.Height);
			this.backgroundBrush = new LinearGradientBrush(rc, Colors.Sidebar.Top, Colors.Sidebar.Bottom, LinearGradientMode.Vertical);
			// The middle side pen reuses the background brush, so it blends with the fill.
			this.sideBorderPens = new Pen[] {
                    new Pen(new LinearGradientBrush(rc, Colors.Sidebar.TopDark, Colors.Sidebar.BottomDark, LinearGradientMode.Vertical)),
                    new Pen(this.backgroundBrush),
                    new Pen(new LinearGradientBrush(rc, Colors.Sidebar.TopLight, Colors.Sidebar.BottomLight, LinearGradientMode.Vertical))
                };
		}

		/// <summary>
		/// Quickly initializes this sidebar form
		/// </summary>
		private void InitializeComponent()
		{
			this.telderaIconLabel = new Label();
			this.expandLabel = new Label();
			this.telderaTextLabel = new Label();
			this.SuspendLayout();
			// 
			// telderaIconLabel
			// 
			this.telderaIconLabel.BackColor = Color.Transparent;
			this.telderaIconLabel.Cursor = Cursors.Arrow;
			this.telderaIconLabel.Location = new System.Drawing.Point(4, 5);
			this.telderaIconLabel.Name = "telderaIconLabel";
			this.telderaIconLabel.Size = new System.Drawing.Size(20, 20);
			this.telderaIconLabel.TabIndex = 0;
			// 
			// expandLabel
			// 
			this.expandLabel.BackColor = Color.Transparent;
			this.expandLabel.Cursor = Cursors.Hand;
			this.expandLabel.ForeColor = Color.White;
			this.expandLabel.Location = new System.Drawing.Point(4, 35);
			this.expandLabel.Name = "expandLabel";
			this.expandLabel.Size = new System.Drawing.Size(25, 13);
			this.expandLabel.TabIndex = 1;
			// 
			// telderaText
			// 
			this.telderaTextLabel.BackColor = Color.Transparent;
			this.telderaTextLabel.Location = new System.Drawing.Point(4, 59);
			this.telderaTextLabel.Name = "telderaText";
			this.telderaTextLabel.Size = new System.Drawing.Size(20, 111);
			this.telderaTextLabel.TabIndex = 2;
			// 
			// SidebarSliverForm
			// 
			this.BackColor = Color.DimGray;
			this.ClientSize = new System.Drawing.Size(107, 359);
			this.ControlBox = false;
			this.Controls.Add(this.telderaTextLabel);
			this.Controls.Add(this.telderaIconLabel);
			this.Controls.Add(this.expandLabel);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "SidebarSliverForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.ResumeLayout(false);
		}
	}
}
