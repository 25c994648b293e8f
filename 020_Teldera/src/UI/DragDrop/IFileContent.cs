using System;
using System.IO;

namespace Teldera.UI.DragDrop
{
    /// <summary>
    /// A file that is dragged out of the sidebar without existing on disk: its name, date and
    /// a way to write its bytes.
    /// </summary>
    public interface IFileContent
    {
        string Name { get; }

        DateTime Date { get; }

        /// <summary>Writes the content to stream; returns 0 on success or an HRESULT (E_ABORT when cancelled).</summary>
        uint WriteTo(Stream stream);
    }
}
