namespace Teldera.Utility {
    using System;
    using System.Threading;

    /// <summary>
    ///     Monitor locks as disposable objects, for using blocks.
    /// </summary>
    public static class LockingUtility {

        /// <summary>
        ///     Enters the monitor of <paramref name="syncRoot"/>; disposing the result exits it.
        /// </summary>
        public static IDisposable CreateLock(object syncRoot) {
            ArgumentValidator.ValidateNotNull(syncRoot, "syncRoot");
            Monitor.Enter(syncRoot);
            return new MonitorLock(syncRoot);
        }

        private sealed class MonitorLock : IDisposable {
            private object syncRoot;

            public MonitorLock(object syncRoot) {
                this.syncRoot = syncRoot;
            }

            public void Dispose() {
                object root = Interlocked.Exchange(ref syncRoot, null);
                if (root != null) {
                    Monitor.Exit(root);
                }
            }
        }
    }
}
