// Stand-in for the Teldera update server (which can't be had): a plain static HTTP server on
// 127.0.0.1 serving update.xml and the stand-in installer (UpdateInstallerStandIn.exe, beside this
// program) as TelderaSetup.exe, from a folder it fills at start. Runs until stopped.
// Usage: UpdateServer.exe PORT [VERSION [CHECKSUM]]
//   VERSION  the version update.xml offers (default 2.2.0.0)
//   CHECKSUM the MD5 update.xml announces (default: the installer's own, upper-case hex)
// Point the updater at it with update.ini beside Teldera.Application.exe: url=http://127.0.0.1:PORT/update.xml
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace UpdateServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string version = args.Length > 1 ? args[1] : "2.2.0.0";
            string folder = Path.Combine(Path.GetTempPath(), "teldera-update-server-" + port);
            Directory.CreateDirectory(folder);
            string installer = Path.Combine(folder, "TelderaSetup.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateInstallerStandIn.exe"), installer, true);
            string checksum = args.Length > 2 ? args[2] : Md5(installer);
            File.WriteAllText(Path.Combine(folder, "update.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<updateinfo>\n  <version>" + version + "</version>\n" +
                "  <file checksum=\"" + checksum + "\" source=\"http://127.0.0.1:" + port + "/TelderaSetup.exe\"/>\n</updateinfo>\n");

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string file = Path.Combine(folder, Path.GetFileName(context.Request.Url.AbsolutePath));
                try
                {
                    if (File.Exists(file))
                    {
                        byte[] content = File.ReadAllBytes(file);
                        context.Response.ContentLength64 = content.Length;
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static string Md5(string file)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", string.Empty);
            }
        }
    }
}
