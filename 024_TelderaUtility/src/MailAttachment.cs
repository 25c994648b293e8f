namespace Teldera.Utility {
    using System;

    /// <summary>
    ///     An attachment of a mail message, saved to a file.
    /// </summary>
    [Serializable]
    public class MailAttachment {

        public MailAttachment(string emailSubject, string emailSender, string actualFilename, string originalName) {
            EmailSubject = emailSubject;
            EmailSender = emailSender;
            ActualFilename = actualFilename;
            OriginalName = originalName;
        }

        public string EmailSubject { get; private set; }

        public string EmailSender { get; private set; }

        /// <summary>
        ///     The file the attachment was saved to.
        /// </summary>
        public string ActualFilename { get; private set; }

        /// <summary>
        ///     The attachment's name in the message.
        /// </summary>
        public string OriginalName { get; private set; }
    }
}
