namespace Teldera.Utility {
    using System.Net;

    /// <summary>
    ///     The web client the plug-ins upload and download with (a plain WebClient).
    /// </summary>
    public class EnhancedWebClient : WebClient {
    }
}
