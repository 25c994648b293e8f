namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using System.Threading;
    using log4net;

    /// <summary>
    ///     Receives the message reader's replies on a named pipe. A reply is UTF-8 text, one record a
    ///     line, fields split by tabs:
    ///     <c>MAIL	file	subject	sender</c> for a message, then
    ///     <c>ATTACHMENT	original name	saved file</c> for each of its attachments.
    ///     Each connection carries one reply, which raises <see cref="OutlookItemsReceived"/> once;
    ///     an unknown record is logged and passed over.
    /// </summary>
    public class OutlookPipeListener : IDisposable {

        public const string MAIL_RECORD = "MAIL";
        public const string ATTACHMENT_RECORD = "ATTACHMENT";

        private static readonly ILog log = LogManager.GetLogger(typeof(OutlookPipeListener));

        private string pipeName;
        private Thread listenerThread;
        private volatile bool disposed;

        public event EventHandler<OutlookItemsReceivedEventArgs> OutlookItemsReceived;

        /// <summary>
        ///     Starts listening on the pipe in a background thread.
        /// </summary>
        public void Init(string pipeName) {
            ArgumentValidator.ValidateNotNullAndEmpty(pipeName, "pipeName");
            this.pipeName = pipeName;
            listenerThread = new Thread(Listen) { IsBackground = true, Name = "OutlookPipeListener" };
            listenerThread.Start();
        }

        private void Listen() {
            while (!disposed) {
                try {
                    using (NamedPipeServerStream server = new NamedPipeServerStream(pipeName, PipeDirection.In)) {
                        server.WaitForConnection();
                        if (disposed) {
                            break;
                        }
                        IList<MailItemInfo> items = Parse(new StreamReader(server, Encoding.UTF8).ReadToEnd());
                        EventHandler<OutlookItemsReceivedEventArgs> handler = OutlookItemsReceived;
                        if (handler != null) {
                            handler(this, new OutlookItemsReceivedEventArgs(items));
                        }
                    }
                } catch (Exception exception) {
                    log.Error("Error receiving mail items on the pipe " + pipeName + ".", exception);
                    Thread.Sleep(100);
                }
            }
        }

        public static IList<MailItemInfo> Parse(string reply) {
            List<MailItemInfo> items = new List<MailItemInfo>();
            List<KeyValuePair<string, string>> attachments = null;
            foreach (string line in reply.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)) {
                string[] fields = line.Split('\t');
                if (fields[0] == MAIL_RECORD && fields.Length >= 4) {
                    attachments = new List<KeyValuePair<string, string>>();
                    items.Add(new MailItemInfo { Filename = fields[1], Subject = fields[2], SenderEmailAddress = fields[3], Attachments = attachments });
                } else if (fields[0] == ATTACHMENT_RECORD && fields.Length >= 3 && attachments != null) {
                    attachments.Add(new KeyValuePair<string, string>(fields[1], fields[2]));
                } else {
                    log.Warn("Unknown record on the mail reader's pipe: " + line);
                }
            }
            return items;
        }

        /// <summary>
        ///     Stops listening: wakes the waiting pipe with a connection of its own and lets the thread end.
        /// </summary>
        public void Dispose() {
            if (disposed || listenerThread == null) {
                return;
            }
            disposed = true;
            try {
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out)) {
                    client.Connect(1000);
                }
            } catch (Exception exception) {
                log.Debug("The pipe listener was not waiting.", exception);
            }
            listenerThread.Join(2000);
        }
    }
}
