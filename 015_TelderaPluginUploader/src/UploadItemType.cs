/*
 * Kinds of item to upload; None stands for no chosen kind.
 */
namespace Teldera.Plugin.Uploader {

	public enum UploadItemType {
		None,
		File,
		Attachment,
		Email,
		EmailAndAttachment
	}

}
