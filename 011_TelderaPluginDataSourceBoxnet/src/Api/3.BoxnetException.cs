/*
 * Root exception type for this namespace, deriving directly from System.Exception. The API, format
 * and transport exceptions here all inherit from it, so one catch clause handles each of them.
 */
using System;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Security;
using System.Runtime.Serialization;

namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    #region Exception class

    [Serializable()]
    public class BoxnetException : System.Exception
    {
        #region Constructors

        public BoxnetException(string message)
            : base(message)
        {
        }

        public BoxnetException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor that derived types chain their own serialization
        /// constructors to.
        /// </summary>
        protected BoxnetException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
    #endregion
}
