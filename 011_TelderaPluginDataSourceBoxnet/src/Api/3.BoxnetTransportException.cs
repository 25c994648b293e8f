/*
 * Represents failures talking to the remote server, with the underlying error kept as the inner
 * exception. IsInternalServerError and IsServerTimeoutError let callers classify the failure. Both
 * look only at the inner exception, recognising a WebException by exact message text or by its
 * HTTP or WebException status. An instance built from a message alone has no inner exception, so
 * both return false.
 */
using System;
using System.Xml.Serialization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Security;
using System.Runtime.Serialization;

namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    #region Exception class

    [Serializable()]
    public class BoxnetTransportException : BoxnetException
    {
        #region Members

        /// <summary>
        /// Compared verbatim with the inner message; if the wording differs, the HTTP status check
        /// below still applies.
        /// </summary>
        public const string INTERNAL_SERVER_ERROR_MESSAGE = "The remote server returned an error: (500) Internal Server Error.";
        /// <summary>
        /// Compared verbatim in IsServerTimeoutError; differing text falls back to the Timeout
        /// status check.
        /// </summary>
        public const string TIMEOUT_ERROR_MESSAGE = "The operation has timed out";
        #endregion

        #region Constructors

        public BoxnetTransportException(string message)
            : base(message)
        {
        }

        public BoxnetTransportException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected BoxnetTransportException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Return true if server returns an exception
        /// </summary>
        public bool IsInternalServerError()
        {
            // The type is matched by exact full name, so subclasses of WebException are not
            // recognised.
            if (this.InnerException != null && this.InnerException.GetType().FullName == typeof(WebException).FullName)
            {
                if (this.InnerException.Message == INTERNAL_SERVER_ERROR_MESSAGE)
                {
                    return true;
                }
                else
                {
                    HttpWebResponse temp;
                    // Response is null when no HTTP response arrived, hence the null check before
                    // reading StatusCode.
                    temp = (this.InnerException as WebException).Response as HttpWebResponse;
                    if (temp != null)
                    {
                        // Besides 500, responses of 404 or 502 also count; a WebException carrying
                        // a 502 response returns true.
                        if (temp.StatusCode == HttpStatusCode.InternalServerError || temp.StatusCode == HttpStatusCode.NotFound || temp.StatusCode == HttpStatusCode.BadGateway)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Return true if request got timed out (remote server did not respond within certain time).
        /// </summary>
        public bool IsServerTimeoutError()
        {
            if ((this.InnerException != null) && (this.InnerException.GetType().FullName == typeof(WebException).FullName) && 
                (this.InnerException.Message == TIMEOUT_ERROR_MESSAGE))
            {
                return true;
            }
            else if ((this.InnerException != null) && (this.InnerException.GetType().FullName == typeof(WebException).FullName) && 
                ((this.InnerException as WebException).Status == WebExceptionStatus.Timeout))
            {
                // Catches timeouts whose message differs from the constant by using the
                // WebException status instead.
                return true;
            }

            else
            {
                return false;
            }
        }
        #endregion
    }
    #endregion
}
