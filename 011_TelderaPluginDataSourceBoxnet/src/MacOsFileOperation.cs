using Teldera.DataStore;
using Teldera.Plugin.DataSource.Boxnet.UI;
using Teldera.UI.Framework;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// The file menu's comments entry (enabled by the commenting permission): shows the comments
    /// window of one Box.net file through a CommentsController, made on first use.
    /// </summary>
    internal sealed class MacOsFileOperation
    {
        private readonly AuthenticationController _authenticationController;
        private readonly DataStoreManager _dataStoreManager;
        private readonly View _view;
        private CommentsController _commentsController;

        public MacOsFileOperation(AuthenticationController authenticationController, DataStoreManager dataStoreManager, View view)
        {
            _authenticationController = authenticationController;
            _dataStoreManager = dataStoreManager;
            _view = view;
        }

        public void SetFile(long fileId, string fileName, string path)
        {
            if (_commentsController == null)
            {
                _commentsController = new CommentsController(_authenticationController, _dataStoreManager, _view);
            }
            _commentsController.ViewComments(fileId, fileName, path);
        }

        public void Execute()
        {
            _commentsController.Show();
        }
    }
}
