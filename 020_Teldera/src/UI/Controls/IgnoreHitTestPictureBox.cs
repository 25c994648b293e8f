using System.Windows.Forms;
using Teldera.Utility;


namespace Teldera.UI.Controls
{
    /// <summary>Represents a picture. This picture will have no effect on ToolTips, and will not raise Tag events.</summary>
    public class IgnoreHitTestPictureBox : PictureBox
    {
        /// <summary>Creates a new UI::Controls::IgnoreHitTestPictureBox object.</summary>
        public IgnoreHitTestPictureBox()
        {
        }


        /// <summary>Processes Windows messages.</summary>
        protected override void WndProc(ref Message message)
        {
            // The base runs first and its result is then replaced: HTTRANSPARENT (-1) sends mouse
            // hit-testing to the window underneath, so that window receives clicks and tooltips.
            base.WndProc(ref message);
            
            if (message.Msg == WindowsConstants.WM_NCHITTEST)
                message.Result = new System.IntPtr(-1);
        }
    }
}
