/*
 * Holds the data for one page in the page module: a key that identifies it in PageController, an
 * icon, a caption, an optional description used as the home list tooltip, and the control shown
 * while the page is active. PageController requires Key and ContentControl for every page, and
 * also Image and Caption for pages added with AddPage.
 */
using System.Windows.Forms;
using System.Drawing;
using Teldera.Utility;

namespace Teldera.UI.Controllers.PageModule
{
    public class Page
    {
        private string _key;
        private Image _icon;
        private string _caption;
        private string _description;
        private Control _contentControl;

        public Page()
        {
        }

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        public Image Image
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
            }
        }

        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                _caption = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Virtual so HomePage can return its own panel instead of the stored field.
        /// </summary>
        public virtual Control ContentControl
        {
            get
            {
                return _contentControl;
            }
            set
            {
                _contentControl = value;
            }
        }
    }
}
