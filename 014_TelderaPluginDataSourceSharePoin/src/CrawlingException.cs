namespace Teldera.Plugin.DataSource.SharePoint
{
    using System;

    /// <summary>
    /// Indicates an exception has occured whilst crawling (querying & indexing) SharePoint data.
    /// </summary>
    [Serializable]
    public class CrawlingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the CrawlingException class. 
        /// </summary>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        public CrawlingException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the CrawlingException class. 
        /// </summary>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// <param name="cause">
        /// The exception that is the cause of the current exception. 
        /// If the innerException parameter is not a null reference, the current exception is raised 
        /// in a catch block that handles the inner exception.
        /// </param>
        public CrawlingException(string message, Exception cause) : base(message, cause) { }
    }
}
