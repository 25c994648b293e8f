using log4net;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// A data source tells the refresh controller that it starts or stops re-reading its items
    /// (the Box.net page does, around its crawls); the sidebar shows no state for it, so it is logged.
    /// </summary>
    public static class RefreshControllerNotifications
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RefreshController));

        public static void NotifyRefreshStarted(this RefreshController controller, string source, string message)
        {
            Log.DebugFormat("{0}: {1}", source, message);
        }

        public static void NotifyRefreshStopped(this RefreshController controller, string source)
        {
            Log.DebugFormat("{0}: refresh stopped", source);
        }
    }
}
