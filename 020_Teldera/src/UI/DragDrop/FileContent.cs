using System;
using System.IO;
using Teldera.UI.Controls;

namespace Teldera.UI.DragDrop
{
    /// <summary>
    /// The content of one file dragged out of the sidebar, made on demand: a subclass writes it
    /// into a stream, telling its progress through a <see cref="ProgressWaitDialog"/>.
    /// </summary>
    public abstract class FileContent
    {
        private readonly string name;
        private readonly DateTime date;

        protected FileContent(string name, DateTime date)
        {
            this.name = name;
            this.date = date;
        }

        public string Name
        {
            get { return name; }
        }

        public DateTime Date
        {
            get { return date; }
        }

        /// <summary>Set when the user cancels the transfer.</summary>
        public bool Cancelled { get; set; }

        /// <summary>Writes the content into the stream; returns 0 or an error code.</summary>
        protected abstract uint WriteFileContent(Stream stream, ProgressWaitDialog progressWaitDialog);
    }
}
