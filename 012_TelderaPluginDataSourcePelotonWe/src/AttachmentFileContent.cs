using System;
using System.IO;
using System.Threading;

using Teldera.Entities;
using Teldera.UI.Controls;
using Teldera.UI.DragDrop;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
    using log4net;

    /// <summary>
    /// A concrete implementation of the <see cref="FileContent"/> class for
    /// dynamically generating WellView attachment file content for opening
    /// "linked" attachment streams
    /// </summary>
    public class AttachmentFileContent : FileContent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentFileContent"/> 
        /// class.
        /// </summary>
        /// <param name="item">The specific WellView <see cref="Item"/> to generate 
        /// file content for.</param>
        /// <param name="connectionParameters">The WellView connection string 
        /// generator which provides the parameters used to connect to the
        /// WellView database</param>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> or
        /// <paramref name="connectionParameters"/> is a null reference.</exception>
        /// <exception cref="ArgumentException"><paramref name="item"/>.Id is a
        /// null reference or empty.</exception>
        public AttachmentFileContent(Item item,
                                     ConnectionParameters connectionParameters)
            : base(GetContentName(item), item.Date)
        {
            // Arguments to the base call are evaluated left to right, so GetContentName has
            // already rejected a null item before item.Date is read. That is why only item.Id is
            // checked here.
            ArgumentValidator.ValidateNotNullAndEmpty(item.Id, "item.Id");
            ArgumentValidator.ValidateNotNull(connectionParameters, "connectionParameters");

            this.attachmentId = item.Id;
            this.connectionParameters = connectionParameters;
        }

        /// <summary>
        /// Gets the file name (minus the extension) of the WellView attachment
        /// based on the specified <see cref="Item"/>.
        /// </summary>
        /// <param name="item">The <see cref="Item"/> to extract the
        /// file name information from.</param>
        /// <returns>The file name (minus the extension) of the WellView
        /// attachment based on the specified <see cref="Item"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is
        /// a null reference.</exception>
        private static string GetContentName(Item item)
        {
            ArgumentValidator.ValidateNotNull(item, "item");
            string contentName = item.Description;
            // This appends a tab and Info unless Description already ends with them. For example,
            // Description "Report" with Info "PDF" becomes "Report\tPDF", while "Report\tPDF"
            // stays unchanged. A null Info gives a lone tab; Description must be non-null.
            string info = "\t" + item.Info;

            if (!contentName.EndsWith(info))
            {
                contentName += info;
            }

            return contentName;
        }
        
        /// <summary>
        /// Writes the file content to the specified <paramref name="stream"/>.
        /// </summary>
        /// <param name="stream">The <see cref="Stream"/> to write the file
        /// content to.</param>
        /// <param name="progressWaitDialog">The <see cref="ProgressWaitDialog"/>
        /// used to notify the user of progress.</param>
        /// <returns>If successful, 0; otherwise, an error code.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/>
        /// is a null reference.</exception>
        /// <exception cref="InvalidOperationException">The method was called 
        /// when the object was in an invalid state.</exception>
        protected override uint WriteFileContent(Stream stream,
                                                 ProgressWaitDialog progressWaitDialog)
        {
            ProgressWaitDialog dialog = progressWaitDialog;
            // The value is posted with BeginInvoke so that it is set on the dialog's own thread
            // without waiting for it. progressWaitDialog must be non-null.
            dialog.BeginInvoke((ThreadStart)delegate
            {
                dialog.MaxProgressTime = 5000;
            });

            // The whole attachment is held in memory as one byte array before anything is written
            // to the stream.
            byte[] attachmentContent =
                WellViewDatabaseUtility.GetAttachmentContent(this.connectionParameters,
                                                             this.attachmentId);

            // Save the attachment content to the specified stream
            stream.Write(attachmentContent, 0, attachmentContent.Length);

            // Cancelled is checked only after the full fetch and write, so cancelling never
            // shortens the transfer. It only changes the result from 0 to a nonzero error code.
            return (this.Cancelled) ? 0x80004004u
                                    : 0u;
        }
        
        private readonly string attachmentId;
        private readonly ConnectionParameters connectionParameters;

        private static ILog logger = LogManager.GetLogger(typeof(AttachmentFileContent));
    }
}
