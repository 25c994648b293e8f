namespace Teldera.IPC
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using Microsoft.Win32.SafeHandles;
    using Teldera.Utility;
    using log4net;

    /// <summary>
    /// named pipe server, supports multilple pipes and multiple clients
    /// </summary>
    public class TelderaPipeServer
    {
        #region Externals

        /// <summary>
        /// CreateNamedPipe - Creates an instance of a named pipe and returns
        /// a handle for subsequent pipe operations.
        /// </summary>
        /// <param name="pipeName">pipe name to created (prepended with \\.\pipe\)</param>
        /// <param name="dwOpenMode">Open mode for the pipe: combination of PIPE_ACCESS_DUPLEX  or PIPE_ACCESS_INBOUND or PIPE_ACCESS_OUTBOUND 
        /// and FILE_FLAG_WRITE_THROUGH or FILE_FLAG_OVERLAPPED.</param>
        /// <param name="dwPipeMode">Type of pipe (PIPE_TYPE_MESSAGE or PIPE_TYPE_BYTE) and enume (PIPE_READMODE_MESSAGE or PIPE_READMODE_BYTE), 
        /// block or nowait mode (PIPE_WAIT or PIPE_NOWAIT)</param>
        /// <param name="nMaxInstances">Maximum number of pipe instances</param>
        /// <param name="nOutBufferSize">Specifies the number of bytes reserved for the output buffer.</param>
        /// <param name="nInBufferSize">Specifies the number of bytes reserved for the input buffer.</param>
        /// <param name="nDefaultTimeOut">Using the CallNamedPipe function</param>
        /// <param name="lpSecurityAttributes">Security attributes pointer</param>
        /// <returns>Return a handle to instance of a named pipe</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern SafeFileHandle CreateNamedPipe(string pipeName, uint dwOpenMode,
            uint dwPipeMode, uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize,
            uint nDefaultTimeOut, IntPtr lpSecurityAttributes);

        /// <summary>
        /// ConnectNamedPipe - Enables a named pipe server process to wait for a client process to connect to an instance of a named pipe. 
        /// </summary>
        /// <param name="hNamedPipe">specifies the handle at the server end of the named pipe</param>
        /// <param name="lpOverlapped">specifies how determines how the function operates</param>
        /// <returns>Returns nonzero if success or zero if failed</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int ConnectNamedPipe(SafeFileHandle hNamedPipe, IntPtr lpOverlapped);

        /// <summary>
        /// DisconnectNamedPipe - Disconnects the server end of a named pipe instance from a client process.
        /// </summary>
        /// <param name="hNamedPipe">Pipe handler</param>
        /// <returns>Returns true if success or false if failed</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DisconnectNamedPipe(SafeFileHandle hNamedPipe);

        /// <summary>
        /// CloseHandle - Closes an open object handle.
        /// </summary>
        /// <param name="handle">A valid handle to an open object</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(SafeFileHandle handle);

        /// <summary>
        /// FlushFileBuffers - Flushes the buffers of a specified file 
        /// and causes all buffered data to be written to a file.
        /// </summary>
        /// <param name="handle">Handle to the file whose buffers are to be flushed</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FlushFileBuffers(SafeFileHandle handle);

        #endregion

        #region IPC Constants

        /// <summary>
        /// Use this flag for openMode to specify the flow of data through the pipe is bidirectional.
        /// </summary>
        public const uint DUPLEX = 0x00000003,
            /// <summary>
            /// Use this flag for openMode to specify that the caller will request overlapped operations 
            /// for any input or output using this pipe. This is recommended 
            /// when you want to perform input and output on multiple pipes at the same time without 
            /// creating multiple threads for each pipe.
            /// </summary>
            FILE_FLAG_OVERLAPPED = 0x40000000,

            /// <summary>
            /// Use this flag for pipeMode to specify the pipe in message mode, that is, data is written
            /// to the pipe as a stream of messages.
            /// </summary>
            PIPE_TYPE_MESSAGE = 0x00000004;

        #endregion

        #region constructor / dispose

        /// <summary>
        /// Constructor for pipe server
        /// </summary>
        /// <param name="pipeName">Named of the pipe - acctually on a URI which is built here ("\\\\\\.\\pipe\\" + value, ex: "\\\\\\.\\pipe\\testpipe" for pipeName = "testpipe")</param>
        /// <param name="maxPipeInstances">specify the max instances you wish to run your pipe on (max 255)</param>
        public TelderaPipeServer(string pipeName, uint maxPipeInstances)
        {
            // Passed to CreateNamedPipe unchanged, so it must already be the full \\.\pipe\ path.
            this.pipeName = pipeName;
            // Passed to every CreateNamedPipe call. Once that many instances exist, creation fails
            // and the accept loop stops for good.
            this.maxPipeInstances = maxPipeInstances;
            this.clients = new List<Client>();
        }

        #endregion

        #region events

        /// <summary>
        /// The delegate that you must implement in order
        /// to response to the incoming message
        /// </summary>
        /// <param name="client">specified the client you will receive messages from</param>
        /// <param name="message">the incoming message in sting format</param>
        public delegate void MessageReceivedHandler(Client client, string message);

        /// <summary>
        /// Occurs when this pip receive a message
        /// </summary>
        public event MessageReceivedHandler MessageReceived
        {
            add
            {
                // Lock-free add: retries until no other thread replaced the delegate between the
                // read and the CompareExchange.
                MessageReceivedHandler p = messageReceived;
                MessageReceivedHandler c;
                do
                {
                    c = p;
                    MessageReceivedHandler d
                        = (MessageReceivedHandler)Delegate.Combine(c, value);
                    p = Interlocked.CompareExchange(ref messageReceived, d, c);
                } while (p != c);
            }
            remove
            {
                // Same retry loop as add, so a concurrent add or remove is never lost.
                MessageReceivedHandler p = messageReceived;
                MessageReceivedHandler c;
                do
                {
                    c = p;
                    MessageReceivedHandler d
                        = (MessageReceivedHandler)Delegate.Remove(c, value);
                    p = Interlocked.CompareExchange(ref messageReceived, d, c);
                } while (p != c);
            }
        }

        #endregion

        #region pipe management

        /// <summary>
        /// Starts the pipe server
        /// </summary>
        public void Start()
        {
            // Each call replaces thr, so Stop joins only the most recently started accept thread.
            thr = new Thread(new ThreadStart(ThrStart));
            thr.Start();
        }

        /// <summary>
        /// Stops the pipe server
        /// </summary>
        public void Stop()
        {
            lock (clients)
            {
                foreach (Client o in clients)
                {
                    // FlushFileBuffers blocks until the client has read pending output, then the
                    // instance is disconnected and closed.
                    FlushFileBuffers(o.Handle);
                    DisconnectNamedPipe(o.Handle);
                    CloseHandle(o.Handle);
                }
            }

            try
            {
                // handle is the latest instance the accept loop created. Exceptions are swallowed
                // so Join is still reached.
                DisconnectNamedPipe(handle);
                CloseHandle(handle);
            }
            catch { }

            // Returns only after the accept loop ends, which happens only when creating or
            // connecting an instance fails or throws.
            if (thr != null)
                thr.Join();
        }

        /// <summary>
        /// The thread that creates and waits for new clients
        /// </summary>
        private void ThrStart()
        {
            try
            {
                while (true)
                {
                    // A new instance for every client, since the previous handle now belongs to
                    // that client's Client object. Pipe mode 0 is byte type, byte read mode and
                    // blocking, so message boundaries are not kept.
                    handle = CreateNamedPipe(
                        pipeName,
                        FILE_FLAG_OVERLAPPED | DUPLEX,
                        0,
                        maxPipeInstances,
                        PipeObjectSize,
                        PipeObjectSize,
                        0,
                        NamedPipeHelper.GetSecurityDescriptor());

                    // Any creation failure ends accepting for good, with no retry.
                    if (handle.IsInvalid)
                        break;

                    // Blocks this thread until a client connects to this instance.
                    int result = ConnectNamedPipe(handle, System.IntPtr.Zero);

                    // A client that connected before ConnectNamedPipe was called is accepted too.
                    if (result == 0 && Marshal.GetLastWin32Error() != NativeFunctions.ERROR_PIPE_CONNECTED)
                        break;

                    Client o = new Client();
                    o.Handle = handle;

                    lock (clients)
                    {
                        clients.Add(o);
                    }

                    // One reader thread per client, while the loop goes on to create the next
                    // instance.
                    Thread pipeThr = new Thread(new ParameterizedThreadStart(ThrPipe));
                    pipeThr.Start(o);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Caught exception while starting up client pipe.", ex);
            }
        }

        /// <summary>
        /// the thread of each client - reading the new messages (sync mode)
        /// </summary>
        /// <param name="pipeInstance">client pipe instance</param>
        private void ThrPipe(object pipeInstance)
        {
            try
            {
                Client o = (Client)pipeInstance;
                // isAsync true matches the FILE_FLAG_OVERLAPPED flag the instance was created
                // with.
                o.ClientStream = new FileStream(o.Handle, FileAccess.ReadWrite, PipeObjectSize, true);
                byte[] buffer = new byte[PipeObjectSize];

                while (true)
                {
                    int bytesRead = 0;
                    
                    try
                    {
                        // In byte mode one Read can return part of a message or several joined, up
                        // to 4096 bytes.
                        bytesRead = o.ClientStream.Read(buffer, 0, PipeObjectSize);
                    }
                    catch { break; } //probably client disconnected

                    // Zero bytes means the client closed its end.
                    if (bytesRead == 0)
                        break;

                    // Decoded as UTF-16LE, the encoding SendMessage writes with.
                    string msg = Encoding.Unicode.GetString(buffer, 0, bytesRead);

                    //cutting the trailing zeros
                    StringBuilder sb = new StringBuilder();
                    // Everything after the first NUL is dropped. This strips padding from
                    // fixed-size client buffers, but it also cuts a message that contains a NUL.
                    foreach (char c in msg)
                    {
                        if (c == '\0')
                            break;
                        else
                            sb.Append(c);
                    }
                    msg = sb.ToString();

                    // Handlers run on this client's thread one message at a time. With no handler
                    // the message is dropped.
                    if (messageReceived != null)
                        messageReceived(o, msg);
                }

                //client disconnected
                FlushFileBuffers(o.Handle);
                DisconnectNamedPipe(o.Handle);
                o.ClientStream.Close();
                lock (clients)
                {
                    // Stop only flushes and closes clients still in this list.
                    clients.Remove(o);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Caught exception while starting thread for client on a pipe.", ex);
            }
        }

        #endregion

        /// <summary>
        /// SendMessage to the same client
        /// </summary>
        /// <param name="client">client wich to send the message</param>
        /// <param name="message">the message string to be sent</param>
        public void SendMessage(Client client, string message)
        {
            // No terminator or length prefix is added. ClientStream must already have been created
            // by the client's reader thread.
            byte[] buffer = Encoding.Unicode.GetBytes(message);
            client.ClientStream.Write(buffer, 0, buffer.Length);
            client.ClientStream.Flush();
        }

        /// <summary>
        /// Pipe internals
        /// </summary>
        private const int PipeObjectSize = 4096;
        private readonly string pipeName;
        private readonly uint maxPipeInstances;
        private readonly List<Client> clients;
        private Thread thr;
        private SafeFileHandle handle;
        /// <summary>
        /// Reader threads read this without a lock, and it changes only through the CompareExchange
        /// loops in MessageReceived.
        /// </summary>
        private MessageReceivedHandler messageReceived;

        private static readonly ILog logger = LogManager.GetLogger(typeof(TelderaPipeServer));
    }
}
