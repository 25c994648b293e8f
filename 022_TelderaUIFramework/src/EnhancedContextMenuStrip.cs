using System.Windows.Forms;

namespace Teldera.UI.Framework
{
	/// <summary>
	/// Drop-down of the sidebar's menus that opens at a given screen position
	/// (<see cref="LeftPos"/>, <see cref="TopPos"/>) once one is set.
	/// </summary>
	public class EnhancedContextMenuStrip : ContextMenuStrip
	{
		private int leftPos;
		private int topPos;
		private bool hasPosition;

		public int LeftPos
		{
			get { return this.leftPos; }
			set { this.leftPos = value; this.hasPosition = true; }
		}

		public int TopPos
		{
			get { return this.topPos; }
			set { this.topPos = value; this.hasPosition = true; }
		}

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			if (this.hasPosition)
			{
				x = this.leftPos;
				y = this.topPos;
			}

			base.SetBoundsCore(x, y, width, height, specified);
		}
	}
}
