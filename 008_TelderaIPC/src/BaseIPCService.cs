namespace Teldera.IPC
{
    using System;
    using Teldera.Utility;

    /// <summary>
    /// Base class for all IPC Services.
    /// </summary>
    public abstract class BaseIPCService : MarshalByRefObject
    {
        #region Construction
        /// <summary>
        /// Protected constructor
        /// </summary>
        protected BaseIPCService()
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Overrides life
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            // null = infinite
            return null;
        }

        #endregion
    }
}
