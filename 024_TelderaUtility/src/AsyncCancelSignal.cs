namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     Cancel signal shared between threads: objects that may be cancelled are registered while
    ///     they run, and signalling raises CancelSignalled once, with the objects still registered.
    /// </summary>
    public class AsyncCancelSignal<T> {
        private readonly object m_Lock = new object();
        private readonly List<T> m_CancelObjects = new List<T>();
        private bool m_Signalled;

        public event EventHandler CancelSignalled;

        public bool Signalled {
            get { lock (m_Lock) return m_Signalled; }
        }

        /// <summary>A copy of the registered objects.</summary>
        protected IList<T> CancelObjects {
            get { lock (m_Lock) return new List<T>(m_CancelObjects); }
        }

        /// <summary>Registers the object; returns true when the cancel was already signalled.</summary>
        protected bool AddCancelObject(T cancelObject) {
            lock (m_Lock) {
                m_CancelObjects.Add(cancelObject);
                return m_Signalled;
            }
        }

        protected void RemoveCancelObject(T cancelObject) {
            lock (m_Lock) m_CancelObjects.Remove(cancelObject);
        }

        public void SignalCancel() {
            lock (m_Lock) {
                if (m_Signalled) return;
                m_Signalled = true;
            }
            EventHandler handler = CancelSignalled;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
