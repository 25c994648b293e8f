/*
 * Keeps track of in-flight WebRequests so that one cancel signal aborts all of them. Calls
 * register with AddCallToSignal and unregister with RemoveCallFromSignal.
 */
using System;
using System.Net;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    public class CallAbortSignal : AsyncCancelSignal<WebRequest>
    {
        public CallAbortSignal()
        {
            this.CancelSignalled += delegate(object sender, EventArgs e)
            {
                // Each abort runs in its own try, so one failing request does not stop the rest
                // from being aborted.
                foreach (WebRequest req in base.CancelObjects)
                    try { req.Abort(); }
                    catch (Exception) { }
            };
        }

        internal bool AddCallToSignal(WebRequest req)
        {
            return base.AddCancelObject(req);
        }

        internal void RemoveCallFromSignal(WebRequest req)
        {
            base.RemoveCancelObject(req);
        }
    }
}
