/*
 * Draws tabs in a flat style on top of the rounded-tab provider it extends. It sets a 10-pixel
 * corner radius, white text and transparent borders, traces each tab's outline as three sides with
 * two rounded corners, and picks fill brushes from the tab's state. Selected tabs and their page
 * get the system window color, the hot-tracked tab gets a fixed color, and other tabs stay
 * transparent. The close button is drawn only while _ShowTabCloser is set, and this constructor
 * turns it off.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace System.Windows.Forms
{
    // Visual Studio 2010 Tab Style provider.
    [ToolboxItem(false)]
    public class TabStyleVS2010Provider : TabStyleRoundedProvider
    {
        /// <summary>
        /// These values overwrite the defaults set by the base constructor, which runs first. With
        /// _ShowTabCloser false, DrawTabCloser draws nothing unless the flag is set again later.
        /// </summary>
        public TabStyleVS2010Provider(CustomTabControl tabControl)
            : base(tabControl)
        {
            _Radius = 10;
            _ShowTabCloser = false;
            _CloserColorActive = Color.Black;
            _CloserColor = Color.FromArgb(117, 99, 61);
            _TextColor = Color.White;
            _TextColorDisabled = Color.WhiteSmoke;
            _BorderColor = Color.Transparent;
            _BorderColorHot = Color.Transparent;
            Padding = new Point(6, 5);
        }

        /// <summary>
        /// Adds an open outline to the path: the side that faces the page is left out, and the two
        /// far corners are rounded with _Radius. For Top with radius 10 and bounds (0,0,80,24), it
        /// adds a line from (0,24) to (0,10), an arc in box (0,0,20,20) from 180 to 270 degrees, a
        /// line from (10,0) to (70,0), an arc in box (60,0,20,20) from 270 to 360 degrees, and a
        /// line from (80,10) to (80,24).
        /// </summary>
        public override void AddTabBorder(GraphicsPath path, Rectangle tabBounds)
        {
            switch (_TabControl.Alignment)
            {
                case TabAlignment.Top:
                    path.AddLine(tabBounds.X, tabBounds.Bottom, tabBounds.X, tabBounds.Y + _Radius); // left border
                    path.AddArc(tabBounds.X, tabBounds.Y, _Radius * 2, _Radius * 2, 180, 90); // topleft corner  
                    path.AddLine(tabBounds.X + _Radius, tabBounds.Y, tabBounds.Right - _Radius, tabBounds.Y); // top border
                    path.AddArc(tabBounds.Right - (_Radius * 2), tabBounds.Y, _Radius * 2, _Radius * 2, 270, 90); // topright corner
                    path.AddLine(tabBounds.Right, tabBounds.Y + _Radius, tabBounds.Right, tabBounds.Bottom); // right border
                    break;
                case TabAlignment.Bottom:
                    // The segments run clockwise from the top-right, so each one starts where the
                    // previous one ended and the path stays a single connected figure.
                    path.AddLine(tabBounds.Right, tabBounds.Y, tabBounds.Right, tabBounds.Bottom - _Radius); // right border
                    path.AddArc(tabBounds.Right - (_Radius * 2), tabBounds.Bottom - (_Radius * 2), _Radius * 2, _Radius * 2, 0, 90); // bottomright corner
                    path.AddLine(tabBounds.Right - _Radius, tabBounds.Bottom, tabBounds.X + _Radius, tabBounds.Bottom); // bottom border
                    path.AddArc(tabBounds.X, tabBounds.Bottom - (_Radius * 2), _Radius * 2, _Radius * 2, 90, 90); // bottomleft corner
                    path.AddLine(tabBounds.X, tabBounds.Bottom - _Radius, tabBounds.X, tabBounds.Y); // left border
                    break;
                case TabAlignment.Left:
                    // The right side touches the page, so the outline starts and ends there and
                    // rounds only the two left corners.
                    path.AddLine(tabBounds.Right, tabBounds.Bottom, tabBounds.X + _Radius, tabBounds.Bottom); // bottom border
                    path.AddArc(tabBounds.X, tabBounds.Bottom - (_Radius * 2), _Radius * 2, _Radius * 2, 90, 90); // bottomleft corner
                    path.AddLine(tabBounds.X, tabBounds.Bottom - _Radius, tabBounds.X, tabBounds.Y + _Radius); // left border
                    path.AddArc(tabBounds.X, tabBounds.Y, _Radius * 2, _Radius * 2, 180, 90); // topleft corner  
                    path.AddLine(tabBounds.X + _Radius, tabBounds.Y, tabBounds.Right, tabBounds.Y); // top border
                    break;
                case TabAlignment.Right:
                    path.AddLine(tabBounds.X, tabBounds.Y, tabBounds.Right - _Radius, tabBounds.Y); // top border
                    path.AddArc(tabBounds.Right - (_Radius * 2), tabBounds.Y, _Radius * 2, _Radius * 2, 270, 90); // topright corner
                    path.AddLine(tabBounds.Right, tabBounds.Y + _Radius, tabBounds.Right, tabBounds.Bottom - _Radius); // right border
                    path.AddArc(tabBounds.Right - (_Radius * 2), tabBounds.Bottom - (_Radius * 2), _Radius * 2, _Radius * 2, 0, 90); // bottomright corner
                    path.AddLine(tabBounds.Right - _Radius, tabBounds.Bottom, tabBounds.X, tabBounds.Bottom); // bottom border
                    break;
            }
        }

        /// <summary>
        /// The branches are tested in order, so a selected tab gets the window color even when its
        /// page is disabled. Disabled tabs and tabs that are neither selected nor hot-tracked keep
        /// Transparent. In every branch start equals end, so the gradient gives a uniform fill.
        /// </summary>
        protected override Brush GetTabBackgroundBrush(int index)
        {
            LinearGradientBrush fillBrush = null;

            // Capture before/after colors
            Color start = Color.Transparent;
            Color end = Color.Transparent;
           
            // Selected
            if (_TabControl.SelectedIndex == index)
            {
                start = SystemColors.Window;
                end = SystemColors.Window;
            }
            else if (!_TabControl.TabPages[index].Enabled)
            {
                // Disabled
                end = start;
            }
            else if (HotTrack && index == _TabControl.ActiveIndex)
            {
                // Hover
                start = Color.FromArgb(108, 116, 118);
                end = start;
            }

            // Get tab rectangle
            Rectangle tabBounds = GetTabRect(index);

            // Get fill gradient depending on tab alignment            
            tabBounds.Inflate(3, 3);
            // The brush rectangle is grown beyond the tab so the fill covers the outline and its
            // edge pixels. For example, (10,0,80,20) becomes (7,-3,86,26) after Inflate, then
            // (6,-4,86,26) after the shift.
            tabBounds.X -= 1;
            tabBounds.Y -= 1;

            switch (_TabControl.Alignment)
            {
                case TabAlignment.Top:
                    // The color order and gradient direction are flipped per alignment so that the
                    // end color always lies on the side toward the page.
                    fillBrush = new LinearGradientBrush(tabBounds, end, start, LinearGradientMode.Vertical);
                    break;
                case TabAlignment.Bottom:
                    fillBrush = new LinearGradientBrush(tabBounds, start, end, LinearGradientMode.Vertical);
                    break;
                case TabAlignment.Left:
                    fillBrush = new LinearGradientBrush(tabBounds, end, start, LinearGradientMode.Horizontal);
                    break;
                case TabAlignment.Right:
                    fillBrush = new LinearGradientBrush(tabBounds, start, end, LinearGradientMode.Horizontal);
                    break;
            }
            // A LinearGradientBrush is always created, because the four cases cover every
            // TabAlignment value. The returned brush is new on each call, and the caller takes
            // ownership of it.
            fillBrush.Blend = CreateBlend(); // Add Blend
           
            return fillBrush;            
        }

        /// <summary>
        /// The factors rise from 0 to 0.5 over the first half, then jump to full strength at
        /// position 0.51 and hold there, which gives a sharp step just past the middle of the
        /// gradient.
        /// </summary>
        private static Blend CreateBlend()
        {
            // Create blend for fill gradient
            float[] factors = { 0f, 0.5f, 1.0f, 1.0f };
            float[] positions = { 0f, 0.5f, 0.51f, 1.0f };
            Blend fillBlend = new Blend();
            fillBlend.Factors = factors;
            fillBlend.Positions = positions;
            return fillBlend;
        }

        /// <summary>
        /// Only the selected page gets a visible color; the disabled and hot-tracked branches still
        /// set Transparent. A new SolidBrush is returned on each call.
        /// </summary>
        public override Brush GetPageBackgroundBrush(int index)
        {
            // Capture before/after colors
            Color start = Color.Transparent;

            // Selected
            if (_TabControl.SelectedIndex == index)
            {
                start = SystemColors.Window;
            }
            else if (!_TabControl.TabPages[index].Enabled)
            {
                // Disabled
                start = Color.Transparent;
            }
            else if (_HotTrack && index == _TabControl.ActiveIndex)
            {
                // Hover
                start = Color.Transparent;
            }

            return new SolidBrush(start);
        }

        /// <summary>
        /// There are three cases. If the mouse is over the closer, it gets a filled, outlined
        /// backdrop plus a cross in the active color. Otherwise the selected tab shows the cross in
        /// _CloserColor, and the tab at ActiveIndex shows it in a fixed color. Any other tab gets
        /// no closer.
        /// </summary>
        protected override void DrawTabCloser(int index, Graphics graphics)
        {
            if (_ShowTabCloser)
            {
                Rectangle closerRect = _TabControl.GetTabCloserRect(index);

                // Anti-aliasing stays set on the passed Graphics after this method returns.
                graphics.SmoothingMode = SmoothingMode.AntiAlias;

                // The mouse-over test comes first, so a hovered closer on the selected tab gets
                // the highlighted style rather than the plain one.
                if (closerRect.Contains(_TabControl.MousePosition))
                {
                    // The backdrop is filled before the cross is drawn, so the cross stays visible
                    // on top of it.
                    using (GraphicsPath closerBackPath = GetCloserStandAlonePath(closerRect))
                    {
                        graphics.FillPath(Brushes.White, closerBackPath);
                        using (Pen p = new Pen(Color.FromArgb(229, 195, 101)))
                        {
                            graphics.DrawPath(p, closerBackPath);
                        }
                    }
                    using (GraphicsPath p = GetCloserPath(closerRect))
                    {
                        using (Pen closerPen = new Pen(this._CloserColorActive))
                        {
                            // Each cross pen is 2 pixels wide.
                            closerPen.Width = 2;
                            graphics.DrawPath(closerPen, p);
                        }
                    }
                }
                else
                {
                    if (index == _TabControl.SelectedIndex)
                    {
                        using (GraphicsPath p = GetCloserPath(closerRect))
                        {
                            using (Pen closerPen = new Pen(this._CloserColor))
                            {
                                closerPen.Width = 2;
                                graphics.DrawPath(closerPen, p);
                            }
                        }
                    }
                    else if (index == _TabControl.ActiveIndex)
                    {
                        //when the mouse is over the control but not hovering over the closer
                        using (GraphicsPath p = GetCloserPath(closerRect))
                        {
                            using (Pen closerPen = new Pen(Color.FromArgb(155, 167, 183)))
                            {
                                closerPen.Width = 2;
                                graphics.DrawPath(closerPen, p);
                            }
                        }
                    }
                }
			}
        }

        /// <summary>
        /// Builds a square that reaches 2 pixels beyond the closer on each side. Each pair of sides
        /// is joined by a one-pixel diagonal, because every line begins where the previous one
        /// stopped short. For closer (100,10,8,8), the lines run (99,8)-(109,8), (110,9)-(110,19),
        /// (109,20)-(99,20) and (98,19)-(98,9).
        /// </summary>
        private static GraphicsPath GetCloserStandAlonePath(Rectangle closerRect)
        {
            GraphicsPath p = new GraphicsPath();
            p.AddLine(closerRect.X - 1, closerRect.Y - 2, closerRect.Right + 1, closerRect.Y - 2);
            p.AddLine(closerRect.Right + 2, closerRect.Y - 1, closerRect.Right + 2, closerRect.Bottom + 1);
            p.AddLine(closerRect.Right + 1, closerRect.Bottom + 2, closerRect.X - 1, closerRect.Bottom + 2);
            p.AddLine(closerRect.X - 2, closerRect.Bottom + 1, closerRect.X - 2, closerRect.Y - 1);
            // Closing the figure adds the last diagonal, from (98,9) back to (99,8), so the
            // backdrop can be filled and drawn as one shape. The caller disposes the returned
            // path.
            p.CloseFigure();
            return p;
        }
    }

}
