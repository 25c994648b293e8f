namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using ComTypes = System.Runtime.InteropServices.ComTypes;

    /// <summary>
    ///     Reads what was dropped: files from the shell, mails and attachments from Outlook.
    ///     Callable as static helpers or as extension methods of IDataObject.
    /// </summary>
    public static class DragDropHelper {
        private const string OUTLOOK_MESSAGES_FORMAT = "RenPrivateMessages";
        private const string FILE_GROUP_DESCRIPTOR_W = "FileGroupDescriptorW";
        private const string FILE_GROUP_DESCRIPTOR = "FileGroupDescriptor";
        private const string FILE_CONTENTS = "FileContents";

        public static bool IsFileDrop(this IDataObject dataObject) {
            return dataObject != null && dataObject.GetDataPresent(DataFormats.FileDrop);
        }

        public static string[] ConvertFileDrop(this IDataObject dataObject) {
            return IsFileDrop(dataObject) ? (string[])dataObject.GetData(DataFormats.FileDrop) : new string[0];
        }

        public static bool IsOutlookEmailDrop(this IDataObject dataObject) {
            return dataObject != null && dataObject.GetDataPresent(OUTLOOK_MESSAGES_FORMAT);
        }

        public static bool IsOutlookAttachmentDrop(this IDataObject dataObject) {
            return dataObject != null && !IsOutlookEmailDrop(dataObject) &&
                   (dataObject.GetDataPresent(FILE_GROUP_DESCRIPTOR_W) || dataObject.GetDataPresent(FILE_GROUP_DESCRIPTOR)) &&
                   dataObject.GetDataPresent(FILE_CONTENTS);
        }

        /// <summary>
        ///     Saves each dropped attachment into a new temporary folder; null when the drop holds no
        ///     attachments.
        /// </summary>
        public static IList<MailAttachment> ConvertOutlookAttachmentDrop(this IDataObject dataObject) {
            if (!IsOutlookAttachmentDrop(dataObject)) {
                return null;
            }

            string[] names = ReadFileNames(dataObject);
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);

            var attachments = new List<MailAttachment>();
            for (int i = 0; i < names.Length; i++) {
                byte[] content = ReadFileContents(dataObject, i);
                if (content == null) {
                    continue;
                }
                string path = Path.Combine(folder, Path.GetFileName(names[i]));
                File.WriteAllBytes(path, content);
                attachments.Add(new MailAttachment(string.Empty, string.Empty, path, names[i]));
            }
            return attachments;
        }

        /// <summary>
        ///     FILEGROUPDESCRIPTOR: a count, then one 592-byte (wide) or 332-byte (ANSI) FILEDESCRIPTOR
        ///     each, whose name starts 72 bytes in.
        /// </summary>
        private static string[] ReadFileNames(IDataObject dataObject) {
            bool wide = dataObject.GetDataPresent(FILE_GROUP_DESCRIPTOR_W);
            var stream = (Stream)dataObject.GetData(wide ? FILE_GROUP_DESCRIPTOR_W : FILE_GROUP_DESCRIPTOR);
            var bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);

            int count = BitConverter.ToInt32(bytes, 0);
            int size = wide ? 592 : 332;
            int nameLength = wide ? 520 : 260;
            Encoding encoding = wide ? Encoding.Unicode : Encoding.Default;
            var names = new string[count];
            for (int i = 0; i < count; i++) {
                string name = encoding.GetString(bytes, 4 + i * size + 72, nameLength);
                int end = name.IndexOf('\0');
                names[i] = end >= 0 ? name.Substring(0, end) : name;
            }
            return names;
        }

        private static byte[] ReadFileContents(IDataObject dataObject, int index) {
            var comObject = dataObject as ComTypes.IDataObject;
            if (comObject == null) {
                // Without the COM interface only the first file's contents can be read.
                var stream = index == 0 ? dataObject.GetData(FILE_CONTENTS) as MemoryStream : null;
                return stream == null ? null : stream.ToArray();
            }

            var format = new ComTypes.FORMATETC {
                cfFormat = (short)DataFormats.GetFormat(FILE_CONTENTS).Id,
                dwAspect = ComTypes.DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                tymed = ComTypes.TYMED.TYMED_ISTREAM | ComTypes.TYMED.TYMED_HGLOBAL
            };
            ComTypes.STGMEDIUM medium;
            comObject.GetData(ref format, out medium);
            try {
                if (medium.tymed == ComTypes.TYMED.TYMED_ISTREAM) {
                    var comStream = (ComTypes.IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
                    ComTypes.STATSTG stat;
                    comStream.Stat(out stat, 1);
                    var buffer = new byte[stat.cbSize];
                    comStream.Read(buffer, buffer.Length, IntPtr.Zero);
                    return buffer;
                }
                if (medium.tymed == ComTypes.TYMED.TYMED_HGLOBAL) {
                    int length = (int)NativeMethods.GlobalSize(medium.unionmember);
                    IntPtr pointer = NativeMethods.GlobalLock(medium.unionmember);
                    try {
                        var buffer = new byte[length];
                        Marshal.Copy(pointer, buffer, 0, length);
                        return buffer;
                    }
                    finally {
                        NativeMethods.GlobalUnlock(medium.unionmember);
                    }
                }
                return null;
            }
            finally {
                NativeMethods.ReleaseStgMedium(ref medium);
            }
        }

        private static class NativeMethods {
            [DllImport("kernel32.dll")]
            public static extern UIntPtr GlobalSize(IntPtr hMem);

            [DllImport("kernel32.dll")]
            public static extern IntPtr GlobalLock(IntPtr hMem);

            [DllImport("kernel32.dll")]
            public static extern bool GlobalUnlock(IntPtr hMem);

            [DllImport("ole32.dll")]
            public static extern void ReleaseStgMedium(ref ComTypes.STGMEDIUM pmedium);
        }
    }
}
