using System;
using System.IO;
using Teldera.UI.Controls;

namespace Teldera.UI.DragDrop
{
    /// <summary>
    /// Base of the dragged file contents: WriteTo shows a progress dialog (with a cancel button)
    /// while the subclass writes the bytes on a worker thread.
    /// </summary>
    public abstract class FileContent : IFileContent
    {
        /// <summary>E_ABORT, returned when the user cancelled.</summary>
        public const uint E_ABORT = 0x80004004u;

        private volatile bool cancelled;

        protected FileContent(string name, DateTime date)
        {
            Name = name;
            Date = date;
        }

        public string Name { get; private set; }

        public DateTime Date { get; private set; }

        /// <summary>Set when the user cancelled the progress dialog.</summary>
        public bool Cancelled
        {
            get { return cancelled; }
        }

        public uint WriteTo(Stream stream)
        {
            uint result = E_ABORT;
            Exception error = null;
            using (ProgressWaitDialog dialog = new ProgressWaitDialog())
            {
                dialog.Text = Name;
                dialog.Message = Name;
                dialog.Cancelled += delegate { cancelled = true; };
                dialog.BackgroundThread += delegate
                {
                    try
                    {
                        result = WriteFileContent(stream, dialog);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        dialog.BeginInvoke((EventHandler)delegate { dialog.Hide(); });
                    }
                };
                dialog.ShowDialog();
            }

            if (error != null)
            {
                throw new IOException("Writing " + Name + " failed.", error);
            }
            return cancelled ? E_ABORT : result;
        }

        /// <summary>Writes the content; runs on a worker thread while dialog is shown.</summary>
        protected abstract uint WriteFileContent(Stream stream, ProgressWaitDialog progressWaitDialog);
    }
}
