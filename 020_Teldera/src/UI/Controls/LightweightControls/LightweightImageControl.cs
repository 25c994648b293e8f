using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Lightweight control showing an image centred in its bounds.
    /// </summary>
    public class LightweightImageControl : BaseLightweightControl
    {
        private Image _image;

        public Image Image
        {
            get { return _image; }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    Refresh();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (_image != null)
            {
                int width = System.Math.Min(_image.Width, Width);
                int height = System.Math.Min(_image.Height, Height);
                e.Graphics.DrawImage(_image, Left + (Width - width) / 2, Top + (Height - height) / 2, width, height);
            }
        }
    }
}
