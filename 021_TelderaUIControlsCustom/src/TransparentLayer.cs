using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// Represent a WinForm which shows semi transparent layer over it's parent.
	/// Used to block off certain controls.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "There is no easy indication when this form is done and can be disposed")]
	public class TransparentLayer : Form
	{
		#region Fields

		private Rectangle controlToHighLightBounds;
		#endregion

		#region Construction
		/// <summary>
		/// Creates a new instance of <see cref="TransparentLayer"/>.
		/// </summary>
		public TransparentLayer()
		{
			// Layout is suspended so the property changes below do not each trigger a layout pass.
			SuspendLayout();

			FormBorderStyle = FormBorderStyle.None;
			SizeGripStyle = SizeGripStyle.Hide;
			StartPosition = FormStartPosition.Manual;

			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			// Pixels painted magenta become fully transparent and let input through, which is how
			// the highlighted control stays visible and usable.
			TransparencyKey = Color.Magenta;
			Opacity = .5d;

			ResumeLayout(false);
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// Handles the paint event.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Punches the clear hole; bounds are in this form's client coordinates, equal to
			// controlToBlock's since the form sits exactly over it.
			e.Graphics.FillRectangle(Brushes.Magenta, controlToHighLightBounds);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Blocks off the parent form
		/// </summary>
		public void Show(Control controlToBlock, Control controlToHighlight)
		{
			ArgumentValidator.ValidateNotNull(controlToBlock, "controlToBlock");
			ArgumentValidator.ValidateNotNull(controlToHighlight, "controlToHighlight");

			var parent = controlToBlock.FindForm();

			// Screen position of controlToBlock; requires it to have a parent.
			Location = controlToBlock.Parent.PointToScreen(controlToBlock.Location);
			Size = controlToBlock.Size;
			// Converts the highlighted control's screen position into coordinates relative to
			// controlToBlock, which the layer's client area mirrors.
			var relativeLocation = controlToBlock.PointToClient(controlToHighlight.Parent.PointToScreen(controlToHighlight.Location));
			controlToHighLightBounds = new Rectangle(relativeLocation, controlToHighlight.Size);

			// Owning the form keeps the layer above it and minimises it with it.
			Owner = parent;
			Show();
		}
		#endregion
	}
}
