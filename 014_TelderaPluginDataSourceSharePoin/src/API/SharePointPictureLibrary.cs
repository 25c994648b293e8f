/*
 * Subclasses SharePointDocumentLibrary without new state or behavior, so picture libraries are
 * told apart by type alone.
 */
using System.Runtime.Serialization;

namespace Teldera.Plugin.DataSource.SharePoint.API {

    /// <summary>
    /// Document libray contained within a Sharepoint site
    /// </summary>
    [System.Serializable]
    public class SharePointPictureLibrary : SharePointDocumentLibrary
    {
        public SharePointPictureLibrary()
		{
        }

        /// <summary>
        /// Deserialization constructor; the base constructor restores everything, since this class
        /// declares no fields to read.
        /// </summary>
        protected SharePointPictureLibrary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
		{
        }
        
    }
}
