// Stand-in for a SharePoint server, for the SharePoint plug-in (014) to run against on this machine.
// One small site held in memory, served over HTTP with HttpListener: SOAP 1.1 at
// {site}/_vti_bin/authentication.asmx (Login), webs.asmx (GetWeb, GetWebCollection) and lists.asmx
// (GetListCollection, GetListItems, AddList, UpdateList, DeleteList, UpdateListItems, CheckOutFile,
// CheckInFile, UndoCheckOut), and PUT/GET of files. Every answer comes from what is stored.
// Sign-in: HTTP Basic, or the cookie that Login hands out; one user and password given at start.
// List rows carry ows_FileRef as the item's escaped absolute URL, ows_FSObjType as "n;#0"/"n;#1" (file/folder),
// ows_Created/ows_Modified as "n;#yyyy-MM-dd HH:mm:ss", ows_Editor and (while checked out)
// ows_CheckoutUser as "n;#user". A folder query (QueryOptions/Folder, or Where/BeginsWith FileRef)
// answers the direct children of that folder, at most rowLimit rows of them.
// Run: mono SharePointServer.exe [port] [user] [password]   (site: http://127.0.0.1:port)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace SharePointStandIn
{
    public class SharePointServer : IDisposable
    {
        const string SoapNs = "http://schemas.microsoft.com/sharepoint/soap/";

        class Node
        {
            public int Id; public string Path; public bool IsFolder; public string ListId;
            public DateTime Created, Modified; public string Editor, CheckoutUser;
            public byte[] Content; public Dictionary<string, string> Fields = new Dictionary<string, string>();
            public string Name { get { return Path.Substring(Path.LastIndexOf('/') + 1); } }
        }

        class ListInfo { public string Id, Title, Root; public int Template; }

        readonly HttpListener listener = new HttpListener();
        readonly object sync = new object();
        readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>(StringComparer.OrdinalIgnoreCase);
        readonly List<ListInfo> lists = new List<ListInfo>();
        readonly HashSet<string> cookies = new HashSet<string>();
        readonly string user, password;
        int nextId = 1;

        public string SiteUrl { get; private set; }
        public string Title = "Team Site";

        public SharePointServer(int port, string user, string password)
        {
            this.user = user; this.password = password;
            SiteUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(SiteUrl + "/");
            AddList("Documents", 101, "Shared Documents");
            AddList("Pictures", 109, "Pictures");
            AddNode("Shared Documents/Reports", true, null);
            AddNode("Shared Documents/Reports/2024", true, null);
            AddNode("Shared Documents/Welcome.txt", false, Encoding.UTF8.GetBytes("Welcome to the team site."));
            AddNode("Shared Documents/Reports/Q1.txt", false, Encoding.UTF8.GetBytes("First quarter."));
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using (var server = new SharePointServer(port, args.Length > 1 ? args[1] : "user", args.Length > 2 ? args[2] : "password"))
            {
                server.Start();
                Console.WriteLine("SharePoint stand-in at " + server.SiteUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { try { listener.Close(); } catch { } }

        /// <summary>Content of a stored file (server-relative path), or null.</summary>
        public byte[] GetFile(string path) { lock (sync) { Node n; return nodes.TryGetValue(path.Trim('/'), out n) ? n.Content : null; } }

        public string GetField(string path, string field) { lock (sync) { string v; return nodes[path.Trim('/')].Fields.TryGetValue(field, out v) ? v : null; } }

        public bool Exists(string path) { lock (sync) return nodes.ContainsKey(path.Trim('/')); }

        void AddList(string title, int template, string root)
        {
            lists.Add(new ListInfo { Id = "{" + Guid.NewGuid().ToString().ToUpper() + "}", Title = title, Root = root, Template = template });
            AddNode(root, true, null);
        }

        Node AddNode(string path, bool folder, byte[] content)
        {
            var list = lists.FirstOrDefault(l => path.Equals(l.Root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(l.Root + "/", StringComparison.OrdinalIgnoreCase));
            var n = new Node { Id = nextId++, Path = path, IsFolder = folder, ListId = list == null ? null : list.Id, Created = DateTime.Now, Modified = DateTime.Now, Editor = user, Content = content };
            nodes[path] = n;
            return n;
        }

        static string Parent(string path) { int i = path.LastIndexOf('/'); return i < 0 ? "" : path.Substring(0, i); }

        string Rel(string urlOrPath)
        {
            string p = Uri.UnescapeDataString(urlOrPath);
            if (p.StartsWith(SiteUrl, StringComparison.OrdinalIgnoreCase)) p = p.Substring(SiteUrl.Length);
            return p.Trim('/');
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request; var res = ctx.Response;
            try
            {
                string path = Rel(req.Url.AbsolutePath);
                if (path.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase) >= 0) { Reply(res, 404, "text/plain", "not a site"); return; }
                bool login = path.Equals("_vti_bin/authentication.asmx", StringComparison.OrdinalIgnoreCase);
                if (!login && !Authenticated(req))
                {
                    res.StatusCode = 401;
                    res.AddHeader("WWW-Authenticate", "Basic realm=\"SharePoint\"");
                    res.Close();
                    return;
                }
                var raw = new MemoryStream();
                req.InputStream.CopyTo(raw);
                string body = Encoding.UTF8.GetString(raw.ToArray());
                lock (sync)
                {
                    if (req.HttpMethod == "POST" && path.StartsWith("_vti_bin/", StringComparison.OrdinalIgnoreCase))
                        Soap(res, path.Substring(9).ToLower(), body, req);
                    else if (req.HttpMethod == "PUT")
                        Put(res, path, raw.ToArray());
                    else if (req.HttpMethod == "GET")
                        Get(res, path);
                    else
                        Reply(res, 405, "text/plain", "");
                }
            }
            catch (Exception ex)
            {
                try { Reply(res, 500, "text/plain", ex.Message); } catch { }
            }
        }

        bool Authenticated(HttpListenerRequest req)
        {
            var c = req.Cookies["FedAuth"];
            if (c != null && cookies.Contains(c.Value)) return true;
            string h = req.Headers["Authorization"];
            if (h == null || !h.StartsWith("Basic ")) return false;
            string[] up = Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6))).Split(new[] { ':' }, 2);
            string name = up[0].Contains("\\") ? up[0].Substring(up[0].IndexOf('\\') + 1) : up[0];
            return up.Length == 2 && name == user && up[1] == password;
        }

        static void Reply(HttpListenerResponse res, int status, string type, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            res.StatusCode = status; res.ContentType = type; res.ContentLength64 = b.Length;
            res.OutputStream.Write(b, 0, b.Length); res.Close();
        }

        void Put(HttpListenerResponse res, string path, byte[] content)
        {
            Node parent;
            if (!nodes.TryGetValue(Parent(path), out parent) || !parent.IsFolder || parent.ListId == null) { Reply(res, 409, "text/plain", "no such folder"); return; }
            Node n;
            if (!nodes.TryGetValue(path, out n)) n = AddNode(path, false, null);
            n.Content = content; n.Modified = DateTime.Now; n.Editor = user;
            Reply(res, 201, "text/plain", "");
        }

        void Get(HttpListenerResponse res, string path)
        {
            Node n;
            if (!nodes.TryGetValue(path, out n) && path != "") { Reply(res, 404, "text/plain", "not found"); return; }
            if (n != null && !n.IsFolder)
            {
                res.ContentType = "application/octet-stream"; res.ContentLength64 = n.Content.Length;
                res.OutputStream.Write(n.Content, 0, n.Content.Length); res.Close(); return;
            }
            var sb = new StringBuilder("<html><body><h1>" + SecurityElement.Escape(path == "" ? Title : path) + "</h1>");
            foreach (var c in nodes.Values.Where(x => Parent(x.Path).Equals(path, StringComparison.OrdinalIgnoreCase) && x.Path != ""))
                sb.Append("<p>" + SecurityElement.Escape(c.Name) + "</p>");
            Reply(res, 200, "text/html", sb.Append("</body></html>").ToString());
        }

        void Soap(HttpListenerResponse res, string service, string body, HttpListenerRequest req)
        {
            var doc = new XmlDocument(); doc.LoadXml(body);
            var nsm = new XmlNamespaceManager(doc.NameTable); nsm.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
            XmlElement call = (XmlElement)doc.SelectSingleNode("/s:Envelope/s:Body/*", nsm);
            string op = call.LocalName;
            Func<string, string> arg = name => { var e = call[name, SoapNs]; return e == null ? null : e.InnerText; };
            Func<string, XmlElement> node = name => call[name, SoapNs];
            string result;
            try
            {
                result = Dispatch(service, op, arg, node, req, res);
            }
            catch (SoapFault f)
            {
                Reply(res, 500, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>"
                    + SecurityElement.Escape(f.Message) + "</faultstring></soap:Fault></soap:Body></soap:Envelope>");
                return;
            }
            Reply(res, 200, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                + op + "Response xmlns=\"" + SoapNs + "\"><" + op + "Result>" + result + "</" + op + "Result></" + op + "Response></soap:Body></soap:Envelope>");
        }

        class SoapFault : Exception { public SoapFault(string m) : base(m) { } }

        string Dispatch(string service, string op, Func<string, string> arg, Func<string, XmlElement> node, HttpListenerRequest req, HttpListenerResponse res)
        {
            switch (service + "/" + op)
            {
                case "authentication.asmx/Login":
                    if (arg("username") != user || arg("password") != password)
                        return "<ErrorCode>PasswordNotMatch</ErrorCode>";
                    string token = Guid.NewGuid().ToString("N");
                    cookies.Add(token);
                    res.AppendCookie(new Cookie("FedAuth", token, "/"));
                    return "<CookieName>FedAuth</CookieName><ErrorCode>NoError</ErrorCode>";
                case "webs.asmx/GetWeb":
                    return "<Web Title=\"" + SecurityElement.Escape(Title) + "\" Url=\"" + SiteUrl + "\"/>";
                case "webs.asmx/GetWebCollection":
                    // This stub always answers an empty collection because its one site has no
                    // subsites, whereas SharePoint's GetWebCollection lists the child webs of the
                    // site it is called on.
                    return "<Webs xmlns=\"" + SoapNs + "\"/>";
                case "lists.asmx/GetListCollection":
                    return "<Lists xmlns=\"" + SoapNs + "\">" + string.Concat(lists.Select(ListXml)) + "</Lists>";
                case "lists.asmx/AddList":
                    {
                        string title = arg("listName");
                        if (lists.Any(l => l.Title.Equals(title, StringComparison.OrdinalIgnoreCase)) || nodes.ContainsKey(title)) throw new SoapFault("A list with this name already exists.");
                        AddList(title, int.Parse(arg("templateID")), title);
                        return ListXml(lists.Last());
                    }
                case "lists.asmx/UpdateList":
                    {
                        var l = FindList(arg("listName"));
                        var props = node("listProperties");
                        var p = props == null ? null : props.FirstChild as XmlElement;
                        // Only a Title attribute on the first child of listProperties is applied
                        // here and every other list property is ignored, whereas SharePoint's
                        // UpdateList also applies the other properties it is sent.
                        if (p != null && p.HasAttribute("Title")) l.Title = p.GetAttribute("Title");
                        return ListXml(l);
                    }
                case "lists.asmx/DeleteList":
                    {
                        var l = FindList(arg("listName"));
                        lists.Remove(l);
                        foreach (var k in nodes.Keys.Where(k => k.Equals(l.Root, StringComparison.OrdinalIgnoreCase) || k.StartsWith(l.Root + "/", StringComparison.OrdinalIgnoreCase)).ToList()) nodes.Remove(k);
                        return "";
                    }
                case "lists.asmx/GetListItems":
                    return GetListItems(FindList(arg("listName")), node("query"), node("queryOptions"), arg("rowLimit"));
                case "lists.asmx/UpdateListItems":
                    return UpdateListItems(FindList(arg("listName")), (XmlElement)node("updates").SelectSingleNode("*[local-name()='Batch']"));
                case "lists.asmx/CheckOutFile":
                    {
                        Node n = FindFile(arg("pageUrl"));
                        if (n == null || n.CheckoutUser != null) return "false";
                        n.CheckoutUser = user;
                        return "true";
                    }
                case "lists.asmx/CheckInFile":
                case "lists.asmx/UndoCheckOut":
                    {
                        Node n = FindFile(arg("pageUrl"));
                        if (n == null || n.CheckoutUser == null) return "false";
                        n.CheckoutUser = null;
                        if (op == "CheckInFile") { n.Modified = DateTime.Now; n.Editor = user; }
                        return "true";
                    }
            }
            throw new SoapFault("Operation not served: " + service + "/" + op);
        }

        ListInfo FindList(string name)
        {
            var l = lists.FirstOrDefault(x => x.Id.Equals(name, StringComparison.OrdinalIgnoreCase) || x.Title.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (l == null) throw new SoapFault("List does not exist.");
            return l;
        }

        Node FindFile(string url)
        {
            Node n;
            return nodes.TryGetValue(Rel(url), out n) && !n.IsFolder ? n : null;
        }

        string ListXml(ListInfo l)
        {
            return "<List ID=\"" + l.Id + "\" Title=\"" + SecurityElement.Escape(l.Title) + "\" ServerTemplate=\"" + l.Template
                + "\" DefaultViewUrl=\"/" + SecurityElement.Escape(l.Root) + "/Forms/AllItems.aspx\" WebFullUrl=\"/\"/>";
        }

        string Row(Node n)
        {
            // ows_Editor and ows_CheckoutUser always carry the lookup id 1 in this stub, whereas
            // SharePoint puts the user's own id before the ";#".
            var sb = new StringBuilder("<z:row ows_ID=\"" + n.Id + "\" ows_FSObjType=\"" + n.Id + ";#" + (n.IsFolder ? "1" : "0")
                + "\" ows_FileRef=\"" + SecurityElement.Escape(Uri.EscapeUriString(SiteUrl + "/" + n.Path))
                + "\" ows_LinkFilename=\"" + SecurityElement.Escape(n.Name)
                + "\" ows_Created=\"" + n.Id + ";#" + n.Created.ToString("yyyy-MM-dd HH:mm:ss")
                + "\" ows_Modified=\"" + n.Id + ";#" + n.Modified.ToString("yyyy-MM-dd HH:mm:ss")
                + "\" ows_Editor=\"1;#" + SecurityElement.Escape(n.Editor) + "\"");
            if (n.CheckoutUser != null) sb.Append(" ows_CheckoutUser=\"1;#" + SecurityElement.Escape(n.CheckoutUser) + "\"");
            foreach (var f in n.Fields) sb.Append(" ows_" + XmlConvert.EncodeLocalName(f.Key) + "=\"" + SecurityElement.Escape(f.Value) + "\"");
            return sb.Append("/>").ToString();
        }

        string GetListItems(ListInfo list, XmlElement query, XmlElement options, string rowLimit)
        {
            int limit;
            string folder = list.Root;
            XmlNode f = options == null ? null : options.SelectSingleNode(".//*[local-name()='Folder']");
            XmlNode v = query == null ? null : query.SelectSingleNode(".//*[local-name()='BeginsWith']/*[local-name()='Value']");
            if (f != null && f.InnerText.Length > 0) folder = Rel(f.InnerText);
            else if (v != null) folder = Rel(v.InnerText);
            // Only the direct children of the chosen folder are returned, whatever else the CAML
            // query holds. A BeginsWith value is read as a folder, and Where conditions, OrderBy
            // and ViewFields are not applied. SharePoint evaluates the condition itself, so there
            // a BeginsWith on FileRef also matches items in deeper folders.
            var rows = nodes.Values.Where(n => n.ListId == list.Id && Parent(n.Path).Equals(folder, StringComparison.OrdinalIgnoreCase)).OrderBy(n => n.Id).ToList();
            // A missing, unparsable or non-positive rowLimit returns every matching row in this
            // stub, whereas SharePoint falls back to the row limit of the list's default view.
            if (int.TryParse(rowLimit, out limit) && limit > 0) rows = rows.Take(limit).ToList();
            return "<listitems xmlns:s=\"uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882\" xmlns:dt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\" xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\" xmlns=\"" + SoapNs + "\"><rs:data ItemCount=\""
                + rows.Count + "\">" + string.Concat(rows.Select(Row)) + "</rs:data></listitems>";
        }

        string UpdateListItems(ListInfo list, XmlElement batch)
        {
            var sb = new StringBuilder("<Results xmlns=\"" + SoapNs + "\">");
            foreach (XmlElement m in batch.SelectNodes("*[local-name()='Method']"))
            {
                var fields = new Dictionary<string, string>();
                foreach (XmlElement fe in m.SelectNodes("*[local-name()='Field']")) fields[fe.GetAttribute("Name")] = fe.InnerText;
                string cmd = m.GetAttribute("Cmd"), error = null;
                Node n = null;
                string fileRef;
                if (fields.TryGetValue("FileRef", out fileRef)) nodes.TryGetValue(Rel(fileRef), out n);
                else if (fields.ContainsKey("ID")) n = nodes.Values.FirstOrDefault(x => x.ListId == list.Id && x.Id.ToString() == fields["ID"]);
                if (cmd == "New")
                {
                    string root = batch.HasAttribute("RootFolder") ? Rel(batch.GetAttribute("RootFolder")) : list.Root;
                    string path = root + "/" + fields["BaseName"];
                    Node parent;
                    if (!nodes.TryGetValue(root, out parent) || parent.ListId != list.Id) error = "The folder does not exist.";
                    else if (nodes.ContainsKey(path)) error = "An item with this name already exists.";
                    else n = AddNode(path, fields.ContainsKey("FSObjType") && fields["FSObjType"] == "1", new byte[0]);
                }
                else if (n == null || n.ListId != list.Id) error = "Item does not exist.";
                else if (cmd == "Delete")
                {
                    foreach (var k in nodes.Keys.Where(k => k.Equals(n.Path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(n.Path + "/", StringComparison.OrdinalIgnoreCase)).ToList()) nodes.Remove(k);
                }
                else if (cmd == "Update")
                {
                    string newName;
                    if (fields.TryGetValue("BaseName", out newName))
                    {
                        string ext = n.IsFolder ? "" : System.IO.Path.GetExtension(n.Path);
                        string newPath = Parent(n.Path) + "/" + newName + ext;
                        if (nodes.ContainsKey(newPath)) error = "An item with this name already exists.";
                        else
                            foreach (var k in nodes.Values.Where(x => x.Path.Equals(n.Path, StringComparison.OrdinalIgnoreCase) || x.Path.StartsWith(n.Path + "/", StringComparison.OrdinalIgnoreCase)).ToList())
                            {
                                nodes.Remove(k.Path);
                                k.Path = newPath + k.Path.Substring(n.Path.Length);
                                nodes[k.Path] = k;
                            }
                    }
                    if (error == null)
                        foreach (var kv in fields.Where(kv => kv.Key != "ID" && kv.Key != "FileRef" && kv.Key != "BaseName" && kv.Key != "FSObjType")) n.Fields[kv.Key] = kv.Value;
                    n.Modified = DateTime.Now;
                }
                else error = "Unknown command.";
                // Every failure gets the same error code in this stub, whereas SharePoint reports
                // different codes for different errors, such as an item that does not exist or a
                // name that is already taken.
                sb.Append("<Result ID=\"" + m.GetAttribute("ID") + "," + cmd + "\"><ErrorCode>" + (error == null ? "0x00000000" : "0x81020016") + "</ErrorCode>"
                    + (error == null ? (n != null && cmd != "Delete" ? Row(n) : "") : "<ErrorText>" + SecurityElement.Escape(error) + "</ErrorText>") + "</Result>");
            }
            return sb.Append("</Results>").ToString().Replace("<z:row ", "<z:row xmlns:z=\"#RowsetSchema\" ");
        }
    }
}
