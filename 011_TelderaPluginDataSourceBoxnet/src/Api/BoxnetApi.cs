/*
 * Wraps the version 1.0 Box.net REST interface in static calls that cover authentication, folder
 * trees, file info, comments, tags, sharing, moves and copies, and file downloads. Each operation
 * builds an ordered list of key/value pairs, always with an action name and response_format=xml.
 * It hands the list to ExecuteWebServiceRequest, which URL-encodes the pairs into a GET query on
 * BaseUrl, parses the reply and returns its root element. The caller then compares the reply
 * status with an action-specific success string and reads child elements. Failures surface as
 * BoxnetTransportException for network errors, BoxnetApiException for a wrong status and
 * BoxnetFormatException for a malformed reply. Authentication runs GetTicket first and then
 * GetAuthToken with that ticket. Downloads skip the REST endpoint and put the token straight into
 * the URL path.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Teldera.Plugin.DataSource.Boxnet.Entities;
using Ionic.Zip;
using System.IO;
using System.Web;
using System.Net;

namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    /// <summary>
    /// For more details has a look at http://developers.box.net/w/page/12/ApiFunctionOverview
    /// </summary>
    public static class BoxnetApi
    {
        /// <summary>
        /// Address of the Box.net service; the TELDERA_BOXNET_URL environment variable points it elsewhere
        /// (e.g. at the stand-in, http://127.0.0.1:8810).
        /// </summary>
        public static string BaseUrl = (Environment.GetEnvironmentVariable("TELDERA_BOXNET_URL") ?? "https://www.box.net").TrimEnd('/');

        /// <summary>
        /// Rebuilt from BaseUrl on every read, so any later assignment to BaseUrl changes the URL
        /// returned; {0} is left for the caller's string.Format.
        /// </summary>
        public static string AUTH_URL_FORMAT { get { return BaseUrl + "/api/1.0/auth/{0}"; } }

        /// <summary>
        /// {0} receives the token string and {1} the file id, as DownloadFile and DownloadFileAsync
        /// fill it; like the other URL properties it reads BaseUrl at each access.
        /// </summary>
        public static string DOWNLOAD_FILE_URL_FORMAT { get { return BaseUrl + "/api/1.0/download/{0}/{1}"; } }

        /// <summary>
        /// Returns exactly the same format string as DOWNLOAD_FILE_URL_FORMAT.
        /// </summary>
        public static string FilesDownloadUri { get { return DOWNLOAD_FILE_URL_FORMAT; } }

        /// <summary>
        /// Holds no format placeholder; it is the fixed upload endpoint under the current BaseUrl.
        /// </summary>
        public static string UploadUrlFormat { get { return BaseUrl + "/api/1.0/upload"; } }

        public const string UploadInEachResponseSuccessfulStatus = "upload_ok";

        /// <summary>
        /// The source name of Box.net items in the item store.
        /// </summary>
        public const string NetType = "Boxnet";

        public const string SharedTagMessage = " - Tags: ";

        public const string SharedTagSeperator = ", ";

        public const string APPLICATION_RESTRICTED = "application_restricted";

        /// <summary>
        /// The Unix epoch with DateTimeKind.Unspecified; service timestamps are counts of seconds
        /// added to it, so a value of 86400 becomes 1970-01-02 00:00.
        /// </summary>
        public static readonly DateTime ZERO_DATETIME = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        #region General

        /// <summary>
        /// Sends no auth_token; the returned ticket text is what GetAuthToken expects as its input.
        /// </summary>
        public static string GetTicket()
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "get_ticket"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));

            // This overload passes no abort signal, so the call cannot be cancelled from outside
            // and only the request timeout bounds it.
            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            // Any status other than the expected one becomes the message of the thrown
            // BoxnetApiException, so the caller sees the service's own status text.
            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "get_ticket_ok")
            {
                throw new BoxnetApiException(status);
            }

            // XPath here is relative to the root element returned by ExecuteWebServiceRequest, so
            // "ticket" must be a direct child of the root.
            XmlNode ticketNode = xmlResponse.SelectSingleNode("ticket");
            if (ticketNode == null)
            {
                throw new BoxnetFormatException("Missing response ticket node");
            }
            return ticketNode.InnerText;
        }

        /// <summary>
        /// Exchanges a ticket from GetTicket for a token; after the status check the whole root
        /// element is handed to AuthToken.ParseFromXml.
        /// </summary>
        public static AuthToken GetAuthToken(string ticket)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "get_auth_token"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("ticket", ticket));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "get_auth_token_ok")
            {
                throw new BoxnetApiException(status);
            }

            // The root element is passed on instead of a child node, so AuthToken.ParseFromXml
            // chooses which children to read.
            return AuthToken.ParseFromXml(xmlResponse);
        }

        /// <summary>
        /// Requires a token from GetAuthToken; the user element is the only part of the reply that
        /// is deserialized.
        /// </summary>
        public static User GetAccountInfo(string authToken)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "get_account_info"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "get_account_info_ok")
            {
                throw new BoxnetApiException(status);
            }

            XmlNode userNode = xmlResponse.SelectSingleNode("user");
            if (userNode == null)
            {
                throw new BoxnetFormatException("Missing response user node");
            }
            return User.Deserialize(userNode);
        }

        #endregion

        #region Folders and Files

        /// <summary>
        /// The shorter overloads all end in the four-argument version, filling in
        /// GetAccountTreeOptions.None and a null abort signal where those are omitted.
        /// </summary>
        public static BoxnetFolder GetAccountTree(string authToken, long folderId)
        {
            return(GetAccountTree(authToken, folderId, (CallAbortSignal)null));
        }

        public static BoxnetFolder GetAccountTree(string authToken, long folderId, CallAbortSignal callAbortSignal)
        {
            return (GetAccountTree(authToken, folderId, GetAccountTreeOptions.None, callAbortSignal));
        }

        public static BoxnetFolder GetAccountTree(string authToken, long folderId, GetAccountTreeOptions options)
        {
            return(GetAccountTree(authToken, folderId, options, (CallAbortSignal) null));
        }

        /// <summary>
        /// Lists a folder tree beginning at folderId; the options decide both the params[] entries
        /// that are sent and the way the reply's tree element is decoded.
        /// </summary>
        public static BoxnetFolder GetAccountTree(string authToken, long folderId, GetAccountTreeOptions options, CallAbortSignal callAbortSignal)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "get_account_tree"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("folder_id", folderId.ToString()));
            if (options != GetAccountTreeOptions.None)
            {
                // Every set flag becomes its own params[] entry, lowercased from its enum name.
                // For example, OnlyFolders|Zip sends params[]=onlyfolders&params[]=zip. A
                // zero-valued member such as None never passes the mask test, so it is never sent
                // from this loop.
                foreach (GetAccountTreeOptions option in Enum.GetValues(typeof(GetAccountTreeOptions)))
                {
                    if ((options & option) != 0)
                    {
                        parameters.Add(new KeyValuePair<string, string>("params[]", option.ToString("G").ToLower()));
                    }
                }
            }
            else
            {
                // With no options the query still carries params[] once, with an empty value, so
                // the key is never absent from a listing request.
                parameters.Add(new KeyValuePair<string, string>("params[]", string.Empty));
            }

            // The only place in this method that uses the abort signal; the listing request can be
            // cancelled while it waits for the reply.
            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters, callAbortSignal);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            // A listing reply reports "listing_ok" rather than an action-named status such as
            // "get_account_tree_ok".
            if (status != "listing_ok")
            {
                throw new BoxnetApiException(status);
            }

            // Process tree, list of folders and files
            XmlNode tree = xmlResponse.SelectSingleNode("tree");
            if (tree == null)
            {
                throw new BoxnetFormatException("Missing tree node");
            }

            XmlNode folderNode = null;

            // When Zip is set the folder element is read straight out of tree. Without Zip, the
            // text of tree is handled as base64 zip data; it is unpacked and its root element
            // becomes the folder node.
            if ((options & GetAccountTreeOptions.Zip) != 0)
            {
                folderNode = tree.SelectSingleNode("folder");
            }
            else
            {
                folderNode = UnzipSingleNode(tree);
            }
            // Either branch can produce null, for example when the unpacked document has no root
            // or tree has no folder child, and both cases are reported the same way.
            if (folderNode == null)
            {
                throw new BoxnetFormatException("Missing tree folder node");
            }

            // A new empty dictionary goes in on each call, so repeated listings share no lookup
            // state through this method.
            return BoxnetFolder.DeserializeRecursively(folderNode, new Dictionary<long, string>());
        }

        /// <summary>
        /// Builds the BoxnetFile by hand from the info element; all five child elements are
        /// required, and a missing one stops the parse with BoxnetFormatException.
        /// </summary>
        public static BoxnetFile GetFileInfo(string authToken, long fileId, CallAbortSignal callAbortSignal)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "get_file_info"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target_id", fileId.ToString()));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters, callAbortSignal);

            // Checks the root for null before its status is read, so that case gets a format error
            // and does not fail inside the status helper.
            if (xmlResponse == null)
            {
                throw new BoxnetFormatException("Missing response file node");
            }

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "get_file_info_ok")
            {
                throw new BoxnetApiException(status);
            }

            // Process the file
            XmlNode fileNode = xmlResponse.SelectSingleNode("info");
            if (fileNode == null)
            {
                throw new BoxnetFormatException("Missing file node");
            }

            var file = new BoxnetFile();

            XmlNode fileIdNode = fileNode.SelectSingleNode("target_id");
            if (fileIdNode == null)
            {
                throw new BoxnetFormatException("Missing file id node");
            }
            // long.Parse is not wrapped, so non-numeric or out-of-range id text surfaces as
            // FormatException or OverflowException.
            file.Id = long.Parse(fileIdNode.InnerText);

            XmlNode fileNameNode = fileNode.SelectSingleNode("file_name");
            if (fileNameNode == null)
            {
                throw new BoxnetFormatException("Missing file name node");
            }
            file.Name = fileNameNode.InnerText;

            XmlNode fileShareNode = fileNode.SelectSingleNode("shared");
            if (fileShareNode == null)
            {
                throw new BoxnetFormatException("Missing share node");
            }
            // Only the exact numeric value 1 means shared; 0, 2 or any other number gives false,
            // and non-numeric text throws.
            file.Shared = ((long.Parse(fileShareNode.InnerText) == 1) ? true: false);

            XmlNode fileDescriptionNode = fileNode.SelectSingleNode("description");
            if (fileDescriptionNode == null)
            {
                throw new BoxnetFormatException("Missing description node");
            }
            file.Description = fileDescriptionNode.InnerText;

            XmlNode fileUpdatedNode = fileNode.SelectSingleNode("updated");
            if (fileUpdatedNode == null)
            {
                throw new BoxnetFormatException("Missing updated node");
            }
            // Seconds are added to the epoch without local conversion. For example, "1000000000"
            // yields 2001-09-09 01:46:40 in UTC terms, while comment dates are shifted to local
            // time.
            file.Updated = ZERO_DATETIME.AddSeconds(double.Parse(fileUpdatedNode.InnerText));

            return file;
        }


        #endregion

        #region Comments

        /// <summary>
        /// Collects top-level comments in reply order, with nested replies attached by
        /// ProcessCommentNode; the target kind is fixed to "file".
        /// </summary>
        public static IList<BoxnetComment> GetComments(string authToken, long targetId, CallAbortSignal callAbortSignal)
        {
            var commments = new List<BoxnetComment>();

            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "get_comments"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target", "file"));
            parameters.Add(new KeyValuePair<string, string>("target_id", targetId.ToString()));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters, callAbortSignal);

            // The null root is caught here so the caller gets a format error and not a failure
            // inside the status check.
            if (xmlResponse == null)
            {
                throw new BoxnetFormatException("Missing response comment node");
            }

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "get_comments_ok")
            {
                throw new BoxnetApiException(status);
            }

            XmlNode itemNodes = xmlResponse.SelectSingleNode("comments");
            if (itemNodes == null)
            {
                throw new BoxnetFormatException("Missing comments node");
            }
            
            // An empty comments element gives an empty node list, and the method then returns an
            // empty list instead of throwing.
            XmlNodeList commentNodes = itemNodes.SelectNodes("comment");
            if (commentNodes != null)
            {
                foreach (XmlNode commentNode in commentNodes)
                {
                    // Each top-level comment is parsed and appended to the shared result list by
                    // the recursive helper.
                    ProcessCommentNode(commentNode, commments);
                }
            }

            return commments;
        }

        /// <summary>
        /// Works depth first: the comment and all of its replies are parsed before the comment is
        /// added to list, so an exception in any reply leaves the parent out of the list.
        /// </summary>
        public static void ProcessCommentNode(XmlNode commentNode, IList<BoxnetComment> list)
        {
            var comment = new BoxnetComment();
            ParseCommentNode(commentNode, comment);

            //Get possible replies
            XmlNode replies = commentNode.SelectSingleNode("replies");
            // ReplyComments is assigned only when a replies element exists; with none, it keeps
            // whatever default BoxnetComment gives it.
            if (replies != null)
            {
                XmlNodeList replyNodes = replies.SelectNodes("reply");
                if (replyNodes == null)
                {
                    throw new BoxnetFormatException("Missing reply comments nodes");
                }

                // A replies element with no reply children still yields an empty but non-null
                // ReplyComments list.
                comment.ReplyComments = new List<BoxnetComment>();
                foreach (XmlNode replyNode in replyNodes)
                {
                    // Reply elements are parsed by the same method, so replies to replies nest to
                    // any depth the reply contains.
                    ProcessCommentNode(replyNode, comment.ReplyComments);
                }
            }

            //Add current comment
            list.Add(comment);
        }

        /// <summary>
        /// The target is sent exactly as given, unlike the enum-based calls; the new comment is
        /// then read from the comment child of the reply.
        /// </summary>
        public static BoxnetComment AddComment(string authToken, string target, long targetId, string message, CallAbortSignal callAbortSignal)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "add_comment"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target", target));
            parameters.Add(new KeyValuePair<string, string>("target_id", targetId.ToString()));
            parameters.Add(new KeyValuePair<string, string>("message", message));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters, callAbortSignal);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "add_comment_ok")
            {
                throw new BoxnetApiException(status);
            }

            var comment = new BoxnetComment();
            XmlNode itemNode = xmlResponse.SelectSingleNode("comment");
            // When the comment element is missing, itemNode is null and ParseCommentNode's own
            // null check raises the format error.
            ParseCommentNode(itemNode, comment);

            return comment;
        }

        /// <summary>
        /// Sends only target_id with no target kind; success is signalled by the
        /// "delete_comment_ok" status alone, and no body is read.
        /// </summary>
        public static void DeleteComment(string authToken, long targetId, CallAbortSignal callAbortSignal)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "delete_comment"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target_id", targetId.ToString()));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters, callAbortSignal);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "delete_comment_ok")
            {
                throw new BoxnetApiException(status);
            }
        }

        /// <summary>
        /// Fills the caller's instance field by field in the listed order, so a missing element
        /// midway leaves the earlier fields already set on boxnetComment.
        /// </summary>
        public static void ParseCommentNode(XmlNode commentNode, BoxnetComment boxnetComment)
        {
            if (commentNode == null)
            {
                throw new BoxnetFormatException("Missing comment node");
            }

            XmlNode idNode = commentNode.SelectSingleNode("item_id");
            if (idNode == null)
            {
                throw new BoxnetFormatException("Missing comment id node");
            }
            boxnetComment.Id = long.Parse(idNode.InnerText);

            XmlNode messageNode = commentNode.SelectSingleNode("message");
            if (messageNode == null)
            {
                throw new BoxnetFormatException("Missing comment message node");
            }
            boxnetComment.Message = messageNode.InnerText;

            XmlNode userIdNode = commentNode.SelectSingleNode("user_id");
            if (userIdNode == null)
            {
                throw new BoxnetFormatException("Missing comment  user id node");
            }
            boxnetComment.UserId = userIdNode.InnerText;

            XmlNode userNameNode = commentNode.SelectSingleNode("username");
            if (userNameNode == null)
            {
                throw new BoxnetFormatException("Missing comment user name node");
            }
            boxnetComment.UserName = userNameNode.InnerText;

            XmlNode createdNode = commentNode.SelectSingleNode("created");
            if (createdNode == null)
            {
                throw new BoxnetFormatException("Missing comment created node");
            }
            // ToLocalTime treats the Unspecified epoch value as UTC. For example, created "3600"
            // gives 01:00 UTC, which shows as 03:00 in a UTC+2 zone.
            boxnetComment.Created = ZERO_DATETIME.AddSeconds(double.Parse(createdNode.InnerText)).ToLocalTime();

            XmlNode avatarNode = commentNode.SelectSingleNode("avatar_url");
            if (avatarNode == null)
            {
                throw new BoxnetFormatException("Missing comment avatar node");
            }
            boxnetComment.AvatarUrl = avatarNode.InnerText;
        }

        #endregion

        #region Tags

        /// <summary>
        /// Maps each tagged item id to the text of its element; the result is a fresh dictionary on
        /// each call.
        /// </summary>
        public static IDictionary<long, string> ExportTags(string authToken)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "export_tags"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "export_tags_ok")
            {
                throw new BoxnetApiException(status);
            }

            XmlNode taggedItemNode = xmlResponse.SelectSingleNode("tagged_item");
            if (taggedItemNode == null)
            {
                throw new BoxnetFormatException("Missing response tagged item node");
            }

            IDictionary<long, string> namesById = new Dictionary<long, string>();
            // Enumerating an XmlNode walks its child nodes, so each child of tagged_item must
            // carry an item_id attribute.
            foreach (XmlNode tagItemNode in taggedItemNode)
            {
                try
                {
                    // The indexer overwrites, so when an id repeats the last child wins. For
                    // example, two children with item_id 5 holding "a" then "b" leave 5 mapped to
                    // "b".
                    namesById[long.Parse(tagItemNode.Attributes["item_id"].Value)] = tagItemNode.InnerText;
                }
                catch (Exception e)
                {
                    // Wraps every kind of failure, including a missing attribute (null Attributes
                    // or item) and unparsable id text.
                    throw new BoxnetFormatException("Taggued item bad format", e);
                }
            }

            return namesById;
        }

        /// <summary>
        /// Uses the same request pattern as GetAccountTree; the dates are converted to Unix seconds
        /// and the options are expanded into params[] entries.
        /// </summary>
        public static void GetUpdates(string authToken, DateTime begin, DateTime end, GetUpdatesOptions options)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "get_updates"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            // Both bounds go through ToUnixTime, which measures from the epoch moved to local time
            // and drops fractional seconds.
            parameters.Add(new KeyValuePair<string, string>("begin_date", ToUnixTime(begin)));
            parameters.Add(new KeyValuePair<string, string>("end_date", ToUnixTime(end)));
            if (options != GetUpdatesOptions.None)
            {
                // Works like the GetAccountTree loop: each set flag becomes a lowercased params[]
                // entry, and a zero-valued member never passes the mask test.
                foreach (GetUpdatesOptions option in Enum.GetValues(typeof(GetUpdatesOptions)))
                {
                    if ((options & option) != 0)
                    {
                        parameters.Add(new KeyValuePair<string, string>("params[]", option.ToString("G").ToLower()));
                    }
                }
            }
            else
            {
                // No options still sends a single empty params[] entry.
                parameters.Add(new KeyValuePair<string, string>("params[]", string.Empty));
            }

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "get_updates_ok")
            {
                throw new BoxnetApiException(status);
            }

            XmlNode updatesNode = xmlResponse.SelectSingleNode("updates");
            if (updatesNode == null)
            {
                throw new BoxnetFormatException("Missing response user node");
            }
        }

        #endregion

        #region File Transfer

        /// <summary>
        /// Reads the whole file into memory over the download URL, with the token in the path and
        /// not in a REST query.
        /// </summary>
        public static byte[] DownloadFile(AuthToken authToken, long fileId)
        {
            string url = string.Format(
                DOWNLOAD_FILE_URL_FORMAT,
                authToken.Token,
                fileId);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse response = null;
            try
            {
                // Any failure while connecting or receiving headers, including an HTTP error
                // status, is turned into BoxnetTransportException.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception e)
            {
                throw new BoxnetTransportException("Request failed", e);
            }

            
            Stream inputStream = null;
            byte[] data = null;
            try
            {
                inputStream = response.GetResponseStream();
                // The buffer is sized from Content-Length, and the loop keeps reading because one
                // Read can return fewer bytes than asked. For example, 10 bytes may arrive as 6
                // and then 4.
                data = new byte[response.ContentLength];
                for (int offset = 0; offset < response.ContentLength; )
                {
                    int read = inputStream.Read(data, offset, data.Length - offset);
                    // A Read that returns 0 before the buffer is full means the stream ended
                    // early, which is reported as an error and not as a short array.
                    if (read <= 0)
                    {
                        throw new Exception("Received less bytes than expected");
                    }
                    offset += read;
                }
            }
            finally
            {
                // Runs whether or not reading succeeded, so the response and its stream are closed
                // on both paths.
                response.Close();
                if (inputStream != null)
                {
                    inputStream.Dispose();
                }
            }
            return data;
        }

        /// <summary>
        /// Starts a download straight to destinationPath and returns at once; the caller owns the
        /// returned WebClient and uses it to watch completion or cancel.
        /// </summary>
        public static WebClient DownloadFileAsync(
            AuthToken authToken,
            long fileId,
            string destinationPath)
        {
            string url = string.Format(
                DOWNLOAD_FILE_URL_FORMAT,
                authToken.Token,
                fileId);

            // Starts the download
            var webClient = new WebClient();
            // DownloadFileAsync only queues the transfer; errors are reported through the client's
            // completion event and are not thrown here.
            webClient.DownloadFileAsync(new Uri(url), destinationPath);
            return webClient;
        }

        #endregion

        #region Folders and Files Attributes

        /// <summary>
        /// Each tag becomes its own tags[] entry in sequence order, so an empty sequence sends no
        /// tags at all; the target is the enum member name in lowercase.
        /// </summary>
        public static void SetTags(string authToken, Target target, long targetId, IEnumerable<string> tags)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "set_tag"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target", target.ToString("G").ToLower()));
            parameters.Add(new KeyValuePair<string, string>("target_id", targetId.ToString()));
            foreach (string tag in tags)
            {
                parameters.Add(new KeyValuePair<string, string>("tags[]", tag));
            }

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "set_tag_ok")
            {
                throw new BoxnetApiException(status);
            }
        }

        /// <summary>
        /// Creates a folder under parentId, with share sent as "1" or "0". An existing folder of
        /// the same name counts as success and leads to a second lookup.
        /// </summary>
        public static BoxnetFolder CreateFolder(string authToken, long parentId, string name, bool share)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "create_folder"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("parent_id", parentId.ToString()));
            parameters.Add(new KeyValuePair<string, string>("name", name));
            parameters.Add(new KeyValuePair<string, string>("share", ((share) ? 1: 0).ToString()));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            // Two statuses are accepted; every other status throws before any part of the reply is
            // read.
            if (status != "create_folder_ok" && status != "s_folder_exists")
            {
                throw new BoxnetApiException(status);
            }

            //A folder with the same was already created previously

            if (status == "s_folder_exists")
            {
                // A second round trip with no abort signal; only the parent's subfolders are
                // requested, because OnlyFolders is passed.
                BoxnetFolder parentFolder = GetAccountTree(authToken, parentId, GetAccountTreeOptions.OnlyFolders);
                foreach (BoxnetFolder subFolder in parentFolder.SubFolders)
                {
                    // The == comparison is ordinal and case-sensitive, and the first matching
                    // subfolder in list order is returned.
                    if (subFolder.Name == name)
                    {
                        return subFolder;
                    }
                }

                // Reached when the service reported the folder as existing but the fresh listing
                // has no subfolder with that exact name.
                throw new BoxnetApiException("Missing sub folder that should exist");
            }

            //Process created folder

            XmlNode folderNode = xmlResponse.SelectSingleNode("folder");

            // Only the reply fields are copied in; HasCollaborators and SubFolders are set to
            // fixed defaults because a newly created folder is described without them.
            var folder = new BoxnetFolder();

            folder.Id = long.Parse(folderNode.SelectSingleNode("folder_id").InnerText);
            folder.Name = folderNode.SelectSingleNode("folder_name").InnerText;
            folder.UserId = long.Parse(folderNode.SelectSingleNode("user_id").InnerText);
            folder.HasCollaborators = false;
            folder.SubFolders = new List<BoxnetFolder>();
            // As in GetFileInfo, only the value 1 makes Shared true.
            folder.Shared = ((long.Parse(folderNode.SelectSingleNode("shared").InnerText) == 1)? true: false);
            folder.SharedLink = folderNode.SelectSingleNode("shared_link").InnerText; ;

            return folder;
        }

        /// <summary>
        /// Sets the description of a file or folder chosen by the lowercased Target name; the reply
        /// body past the status is ignored.
        /// </summary>
        public static void SetDescription(string authToken, Target target, long targetId, string description)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "set_description"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target", target.ToString("G").ToLower()));
            parameters.Add(new KeyValuePair<string, string>("target_id", targetId.ToString()));
            parameters.Add(new KeyValuePair<string, string>("description", description));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "set_description_ok")
            {
                throw new BoxnetApiException(status);
            }
        }

        /// <summary>
        /// Sends the new name as given; the service's "rename_ok" status is the only success signal
        /// read.
        /// </summary>
        public static void Rename(string authToken, Target target, long targetId, string newName)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "rename"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target", target.ToString("G").ToLower()));
            parameters.Add(new KeyValuePair<string, string>("target_id", targetId.ToString()));
            parameters.Add(new KeyValuePair<string, string>("new_name", newName));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "rename_ok")
            {
                throw new BoxnetApiException(status);
            }
        }

        /// <summary>
        /// Removes the target named by the lowercased Target and id; nothing beyond the status is
        /// read from the reply.
        /// </summary>
        public static void Delete(string authToken, Target target, long targetId)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "delete"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target", target.ToString("G").ToLower()));
            parameters.Add(new KeyValuePair<string, string>("target_id", targetId.ToString()));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "delete_ok")
            {
                throw new BoxnetApiException(status);
            }
        }

#endregion

        #region Sharing

        /// <summary>
        /// Makes the target public with empty emails, message and password values, which are still
        /// sent as keys, and returns the text of shared_link.
        /// </summary>
        public static string Share(string authToken, Target target, long targetId)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "public_share"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target", target.ToString("G").ToLower()));
            parameters.Add(new KeyValuePair<string, string>("target_id", targetId.ToString()));
            parameters.Add(new KeyValuePair<string, string>("emails", string.Empty));
            parameters.Add(new KeyValuePair<string, string>("message", string.Empty));
            parameters.Add(new KeyValuePair<string, string>("password", string.Empty));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            // The success status for sharing is "s_publish_ok", not an action-named "_ok" string.
            if (status != "s_publish_ok")
            {
                throw new BoxnetApiException(status);
            }

            XmlNode sharedLinkNode = xmlResponse.SelectSingleNode("shared_link");
            if (sharedLinkNode == null)
            {
                throw new BoxnetFormatException("Missing shared link node");
            }

            return sharedLinkNode.InnerText;
        }

        /// <summary>
        /// Undoes Share for the same target kind and id; "s_unpublish_ok" is the only accepted
        /// status.
        /// </summary>
        public static void Unshare(string authToken, Target target, long targetId)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "public_unshare"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target", target.ToString("G").ToLower()));
            parameters.Add(new KeyValuePair<string, string>("target_id", targetId.ToString()));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "s_unpublish_ok")
            {
                throw new BoxnetApiException(status);
            }
        }

        #endregion

        #region Foldes and Files Operations

        /// <summary>
        /// Moves the target into destinationFolderId; success is signalled by the status
        /// "s_move_node".
        /// </summary>
        public static void Move(string authToken, Target target, long targetId, long destinationFolderId)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "move"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target", target.ToString("G").ToLower()));
            parameters.Add(new KeyValuePair<string, string>("target_id", targetId.ToString()));
            parameters.Add(new KeyValuePair<string, string>("destination_id", destinationFolderId.ToString()));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "s_move_node")
            {
                throw new BoxnetApiException(status);
            }
        }

        /// <summary>
        /// Same request shape as Move, with the action "copy" and the success status "s_copy_node".
        /// </summary>
        public static void Copy(string authToken, Target target, long targetId, long destinationFolderId)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("action", "copy"));
            parameters.Add(new KeyValuePair<string, string>("response_format", "xml"));
            parameters.Add(new KeyValuePair<string, string>("auth_token", authToken));
            parameters.Add(new KeyValuePair<string, string>("target", target.ToString("G").ToLower()));
            parameters.Add(new KeyValuePair<string, string>("target_id", targetId.ToString()));
            parameters.Add(new KeyValuePair<string, string>("destination_id", destinationFolderId.ToString()));

            XmlNode xmlResponse = ExecuteWebServiceRequest(parameters);

            string status = BoxnetApiHelper.GetResponseStatus(xmlResponse);
            if (status != "s_copy_node")
            {
                throw new BoxnetApiException(status);
            }
        }

        #endregion


        #region URLs

        /// <summary>
        /// Builds a browser link from the current BaseUrl and makes no request; folder 12 gives
        /// BaseUrl + "/files/0/f/12".
        /// </summary>
        public static string GetFolderDirectLink(long folderId)
        {
            return(string.Format(BaseUrl + "/files/0/f/{0}", folderId));
        }

        /// <summary>
        /// Folder 12 and file 34 give BaseUrl + "/files/0/f/12/1/f_34".
        /// </summary>
        public static string GetFileDirectLink(long folderId, long fileId)
        {
            return string.Format(BaseUrl + "/files/0/f/{0}/1/f_{1}", folderId, fileId);
        }                        

        /// <summary>
        /// The hash is inserted as given, without URL encoding.
        /// </summary>
        public static string GetSharedLink(string shareHash)
        {
            return(string.Format(BaseUrl + "/shared/{0}", shareHash));
        }

        /// <summary>
        /// The hash and extension are joined with a dot, so ("abc", "pdf") gives BaseUrl +
        /// "/public/static/abc.pdf".
        /// </summary>
        public static string GetDirectSharedLink(string shareHash, string extension)
        {
            return(string.Format(BaseUrl + "/public/static/{0}.{1}", shareHash, extension));
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Used by the calls that take no abort signal.
        /// </summary>
        static XmlNode ExecuteWebServiceRequest(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            return(ExecuteWebServiceRequest(parameters, null));
        }

        /// <summary>
        /// Executes the web service request.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        static XmlNode ExecuteWebServiceRequest(IEnumerable<KeyValuePair<string, string>> parameters, CallAbortSignal callAbortSignal)
        {
            // Pairs are joined with "&" in list order, and repeated keys such as params[] are
            // kept. Each key and value is URL-encoded, and a null value encodes to an empty
            // string, so a key with a null value is sent as "key=".
            string query = string.Empty;
            foreach (KeyValuePair<string, string> pair in parameters)
            {
                if (query.Length > 0)
                {
                    query += "&";
                }
                query += string.Format("{0}={1}", HttpUtility.UrlEncode(pair.Key), HttpUtility.UrlEncode(pair.Value));
            }

            // Every argument, the auth token included, travels in the query string of a GET
            // request.
            string url = BaseUrl + "/api/1.0/rest?" + query;

            var request = (HttpWebRequest)WebRequest.Create(url);
            // HttpWebRequest.Timeout is in milliseconds, so a call waits at most 180 seconds for
            // the response.
            request.Timeout = 180000;
            request.Method = "GET";

            if (callAbortSignal != null)
            {
                // When AddCallToSignal returns true the request is aborted before it is sent, so
                // GetResponse throws and the caller receives BoxnetTransportException.
                if (callAbortSignal.AddCallToSignal(request))
                {
                    request.Abort();
                }
            }

            try
            {
                HttpWebResponse response = null;
                try
                {
                    // GetResponse also throws WebException for HTTP error statuses, so those
                    // become transport errors too, with no status check.
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (Exception e)
                {
                    throw new BoxnetTransportException("Request failed", e);
                }

                // The response is closed once read, so its connection is free for the next call.
                string xml;
                using (response)
                {
                    // The body is read fully into a string before parsing, so the response can be
                    // disposed before the XML is loaded.
                    xml = new StreamReader(response.GetResponseStream()).ReadToEnd();
                }
                var xmlDocument = new XmlDocument();
                try
                {
                    xmlDocument.LoadXml(xml);
                }
                catch (Exception e)
                {
                    throw new BoxnetFormatException("Response isn't valid xml", e);
                }
                // Callers select children relative to this root element and never from the
                // document node.
                return xmlDocument.DocumentElement;
            }
            finally
            {
                // Registration happens before the try, and this unregisters the request on every
                // exit path after it, including thrown exceptions.
                if (callAbortSignal != null)
                {
                    callAbortSignal.RemoveCallFromSignal(request);
                }
            }
        }

        /// <summary>
        /// Expects base64 text holding a zip archive with exactly one entry, and returns that
        /// entry's content as text; zero or two entries both throw.
        /// </summary>
        static string Unzip(string buffer)
        {
            // Bad base64 throws FormatException here; UnzipSingleNode catches it along with the
            // other failures.
            byte[] data = Convert.FromBase64String(buffer);

            ZipFile zipFile = ZipFile.Read(new MemoryStream(data));
            if (zipFile.Count != 1)
            {
                throw new BoxnetFormatException("Invalid number of files in zip");
            }

            Stream outputStream = new MemoryStream();
            zipFile[0].Extract(outputStream);
            // Extract leaves the position at the end of the stream, so without this rewind
            // ReadToEnd would return an empty string.
            outputStream.Seek(0, SeekOrigin.Begin);
            var outputReader = new StreamReader(outputStream);

            string outputBuffer = outputReader.ReadToEnd();
            outputReader.Dispose();
            outputStream.Dispose();

            return outputBuffer;
        }

        /// <summary>
        /// Decodes the inner text of a node as zipped XML. Base64, zip and XML failures are all
        /// reported as the same BoxnetFormatException.
        /// </summary>
        static XmlNode UnzipSingleNode(XmlNode zip)
        {
            var xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.LoadXml(Unzip(zip.InnerText));
            }
            catch (Exception e)
            {
                throw new BoxnetFormatException("Response isn't valid xml", e);
            }
            return xmlDocument.DocumentElement;
        }

        /// <summary>
        /// Subtracts the epoch converted to local time and truncates to whole seconds. In a UTC+2
        /// zone that epoch is 1970-01-01 02:00, so 02:01:30.9 gives "90".
        /// </summary>
        static string ToUnixTime(DateTime date)
        {
            TimeSpan elapsedTime = date - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
            return((int) elapsedTime.TotalSeconds).ToString();
        }
        #endregion
    }
}
