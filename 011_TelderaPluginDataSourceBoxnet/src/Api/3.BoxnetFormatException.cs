/*
 * Defines a serializable exception for badly formed data, deriving from BoxnetException. It adds
 * no members, and each constructor only forwards its arguments to the base.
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
    public class BoxnetFormatException : BoxnetException
    {
        #region Constructors

        /// <summary>
        /// Forwards only the message, so InnerException stays null.
        /// </summary>
        public BoxnetFormatException(string message)
            : base(message)
        {
        }

        public BoxnetFormatException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception during deserialization through the base chain.
        /// </summary>
        protected BoxnetFormatException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
    #endregion
}
