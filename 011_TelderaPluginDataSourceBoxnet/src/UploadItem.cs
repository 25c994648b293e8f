/*
 * Upload item that adds the chosen destination folder ID, tag names and a description to the base
 * upload fields. TagNames copies its list on both get and set, so a list a caller passes in or
 * gets back never aliases the stored tags.
 */
using System.Collections.Generic;
using Teldera.Plugin.Uploader;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public class UploadItem : BaseUploadItem
    {
        private long _folderId;
        private IList<string> _tagNames = new List<string>();
        private string _description;

        public UploadItem() { }

        public long FolderId
        {
            get { return _folderId; }
            set { _folderId = value; }
        }

        public IList<string> TagNames
        {
            get { return new List<string>(_tagNames); }
            // A null value throws here, because the List constructor rejects a null collection.
            set { _tagNames = new List<string>(value); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
