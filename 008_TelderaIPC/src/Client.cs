namespace Teldera.IPC
{
    using System.IO;
    using Microsoft.Win32.SafeHandles;

    #region Structures

    /// <summary>
    /// Structure aggregating client pipe information.
    /// </summary>
    public class Client
    {
        #region properties:

        /// <summary>Client's pipe handle</summary>
        public SafeFileHandle Handle
        {
            get;
            set;
        }

        /// <summary>Client's pipe stream</summary>
        public FileStream ClientStream
        {
            // Stays null until this client's reader thread wraps Handle in a stream, and
            // SendMessage needs it set.
            get;
            set;
        }

        #endregion
    }

    #endregion

}
