/*
 * Adds no members to SharePointDocumentLibrary, so instances differ from the base only in their
 * runtime type.
 */
using System.Runtime.Serialization;

namespace Teldera.Plugin.DataSource.SharePoint.API {

    /// <summary>
    /// Document libray contained within a Sharepoint site
    /// </summary>
    [System.Serializable]
    public class SharePointFormLibrary : SharePointDocumentLibrary
    {
        public SharePointFormLibrary()
		{
        }

        /// <summary>
        /// Called when deserializing; hands all stored data to the base, as this class keeps no
        /// fields of its own.
        /// </summary>
        protected SharePointFormLibrary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
		{
        }
        
    }
}
