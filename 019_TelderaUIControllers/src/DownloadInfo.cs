using System.Windows.Forms;
using Teldera.Entities;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// What a DownloadFileProgressForm downloads: the item, the file it is saved to, and the window
    /// that owns the messages.
    /// </summary>
    public class DownloadInfo
    {
        public string FileName { get; set; }

        public Item Item { get; set; }

        public IWin32Window Owner { get; set; }
    }
}
