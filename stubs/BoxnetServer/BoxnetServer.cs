// Stand-in for the Box.net REST server (api/1.0) that the Box.net plug-in (011) calls. It is a small working HTTP
// server on 127.0.0.1 that holds one account's folders, files, tags and comments in memory. It approves every
// ticket at once, so the plug-in's one-second token poll succeeds without a browser. It also serves the pages the
// plug-in opens in the browser (folders, files, shared links, direct shared-file links).
// Start it with `mono bin/Debug/BoxnetServer.exe [port]` (the default port is 8810). It prints a signed-in token.
// Then set TELDERA_BOXNET_URL=http://127.0.0.1:8810 for the program.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Web;
using Ionic.Zip;

namespace Teldera.Stubs.Boxnet
{
    /// <summary>A folder or a file of the account.</summary>
    public class Node
    {
        public long Id, ParentId, Updated;
        public bool IsFolder;
        public string Name, Description = "", SharedToken;
        public List<string> Tags = new List<string>();
        public byte[] Data = new byte[0];
    }

    /// <summary>A comment on a file, or a reply to a comment.</summary>
    public class Comment
    {
        public long Id, Created;
        public string Message;
        public List<Comment> Replies = new List<Comment>();
    }

    public class BoxnetServer : IDisposable
    {
        /// <summary>
        /// Every reply names this one fixed user and permission string. The stub has no other
        /// accounts and no per-item rights, unlike the real service.
        /// </summary>
        public const long UserId = 1;
        public const string Login = "user@127.0.0.1";
        public const string Permissions = "DCEGMOPSIUV";

        readonly HttpListener listener = new HttpListener();
        readonly object sync = new object();
        readonly HashSet<string> tickets = new HashSet<string>();
        readonly Dictionary<string, string> tokenByTicket = new Dictionary<string, string>();
        readonly HashSet<string> tokens = new HashSet<string>();
        readonly Dictionary<string, long> tagIds = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        long nextId = 1000;

        public readonly Dictionary<long, Node> Nodes = new Dictionary<long, Node>();
        /// <summary>Top-level comments by file id.</summary>
        public readonly Dictionary<long, List<Comment>> Comments = new Dictionary<long, List<Comment>>();
        public string BaseUrl { get; private set; }

