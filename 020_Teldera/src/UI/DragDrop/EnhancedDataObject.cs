/*
 * Wraps a DataObject and adds a list of file contents offered as the file drop format.
 * GetDataPresent and GetFormats report that format as soon as contents are set. GetData for that
 * format writes the contents into a new folder on the first request and returns the same paths on
 * later requests. Every other format, and every Type-based call, goes straight to the wrapped
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.UI.DragDrop
{
    /// <summary>
    /// Data object for drags out of the sidebar. Besides ordinary formats it can carry file
    /// contents that exist nowhere on disk: they are written to a temporary folder when a drop
    /// target asks for the file drop format.
    /// </summary>
    public class EnhancedDataObject : IDataObject
    {
        private readonly DataObject data = new DataObject();
        /// <summary>
        /// Null until SetData is called with contents; while it is null, the file drop format comes
        /// only from the wrapped object.
        /// </summary>
        private IList<IFileContent> fileContents;
        /// <summary>
        /// Cached paths of the written files; null until the first file drop request after contents
        /// were set.
        /// </summary>
        private string[] writtenFiles;

        /// <summary>Offers contents as files (the file drop format).</summary>
        public void SetData(IList<IFileContent> contents)
        {
            ArgumentValidator.ValidateNotNull(contents, "contents");
            // Copied, so later changes to the caller's list don't alter what gets written.
            // Clearing the cache makes the next request write the new contents.
            fileContents = new List<IFileContent>(contents);
            writtenFiles = null;
        }

        public void SetData(string format, object value)
        {
            data.SetData(format, value);
        }

        public void SetData(string format, bool autoConvert, object value)
        {
            data.SetData(format, autoConvert, value);
        }

        public void SetData(Type format, object value)
        {
            data.SetData(format, value);
        }

        public void SetData(object value)
        {
            data.SetData(value);
        }

        public object GetData(string format)
        {
            return GetData(format, true);
        }

        public object GetData(string format, bool autoConvert)
        {
            // Contents take precedence over any file drop data set directly on the wrapped object.
            if (fileContents != null && format == DataFormats.FileDrop)
            {
                return WriteFiles();
            }
            return data.GetData(format, autoConvert);
        }

        public object GetData(Type format)
        {
            return data.GetData(format);
        }

        public bool GetDataPresent(string format)
        {
            return GetDataPresent(format, true);
        }

        public bool GetDataPresent(string format, bool autoConvert)
        {
            return (fileContents != null && format == DataFormats.FileDrop) || data.GetDataPresent(format, autoConvert);
        }

        public bool GetDataPresent(Type format)
        {
            return data.GetDataPresent(format);
        }

        public string[] GetFormats()
        {
            return GetFormats(true);
        }

        public string[] GetFormats(bool autoConvert)
        {
            List<string> formats = new List<string>(data.GetFormats(autoConvert));
            // Added only when absent, so the format is listed once.
            if (fileContents != null && !formats.Contains(DataFormats.FileDrop))
            {
                formats.Add(DataFormats.FileDrop);
            }
            return formats.ToArray();
        }

        /// <summary>Writes every content once into a new temporary folder; cancelled ones are left out.</summary>
        private string[] WriteFiles()
        {
            if (writtenFiles == null)
            {
                // The folder is obtained for a random name from Path.GetRandomFileName.
                string folder = FileUtility.GetTempFolder(Path.GetRandomFileName());
                List<string> files = new List<string>();
                foreach (IFileContent content in fileContents)
                {
                    // Path.GetFileName keeps only the last part of the name, so each file lands
                    // directly in the new folder.
                    string path = Path.Combine(folder, Path.GetFileName(content.Name));
                    uint result;
                    using (FileStream stream = File.Create(path))
                    {
                        result = content.WriteTo(stream);
                    }
                    // A zero result is success. Any other result, such as E_ABORT after a cancel,
                    // deletes the file and leaves it out of the list.
                    if (result == 0)
                    {
                        files.Add(path);
                    }
                    else
                    {
                        File.Delete(path);
                    }
                }
                writtenFiles = files.ToArray();
            }
            return writtenFiles;
        }
    }
}
