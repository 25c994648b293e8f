namespace Teldera.Plugin.Uploader {

	/// <summary>
	/// Upload state of a queued item. The plug-ins name the same states in their own words: those
	/// names stand below as aliases of the six states.
	/// </summary>
	public enum UploadStatus {
		InQueue,
		Uploading,
		Complete,
		Cancelled,
		Error,
		PartialSuccess,

		Waiting = InQueue,
		Queued = InQueue,
		Pending = InQueue,
		Ready = InQueue,
		InProgress = Uploading,
		Completed = Complete,
		Success = Complete,
		CompletedWithErrors = PartialSuccess,
		SuccessWithErrors = PartialSuccess,
		Failed = Error,
		Failure = Error
	}

}