        public BoxnetServer(int port)
        {
            Nodes[0] = new Node { Id = 0, ParentId = -1, IsFolder = true, Name = "All Files", Updated = Now() };
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (var server = new BoxnetServer(args.Length > 0 ? int.Parse(args[0]) : 8810))
            {
                Console.WriteLine("Box.net stand-in at {0}; auth token: {1}", server.BaseUrl, server.IssueToken());
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            try { listener.Close(); } catch (Exception) { }
        }

        /// <summary>Signs the account in as an approved ticket would, and returns the token.</summary>
        public string IssueToken()
        {
            lock (sync)
            {
                string token = NewKey();
                tokens.Add(token);
                return token;
            }
        }

        public long AddFolder(long parentId, string name)
        {
            lock (sync) return Add(new Node { ParentId = parentId, IsFolder = true, Name = name }).Id;
        }

        public long AddFile(long parentId, string name, byte[] data)
        {
            lock (sync) return Add(new Node { ParentId = parentId, Name = name, Data = data }).Id;
        }

        Node Add(Node node)
        {
            node.Id = nextId++;
            node.Updated = Now();
            Nodes[node.Id] = node;
            return node;
        }

        static long Now()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        static string NewKey()
        {
            return Guid.NewGuid().ToString("N");
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                NameValueCollection query = HttpUtility.ParseQueryString(context.Request.Url.Query);
                byte[] body;
                string type = "text/xml";
                lock (sync)
                {
                    if (path == "/api/1.0/rest")
                        body = Encoding.UTF8.GetBytes(Rest(query));
                    else if (path == "/api/1.0/upload")
                        body = Encoding.UTF8.GetBytes(Upload(query, context.Request));
                    else if (path.StartsWith("/api/1.0/download/"))
                    {
                        body = Download(path.Substring("/api/1.0/download/".Length).Split('/'));
                        type = "application/octet-stream";
                    }
                    else if (path.StartsWith("/api/1.0/auth/"))
                    {
                        // The page has no sign-in form, unlike the real service's. It only says
                        // whether get_ticket issued this ticket and shows an OK button.
                        bool known = tickets.Contains(path.Substring("/api/1.0/auth/".Length));
                        body = Encoding.UTF8.GetBytes("<html><body><p>" + (known ? "Access granted." : "Unknown ticket.")
                            + "</p><button id=\"teldera-auth-ok\">OK</button></body></html>");
                        type = "text/html";
                    }
                    else
                        body = Browse(path, ref type);
                }
                if (body == null)
                {
                    response.StatusCode = 404;
                    body = new byte[0];
                }
                response.ContentType = type;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { response.StatusCode = 500; } catch (Exception) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        static string Reply(string status, string payload = "")
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response><status>" + status + "</status>" + payload + "</response>";
        }

        static string E(string text)
        {
            return SecurityElement.Escape(text ?? "");
        }

        static string El(string name, object value)
        {
            return "<" + name + ">" + E(Convert.ToString(value)) + "</" + name + ">";
        }

        string UserXml()
        {
            return "<user>" + El("login", Login) + El("email", Login) + El("access_id", UserId) + El("user_id", UserId)
                + El("space_amount", 1L << 30) + El("space_used", Nodes.Values.Sum(n => (long)n.Data.Length)) + "</user>";
        }

        Node Find(NameValueCollection q, bool folder)
        {
            long id;
            Node node;
            if (long.TryParse(q[folder ? "folder_id" : "target_id"], out id) && Nodes.TryGetValue(id, out node))
                return node;
            return null;
        }

        Node Target(NameValueCollection q)
        {
            Node node = Find(q, false);
            return node != null && node.IsFolder == (q["target"] == "folder") ? node : null;
        }

        string Rest(NameValueCollection q)
        {
            string action = q["action"] ?? "";
            switch (action)
            {
                case "get_ticket":
                    string ticket = NewKey();
                    tickets.Add(ticket);
                    return Reply("get_ticket_ok", El("ticket", ticket));
                case "get_auth_token":
                    string t = q["ticket"] ?? "";
                    if (!tickets.Contains(t))
                        return Reply("get_auth_token_error");
                    if (!tokenByTicket.ContainsKey(t))
                        tokens.Add(tokenByTicket[t] = NewKey());
                    return Reply("get_auth_token_ok", El("auth_token", tokenByTicket[t]) + UserXml());
            }
            if (!tokens.Contains(q["auth_token"] ?? ""))
                return Reply("not_logged_in");

            Node node;
            switch (action)
            {
                case "get_account_info":
                    return Reply("get_account_info_ok", UserXml());
                case "logout":
                    tokens.Remove(q["auth_token"]);
                    return Reply("logout_ok");
                case "get_account_tree":
                    node = Find(q, true);
                    if (node == null || !node.IsFolder)
                        return Reply("e_folder_id");
                    return Reply("listing_ok", "<tree>" + Tree(node, q.GetValues("params[]") ?? new string[0]) + "</tree>");
                case "get_file_info":
                    node = Find(q, false);
                    if (node == null || node.IsFolder)
                        return Reply("e_access_denied");
                    return Reply("get_file_info_ok", "<info>" + El("target_id", node.Id) + El("file_name", node.Name)
                        + El("shared", node.SharedToken != null ? 1 : 0) + El("description", node.Description)
                        + El("updated", node.Updated) + El("size", node.Data.Length) + "</info>");
                case "create_folder":
                    long parentId;
                    Node parent;
                    if (!long.TryParse(q["parent_id"], out parentId) || !Nodes.TryGetValue(parentId, out parent) || !parent.IsFolder)
                        return Reply("e_no_parent_folder");
                    string name = q["name"] ?? "";
                    if (name.Trim().Length == 0)
                        return Reply("e_no_folder_name");
                    if (Children(parent).Any(n => n.IsFolder && n.Name == name))
                        return Reply("s_folder_exists");
                    node = Add(new Node { ParentId = parentId, IsFolder = true, Name = name });
                    if (q["share"] == "1")
                        node.SharedToken = NewKey();
                    return Reply("create_folder_ok", "<folder>" + El("folder_id", node.Id) + El("folder_name", node.Name)
                        + El("user_id", UserId) + El("shared", node.SharedToken != null ? 1 : 0)
                        + El("shared_link", SharedLink(node)) + "</folder>");
            }

            node = Target(q);
            if (node == null && action != "get_comments" && action != "add_comment" && action != "delete_comment")
                return Reply("e_access_denied");
            switch (action)
            {
                case "rename":
                    string newName = q["new_name"] ?? "";
                    if (newName.Trim().Length == 0)
                        return Reply("e_no_name");
                    node.Name = newName;
                    node.Updated = Now();
                    return Reply("rename_ok");
                case "delete":
                    if (node.Id == 0)
                        return Reply("e_delete_node");
                    Remove(node);
                    return Reply("delete_ok");
                case "move":
                case "copy":
                    long destId;
                    Node dest;
                    if (!long.TryParse(q["destination_id"], out destId) || !Nodes.TryGetValue(destId, out dest) || !dest.IsFolder
                        || node.Id == 0 || IsInside(dest, node))
                        return Reply(action == "move" ? "e_move_node" : "e_copy_node");
                    if (action == "move")
                        node.ParentId = destId;
                    else
                        CopyInto(node, destId);
                    return Reply("s_" + action + "_node");
                case "public_share":
                    if (node.SharedToken == null)
                        node.SharedToken = NewKey();
                    return Reply("s_publish_ok", El("shared_link", node.SharedToken));
                case "public_unshare":
                    node.SharedToken = null;
                    return Reply("s_unpublish_ok");
                case "set_tag":
                    node.Tags = (q.GetValues("tags[]") ?? new string[0]).Where(x => x.Trim().Length > 0).Distinct().ToList();
                    foreach (string tag in node.Tags)
                        if (!tagIds.ContainsKey(tag))
                            tagIds[tag] = nextId++;
                    return Reply("set_tag_ok");
                case "set_description":
                    node.Description = q["description"] ?? "";
                    return Reply("set_description_ok");
                case "get_comments":
                    node = Find(q, false);
                    if (node == null || node.IsFolder)
                        return Reply("e_access_denied");
                    List<Comment> list;
                    Comments.TryGetValue(node.Id, out list);
                    return Reply("get_comments_ok", "<comments>" + string.Concat((list ?? new List<Comment>()).Select(c => CommentXml(c, "comment"))) + "</comments>");
                case "add_comment":
                    string message = q["message"] ?? "";
                    if (message.Trim().Length == 0)
                        return Reply("add_comment_error");
                    List<Comment> into = ReplyList(q["target_id"]);
                    node = Find(q, false);
                    if (into == null && node != null && !node.IsFolder)
                    {
                        if (!Comments.TryGetValue(node.Id, out into))
                            Comments[node.Id] = into = new List<Comment>();
                    }
                    if (into == null)
                        return Reply("add_comment_error");
                    var comment = new Comment { Id = nextId++, Message = message, Created = Now() };
                    into.Add(comment);
                    return Reply("add_comment_ok", CommentXml(comment, "comment"));
                case "delete_comment":
                    long commentId;
                    long.TryParse(q["target_id"], out commentId);
                    foreach (List<Comment> l in Comments.Values)
                        if (RemoveComment(l, commentId))
                            return Reply("delete_comment_ok");
                    return Reply("delete_comment_error");
            }
            return Reply("wrong_input");
        }

        /// <summary>The replies of the comment with this id (when the id names a comment).</summary>
        List<Comment> ReplyList(string id)
        {
            long commentId;
            if (!long.TryParse(id, out commentId))
                return null;
            Func<IEnumerable<Comment>, Comment> find = null;
            find = cs => cs.Select(c => c.Id == commentId ? c : find(c.Replies)).FirstOrDefault(c => c != null);
            Comment found = find(Comments.Values.SelectMany(l => l));
            return found == null ? null : found.Replies;
        }

        static bool RemoveComment(List<Comment> list, long id)
        {
            return list.RemoveAll(c => c.Id == id) > 0 || list.Any(c => RemoveComment(c.Replies, id));
        }

        string CommentXml(Comment c, string tag)
        {
            return "<" + tag + ">" + El("item_id", c.Id) + El("message", c.Message) + El("user_id", UserId)
                + El("username", Login) + El("created", c.Created) + El("avatar_url", BaseUrl + "/avatar.png")
                + (c.Replies.Count > 0 ? "<replies>" + string.Concat(c.Replies.Select(r => CommentXml(r, "reply"))) + "</replies>" : "")
                + "</" + tag + ">";
        }

        IEnumerable<Node> Children(Node folder)
        {
            return Nodes.Values.Where(n => n.ParentId == folder.Id && n.Id != folder.Id).ToList();
        }

        bool IsInside(Node folder, Node ancestor)
        {
            for (Node n = folder; n != null; n = n.ParentId >= 0 && Nodes.ContainsKey(n.ParentId) ? Nodes[n.ParentId] : null)
                if (n.Id == ancestor.Id)
                    return true;
            return false;
        }

        void Remove(Node node)
        {
            foreach (Node child in Children(node))
                Remove(child);
            Nodes.Remove(node.Id);
            Comments.Remove(node.Id);
        }

        void CopyInto(Node node, long parentId)
        {
            Node copy = Add(new Node { ParentId = parentId, IsFolder = node.IsFolder, Name = node.Name, Description = node.Description,
                Tags = new List<string>(node.Tags), Data = node.Data });
            foreach (Node child in Children(node))
                CopyInto(child, copy.Id);
        }

        string SharedLink(Node node)
        {
            return node.SharedToken == null ? "" : BaseUrl + "/s/" + node.SharedToken;
        }

        /// <summary>
        /// The folder as XML. Flags: onelevel/simplecall (no grandchildren), nofiles/onlyfolders, nozip/zip (plain XML
        /// instead of the base64 zip with one entry).
        /// </summary>
        string Tree(Node folder, string[] flags)
        {
            Func<string, bool> has = f => flags.Contains(f);
            string xml = FolderXml(folder, has("onelevel") || has("simplecall") ? 1 : int.MaxValue, has("nofiles") || has("onlyfolders"));
            if (has("nozip") || has("zip"))
                return xml;
            using (var zip = new ZipFile())
            using (var stream = new MemoryStream())
            {
                zip.AddEntry("tree.xml", Encoding.UTF8.GetBytes(xml));
                zip.Save(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        string Attributes(Node n)
        {
            return " id=\"" + n.Id + "\" user_id=\"" + UserId + "\" description=\"" + E(n.Description) + "\" shared=\""
                + (n.SharedToken != null ? 1 : 0) + "\" shared_link=\"" + E(SharedLink(n)) + "\" updated=\"" + n.Updated
                + "\" has_collaborators=\"0\" permissions=\"" + Permissions + "\""
                + (n.IsFolder ? "" : " size=\"" + n.Data.Length + "\"");
        }

        string TagsXml(Node n)
        {
            return "<tags>" + string.Concat(n.Tags.Select(t => "<tag id=\"" + tagIds[t] + "\"/>")) + "</tags>";
        }

        string FolderXml(Node folder, int depth, bool noFiles)
        {
            var sb = new StringBuilder("<folder name=\"" + E(folder.Name) + "\"" + Attributes(folder) + ">" + TagsXml(folder));
            List<Node> children = Children(folder).OrderBy(n => n.Id).ToList();
            if (!noFiles)
            {
                sb.Append("<files>");
                foreach (Node f in children.Where(n => !n.IsFolder))
                    sb.Append("<file file_name=\"" + E(f.Name) + "\"" + Attributes(f) + ">" + TagsXml(f) + "</file>");
                sb.Append("</files>");
            }
            sb.Append("<sub_folders>");
            foreach (Node sub in children.Where(n => n.IsFolder))
                sb.Append(depth > 1 ? FolderXml(sub, depth - 1, noFiles)
                    : "<folder name=\"" + E(sub.Name) + "\"" + Attributes(sub) + ">" + TagsXml(sub) + "</folder>");
            return sb.Append("</sub_folders></folder>").ToString();
        }

        /// <summary>
        /// The pages the plug-in opens in the browser: a folder or file (/files/0/f/ID[/1/f_ID]), a shared item
        /// (/shared/TOKEN) and a shared file's content (/public/static/TOKEN.EXT).
        /// </summary>
        byte[] Browse(string path, ref string type)
        {
            string[] parts = path.Trim('/').Split('/');
            Node node = null;
            long id;
            if (parts[0] == "files" && parts.Length >= 4 && long.TryParse(parts[parts.Length - 1].Replace("f_", ""), out id))
                Nodes.TryGetValue(id, out node);
            else if ((parts[0] == "shared" && parts.Length == 2) || (path.StartsWith("/public/static/") && parts.Length == 3))
                node = Nodes.Values.FirstOrDefault(n => n.SharedToken != null && n.SharedToken == parts[parts.Length - 1].Split('.')[0]);
            if (node == null)
                return null;
            if (parts[0] == "public")
            {
                type = "application/octet-stream";
                return node.IsFolder ? null : node.Data;
            }
            type = "text/html";
            return Encoding.UTF8.GetBytes("<html><body><h1>" + E(node.Name) + "</h1><ul>"
                + string.Concat(Children(node).Select(n => "<li>" + E(n.Name) + "</li>")) + "</ul></body></html>");
        }

        byte[] Download(string[] parts)
        {
            long id;
            Node node;
            if (parts.Length != 2 || !tokens.Contains(parts[0]) || !long.TryParse(parts[1], out id)
                || !Nodes.TryGetValue(id, out node) || node.IsFolder)
                return null;
            return node.Data;
        }

        /// <summary>A multipart/form-data POST holding the file in the part named "file".</summary>
        string Upload(NameValueCollection q, HttpListenerRequest request)
        {
            if (!tokens.Contains(q["auth_token"] ?? ""))
                return Reply("not_logged_in");
            Node folder = Find(q, true);
            if (folder == null || !folder.IsFolder)
                return Reply("upload_some_files_failed");
            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string contentType = request.ContentType ?? "";
            int b = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0)
                return Reply("upload_some_files_failed");
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(b + 9).Trim('"'));
            Encoding latin = Encoding.GetEncoding("ISO-8859-1");
            string text = latin.GetString(body);
            string sep = latin.GetString(boundary);
            var files = new StringBuilder();
            foreach (string part in text.Split(new[] { sep }, StringSplitOptions.None))
            {
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0)
                    continue;
                string headers = part.Substring(0, headerEnd);
                int fn = headers.IndexOf("filename=\"", StringComparison.OrdinalIgnoreCase);
                if (fn < 0 || headers.IndexOf("name=\"file\"", StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                string fileName = Path.GetFileName(Encoding.UTF8.GetString(latin.GetBytes(
                    headers.Substring(fn + 10, headers.IndexOf('"', fn + 10) - fn - 10))).Replace('\\', '/'));
                string content = part.Substring(headerEnd + 4);
                if (content.EndsWith("\r\n"))
                    content = content.Substring(0, content.Length - 2);
                byte[] data = latin.GetBytes(content);
                Node node = Children(folder).FirstOrDefault(n => !n.IsFolder && n.Name == fileName);
                if (node == null)
                    node = Add(new Node { ParentId = folder.Id, Name = fileName });
                node.Data = data;
                node.Updated = Now();
                if (q["share"] == "1" && node.SharedToken == null)
                    node.SharedToken = NewKey();
                files.Append("<file file_name=\"" + E(node.Name) + "\" id=\"" + node.Id + "\" folder_id=\"" + folder.Id
                    + "\" shared=\"" + (node.SharedToken != null ? 1 : 0) + "\" public_name=\"" + E(node.SharedToken)
                    + "\" size=\"" + data.Length + "\"/>");
            }
            return files.Length == 0 ? Reply("upload_some_files_failed") : Reply("upload_ok", "<files>" + files + "</files>");
        }
    }
}
