namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     A mail message read by the message reader: the saved message file, its subject and
    ///     sender, and its attachments as (original name, saved file) pairs.
    /// </summary>
    [Serializable]
    public class MailItemInfo {

        public MailItemInfo() {
            Attachments = new List<KeyValuePair<string, string>>();
        }

        public string Filename { get; set; }

        public string Subject { get; set; }

        public string SenderEmailAddress { get; set; }

        public IEnumerable<KeyValuePair<string, string>> Attachments { get; set; }
    }
}
