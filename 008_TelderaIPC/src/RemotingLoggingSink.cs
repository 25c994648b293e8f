namespace Teldera.IPC
{
    using System.Collections.Generic;
    using System.Runtime.Remoting.Messaging;
    using log4net;
    using log4net.Appender;
    using log4net.Core;

    /// <summary>
    /// Accepts log4net log events from another process.
    /// </summary>
    public class RemotingLoggingSink : BaseIPCService, RemotingAppender.IRemoteLoggingSink
    {
        #region Variables

        /// <summary> List of configured log4net appenders. </summary>
        private static readonly IList<IAppender> appenders = new List<IAppender>();
        private static readonly object lockObject = new object();

        #endregion

        #region Methods
        /// <summary>
        /// Logs the given log4net events.
        /// </summary>
        /// <param name="events">The events to log.</param>
        [OneWay]
        public void LogEvents(LoggingEvent[] events)
        {
            // OneWay callers do not wait, and exceptions thrown here never reach them.
            LoadAppenders();
            foreach (LoggingEvent loggingEvent in events) {
                foreach (IAppender appender in appenders) {
                    appender.DoAppend(loggingEvent);
                }
            }
        }

        /// <summary>
        /// Load the appenders configured in log4net on first run
        /// </summary>
        private static void LoadAppenders()
        {
            // The outer check skips the lock once loaded. The list is captured once, so appenders
            // configured later are never used, and with none configured every call repeats the
            // scan.
            if ( appenders.Count == 0 ) {
                lock (lockObject) {
                    if ( appenders.Count == 0 ) {
                        foreach (var repository in LogManager.GetAllRepositories()) {
                            foreach (IAppender appender in repository.GetAppenders()) {
                                appenders.Add(appender);
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
