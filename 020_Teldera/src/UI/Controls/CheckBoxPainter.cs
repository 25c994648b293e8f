using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controls {
	/// <summary>
	/// Paints a flat check box whose check mark has a chosen colour (used by ColoredCheckBox and
	/// LightweightColoredCheckBox).
	/// </summary>
	public static class CheckBoxPainter {
		public static void PaintCheckBox(Graphics g, Rectangle rect, bool hot, CheckState state, Color checkMarkColor) {
			g.FillRectangle(hot ? Brushes.AliceBlue : Brushes.White, rect);
			using(Pen border = new Pen(hot ? SystemColors.HotTrack : SystemColors.ControlDark)) {
				// DrawRectangle covers one pixel more than its width and height, so 1 is taken off
				// to keep the border inside rect.
				g.DrawRectangle(border, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
			}

			if(state == CheckState.Checked) {
				using(Pen pen = new Pen(checkMarkColor, 2)) {
					// A tick inset by 3 pixels. Example: a 13×13 rect at the origin gives (3, 6),
					// (5, 9), (10, 3).
					g.DrawLines(pen, new[] {
						new Point(rect.X + 3, rect.Y + rect.Height / 2),
						new Point(rect.X + rect.Width / 2 - 1, rect.Bottom - 4),
						new Point(rect.Right - 3, rect.Y + 3)
					});
				}
			} else if(state == CheckState.Indeterminate) {
				using(Brush brush = new SolidBrush(checkMarkColor)) {
					// Indeterminate is a filled square inset by 3 pixels; Unchecked draws only the
					// box.
					g.FillRectangle(brush, rect.X + 3, rect.Y + 3, rect.Width - 6, rect.Height - 6);
				}
			}
		}
	}
}
