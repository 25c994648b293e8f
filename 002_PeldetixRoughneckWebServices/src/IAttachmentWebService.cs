/*
 * Declares the WCF contract for moving attachment content and managing attachment metadata, and
 * every operation can return a ServerError fault. Uploads take two steps: an initiate call returns
 * an upload token string, for either a new attachment or an overwrite of an existing id. That
 * token is then passed with each content block. Downloads also start with an initiate call, then
 * fetch content block by block, while listing, renaming, deleting and authorization checks take
 * the authentication token directly.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Peldetix.Roughneck.Entities;

namespace Peldetix.Roughneck.WebServices
{
		[ServiceContract]
		public interface IAttachmentWebService
		{
				[OperationContract]
				[FaultContract(typeof(ServerError))]
				string InitiateAttachmentUpload(string authenticationToken,
				                                AttachmentUploadParams attachmentUploadParams);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				string InitiateAttachmentUploadAndOverwrite(string authenticationToken,
				                                            int attachmentId);

				/// <summary>
				/// Takes the upload token rather than the authentication token, and isLast marks
				/// the final block; an Attachment is the result.
				/// </summary>
				[OperationContract]
				[FaultContract(typeof(ServerError))]
				Attachment UploadAttachmentContent(string attachmentUploadToken, byte[] block,
				                                   bool isLast);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				AttachmentDownloadParams InitiateAttachmentDownload(string authenticationToken,
				                                                    int attachmentId);

				/// <summary>
				/// The caller picks each block by start and size and passes the download token
				/// rather than the authentication token.
				/// </summary>
				[OperationContract]
				[FaultContract(typeof(ServerError))]
				byte[] DownloadAttachmentContent(string attachmentDownloadToken,
				                                 int blockStart,
				                                 int blockSize, bool isLast);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<Attachment> GetAttachments(string authenticationToken);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<Attachment> GetDraftAttachments(string authenticationToken);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				ICollection<Attachment> GetModifiedAttachments(string authenticationToken, System.DateTime lastModified);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				AttachmentAuthorization CheckAuthorization(string authenticationToken);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				void RenameAttachment(string authenticationToken, int attachmentId, string newName);

				[OperationContract]
				[FaultContract(typeof(ServerError))]
				void DeleteAttachment(string authenticationToken, int attachmentId);
		}
}
