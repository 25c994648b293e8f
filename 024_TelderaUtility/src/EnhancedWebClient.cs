namespace Teldera.Utility {
    using System;
    using System.Net;

    /// <summary>
    ///     WebClient whose requests never time out on their own, so long uploads and downloads
    ///     run until they finish or are cancelled.
    /// </summary>
    public class EnhancedWebClient : WebClient {
        protected override WebRequest GetWebRequest(Uri address) {
            WebRequest request = base.GetWebRequest(address);
            if (request != null) request.Timeout = System.Threading.Timeout.Infinite;
            return request;
        }
    }
}
