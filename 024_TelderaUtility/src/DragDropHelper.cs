namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Tells what was dropped (files, Outlook e-mails or Outlook attachments) and turns the
    /// drop into file paths or saved attachments.
    /// </summary>
    public static class DragDropHelper {
        private const string FILE_GROUP_DESCRIPTOR = "FileGroupDescriptor";
        private const string FILE_GROUP_DESCRIPTOR_W = "FileGroupDescriptorW";
        private const string FILE_CONTENTS = "FileContents";
        private const string OUTLOOK_MESSAGES = "RenPrivateMessages";


        public static bool IsFileDrop(this IDataObject data) {
            return data != null && data.GetDataPresent(DataFormats.FileDrop);
        }

        public static string[] ConvertFileDrop(this IDataObject data) {
            ArgumentValidator.ValidateNotNull(data, "data");
            return (data.GetData(DataFormats.FileDrop) as string[]) ?? new string[0];
        }

        /// <summary>Mails dragged from an Outlook folder (read through the Outlook accessor).</summary>
        public static bool IsOutlookEmailDrop(this IDataObject data) {
            return data != null && data.GetDataPresent(OUTLOOK_MESSAGES);
        }

        /// <summary>Attachments dragged from an open Outlook mail: named files without paths.</summary>
        public static bool IsOutlookAttachmentDrop(this IDataObject data) {
            return data != null && !IsOutlookEmailDrop(data) && data.GetDataPresent(FILE_CONTENTS)
                && (data.GetDataPresent(FILE_GROUP_DESCRIPTOR_W) || data.GetDataPresent(FILE_GROUP_DESCRIPTOR));
        }

        /// <summary>
        /// Saves the dropped attachments into a temporary folder; null when the drop holds none.
        /// </summary>
        public static IList<MailAttachment> ConvertOutlookAttachmentDrop(this IDataObject data) {
            if (!IsOutlookAttachmentDrop(data)) {
                return null;
            }

            IList<string> names = ReadFileNames(data);
            MemoryStream contents = data.GetData(FILE_CONTENTS) as MemoryStream;
            if (names.Count == 0 || contents == null) {
                return null;
            }

            // the clipboard format hands out the contents of the first file only
            string path = FileUtility.GetTempFileName(names[0]);
            FileUtility.SaveToFile(path, contents.ToArray());
            return new List<MailAttachment> { new MailAttachment(null, null, path, names[0]) };
        }

        private static IList<string> ReadFileNames(IDataObject data) {
            List<string> names = new List<string>();
            bool unicode = data.GetDataPresent(FILE_GROUP_DESCRIPTOR_W);
            MemoryStream stream = data.GetData(unicode ? FILE_GROUP_DESCRIPTOR_W : FILE_GROUP_DESCRIPTOR) as MemoryStream;
            if (stream == null) {
                return names;
            }

            byte[] bytes = stream.ToArray();
            int nameBytes = unicode ? 520 : 260;
            int size = 72 + nameBytes;
            int count = bytes.Length >= 4 ? BitConverter.ToInt32(bytes, 0) : 0;
            for (int i = 0; i < count && 4 + (i + 1) * size <= bytes.Length; i++) {
                int offset = 4 + i * size + 72;
                string name = unicode ? Encoding.Unicode.GetString(bytes, offset, nameBytes) : Encoding.Default.GetString(bytes, offset, nameBytes);
                names.Add(name.Substring(0, Math.Max(0, name.IndexOf('\0') >= 0 ? name.IndexOf('\0') : name.Length)));
            }
            return names;
        }
    }
}
