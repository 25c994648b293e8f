namespace Teldera.Plugin.Uploader {

	/// <summary>
	/// Upload state of a queued item.
	/// </summary>
	public enum UploadStatus {
		InQueue,
		Uploading,
		Complete,
		Cancelled,
		Error,
		PartialSuccess
	}

}
