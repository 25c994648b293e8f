namespace Teldera.UI.Resources
{
    /// <summary>Strings of the upload progress form.</summary>
    public static class ResourceStrings
    {
        public const string HEADER_NAME = "Name";
        public const string HEADER_DESTINATION = "Destination";
        public const string HEADER_PROGRESS = "Progress";
        public const string HEADER_STATUS = "Status";
        public const string USER_CANCEL_UPLOAD_WARNING = "Uploads are still in progress. Do you want to cancel them?";
        public const string USER_CANCEL_UPLOAD_WARNING_CAPTION = "Cancel upload";
    }
}
