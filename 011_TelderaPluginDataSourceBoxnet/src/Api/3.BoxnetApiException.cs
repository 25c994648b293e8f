/*
 * Defines a serializable exception for errors reported by the API layer. It derives from
 * BoxnetException, so a catch of the base type also receives it. Its constructors only forward to
 * the base, and it adds one public string constant.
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
    public class BoxnetApiException : BoxnetException
    {
        #region members

        public const string E_FOLDER_ID = "e_folder_id";

        #endregion

        #region Constructors

        public BoxnetApiException(string message)
            : base(message)
        {
        }

        public BoxnetApiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Protected deserialization constructor that chains to the base one, so the runtime can
        /// rebuild the exception from SerializationInfo.
        /// </summary>
        protected BoxnetApiException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
    #endregion
}
