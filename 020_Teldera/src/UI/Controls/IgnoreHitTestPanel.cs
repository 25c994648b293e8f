using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.UI.Controls
{
    /// <summary>Represents a panel. This panel will have no effect on ToolTips, and will not raise Tag events.</summary>
    public class IgnoreHitTestPanel : Panel
    {
        /// <summary>Creates a new UI::Controls::IgnoreHitTestPanel object.</summary>
        public IgnoreHitTestPanel()
        {
        }


        /// <summary>Processes Windows messages.</summary>
        protected override void WndProc(ref Message message)
        {
            // The base runs first and its result is then replaced: returning HTTRANSPARENT (-1)
            // hands mouse hit-testing to the window beneath, which gets the mouse and tooltip
            // handling instead.
            base.WndProc(ref message);
            
            if (message.Msg == WindowsConstants.WM_NCHITTEST)
                message.Result = new System.IntPtr(-1);
        }
    }
}
