using System;
using Teldera.Utility;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Lets a data source word the drag-in tips shown over an empty item list, or hide them.
    /// </summary>
    public class RequestDragInTipsEventArgs : EventArgs
    {
        private readonly DragInTips dragInTips;

        public RequestDragInTipsEventArgs(DragInTips dragInTips)
        {
            ArgumentValidator.ValidateNotNull(dragInTips, "dragInTips");
            this.dragInTips = dragInTips;
        }

        /// <summary>
        /// The tips control a handler may write its own texts into.
        /// </summary>
        public DragInTips DragInTips
        {
            get { return this.dragInTips; }
        }

        /// <summary>
        /// Whether the tips are not to be shown at all.
        /// </summary>
        public bool ShouldHideDragInTips { get; set; }

        /// <summary>
        /// Whether a handler has written the tips itself, so the default texts are not used.
        /// </summary>
        public bool IsHandled { get; set; }

        /// <summary>
        /// Whether the drop target is a folder.
        /// </summary>
        public bool IsFolder { get; set; }
    }
}
