using System;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Represents the argument provided when an <see cref="EventHandler.ClosingHandler"/> handler
    /// is called.
    /// </summary>
    public class ApplicationClosingEventArgs : EventArgs
    {
        private bool intercepted;
        private bool cancelled;

        /// <summary>
        /// Initializes a new instance of <see cref="ApplicationClosingEventArgs"/>
        /// </summary>
        public ApplicationClosingEventArgs()
        {
        }

        /// <summary>
        /// Declares whether an <see cref="EventHandler.ClosingHandler"/> handler actually
        /// handled the <see cref="EventHandler.ClosingHandler"/> event.
        /// </summary>
        public bool Intercept
        {
            get { return this.intercepted; }
            set { this.intercepted = value; }
        }

        /// <summary>
        /// Declares whether an <see cref="EventHandler.ClosingHandler"/> handler canceled the
        /// application closing event.
        /// </summary>
        public bool Cancel
        {
            get { return this.cancelled; }
            set { this.cancelled = value; }
        }
    }
}
