/*
 * Carries the key of the clicked page item together with the originating mouse event, both checked
 * at construction; HomePage takes the key from the list item's Name, which PageController sets to
 * the page key.
 */
using System;
using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.UI.Controllers.PageModule
{
    public class PageClickedEventArgs : EventArgs
    {
        private readonly string _pageKey;
        private readonly MouseEventArgs _mouseEventArgs;

        public PageClickedEventArgs(string pageKey, MouseEventArgs mouseEventArgs)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(pageKey, "pageKey");
            ArgumentValidator.ValidateNotNull(mouseEventArgs,"mouseEventArgs");
            _pageKey = pageKey;
            _mouseEventArgs = mouseEventArgs;
        }
        
        public string PageKey
        {
            get
            {
                return _pageKey;
            }
        }
        public MouseEventArgs MouseEventArgs
        {
            get
            {
                return _mouseEventArgs;
            }
        }
    }
}
