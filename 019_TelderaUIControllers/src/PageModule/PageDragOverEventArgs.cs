/*
 * Pairs a target key with the raw drag event for PageDragOver. The key is an item's page key, or
 * the home page's own Key when the cursor is over empty list space, and subscribers may set the
 * shared Effect.
 */
using System;
using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.UI.Controllers.PageModule
{
    public class PageDragOverEventArgs : EventArgs
    {
        private readonly DragEventArgs _dragEventAgs;
        private readonly string _pageKey;

        public PageDragOverEventArgs(string pageKey, DragEventArgs dragEventArgs)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(pageKey, "pageKey");
            ArgumentValidator.ValidateNotNull(dragEventArgs, "dragEventAgs");
            _pageKey = pageKey;
            _dragEventAgs = dragEventArgs;
        }

        public DragEventArgs DragEventArgs
        {
            get
            {
                return _dragEventAgs;
            }
        }

        public string PageKey
        {
            get
            {
                return _pageKey;
            }
        }
    }
}
