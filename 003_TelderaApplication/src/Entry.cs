/*
 * Starts the application process. Two command switches each do a single task and exit; otherwise a
 * named mutex decides whether this is the first instance. A later instance only writes an Activate
 * byte to the first instance's named pipe and ends. The first instance prepares the data and log
 * folders and the log4net configuration, starts the updater thread, the remoting log sink and the
 * pipe listener thread, and runs ApplicationController. After the message loop ends it stops the
 * listener by writing QuitListener to its own pipe, waits for both threads and releases the mutex.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Teldera.IPC;
using Teldera.TextFileManipulator;
using Teldera.Updater;
using Teldera.Utility;

namespace Teldera.Application
{
	/// <summary>
	/// Each message travels through the pipe as a single byte holding one of these values.
	/// </summary>
	public enum ApplicationMessage : byte
	{
		Activate = 0x01,
		Quit = 0x02,
		QuitListener = 0x03,
	}

	public static class Entry
	{
		/// <summary>
		/// The Global\ prefix makes the mutex visible across all sessions on a Windows machine, not
		/// only the current one.
		/// </summary>
		public const string MUTEX_NAME = @"Global\Teldera";
		private const string PIPE_NAME = @"\\.\pipe\Teldera_application";
		private const int BUFFER_SIZE = 1;
		private static ApplicationController applicationController;
		private const string INITIAL_LOG_CONFIGURATION_FILE = @"\Config\log4netConfig.xml";
		private const string LOG_FOLDER = "Log";
		private static ILog log;
		private const string CLEAN_SWITCH = "-clean";
		private const string INSTALL_LOG = "InstallLog.txt";
		private static RemotingLoggingSink remotingLoggingSink;
		private const string LOG_SINK_URI = "log";
		private const string OPEN_LOG_FOLDER_SWITCH = "-viewlogs";

		[STAThread]
		public static void Main(string[] args)
		{
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            // Control access from a non-UI thread then throws, which is why Activate and Quit in
            // ApplicationController re-post themselves to the UI thread.
            Control.CheckForIllegalCrossThreadCalls = true;

			// These switches are handled before the mutex is taken, so they also work while
			// another instance is running.
			if (args.Length >= 1 && OPEN_LOG_FOLDER_SWITCH == args[0])
			{
				//Open Explorer for log folder
				try
				{
					Process.Start("explorer.exe", ApplicationPaths.UserLogsFolder);
				}
				catch (System.ComponentModel.Win32Exception)
				{
					// No explorer.exe (not Windows): the desktop's opener shows the folder.
					Process.Start("xdg-open", ApplicationPaths.UserLogsFolder);
				}
				return;
			}

            if ((args.Length >= 1) && (args[0] == "/disable_au"))
            {
                UpdateController updateCtrl = new UpdateController();
                updateCtrl.CheckForUpdates = false;
                updateCtrl.Save();

                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
			log = null;
			try
			{
				bool firstInstance;
				// The constructor asks for ownership. firstInstance is false when another process
				// already created the mutex, and in that case this process only asks that instance
				// to show itself.
				Mutex applicationMutex = new Mutex(true, MUTEX_NAME, out firstInstance);
				if (firstInstance)
				{
					//copy old data for a fresh start if this instance is invoked with the clean switch
					if ((args.Length >= 1) && (CLEAN_SWITCH == args[0]))
					{
						foreach (string initialDataFileName in Directory.GetFiles(ApplicationPaths.InitialDataFolder))
						{
							string destFileName = ApplicationPaths.DataFolder + "\\" + new FileInfo(initialDataFileName).Name;
							File.Copy(initialDataFileName, destFileName, true);
						}

						// The user's log folder exists only after a first start.
						foreach (string logFileName in Directory.Exists(ApplicationPaths.UserLogsFolder) ? Directory.GetFiles(ApplicationPaths.UserLogsFolder) : new string[0])
						{
							if (!logFileName.EndsWith(INSTALL_LOG))
							{
								File.Delete(logFileName);
							}
						}
					}

					UpdateController updateController = new UpdateController();
					// When an update is waiting, the mutex is released before installing and Main
					// returns. If the installation throws, the empty catch lets normal startup
					// continue.
					if (updateController.UpdateReadyToInstall())
					{
						try
						{
							applicationMutex.ReleaseMutex();
							updateController.InstallUpdateIfPresent();

							return;
						}
						catch
						{
						}
					}
                    // First run only: the data folder is created and filled from the initial data
                    // without overwriting, and both data folders are recorded with
                    // InstallerUtility.
                    if (!Directory.Exists(ApplicationPaths.DataFolder))
					{
                        Directory.CreateDirectory(ApplicationPaths.DataFolder);
                        foreach (string initialDataFileName in Directory.GetFiles(ApplicationPaths.InitialDataFolder))
						{
                            string destFileName = ApplicationPaths.DataFolder + "\\" + new FileInfo(initialDataFileName).Name;
							File.Copy(initialDataFileName, destFileName);
						}
                        InstallerUtility.RecordDataFolder(ApplicationPaths.DataFolder);
                        InstallerUtility.RecordDataFolder(ApplicationPaths.UpdateDataFolder);
					}

                    if (!Directory.Exists(ApplicationPaths.Log4NetConfigFileFolder))
                    {
                        Directory.CreateDirectory(ApplicationPaths.Log4NetConfigFileFolder);
                    }

					// The folder path is joined without a separator, so it must already end in
					// one.
					String log4netFilePath = ApplicationPaths.Log4NetConfigFileFolder + "log4netConfig.xml";

					// Only when no config exists: the shipped default is copied, and
					// TextFileManipulator is asked to replace its ".." pattern with the data
					// folder path.
					if (!File.Exists(log4netFilePath))
					{
						//read from default log file and copy into config folder
						File.Copy(ApplicationPaths.BaseFolder + INITIAL_LOG_CONFIGURATION_FILE, log4netFilePath, true);
						//do the replace pattern
						TextFileManipulator.TextFileManipulator.Main(new string[] {log4netFilePath, "-replacePattern", "..", ApplicationPaths.DataFolder});
					}

                    if (!Directory.Exists(ApplicationPaths.UserLogsFolder))
				    {
                        Directory.CreateDirectory(ApplicationPaths.UserLogsFolder);
				    }

				    // LOG configuration
					log4net.Config.XmlConfigurator.Configure(new FileInfo(log4netFilePath));

					// Until this point log is null, so an exception thrown earlier is caught below
					// but not recorded.
					log = LogManager.GetLogger(typeof (Entry));

					log.Debug("[S] Teldera Startup");

					Thread updateControllerThread = new Thread(updateController.RunUpdater);
					updateControllerThread.Start();

					remotingLoggingSink = new RemotingLoggingSink();
					RemotingCommunication.InitIPCChannel();
					RemotingCommunication.RegisterService(remotingLoggingSink, LOG_SINK_URI);	

					// Set up before ApplicationController creates any window, as
					// SetUnhandledExceptionMode requires.
					ApplicationExceptionManager applicationExceptionManager = new ApplicationExceptionManager();
					applicationExceptionManager.Init();

					applicationController = new ApplicationController(updateController);
					
					// applicationController is assigned before the listener starts, because the
					// listener calls it for every Activate or Quit message.
					Thread applicationMessageListener = new Thread(ListenForMessages);
					applicationMessageListener.Start();

					applicationController.Run();
					// The listener is blocked waiting for a client, so the process connects to its
					// own pipe and sends QuitListener to end that loop before Join.
					SendMessage(ApplicationMessage.QuitListener);
					applicationMessageListener.Join();
					updateControllerThread.Join();

					RemotingCommunication.UnregisterService(remotingLoggingSink);
					RemotingCommunication.Dispose();
					// ReleaseMutex must be called by the thread that owns the mutex, which here is
					// the main thread that created it.
					applicationMutex.ReleaseMutex();
				}
				else
				{
					SendMessage(ApplicationMessage.Activate);
				}
			}
			catch (Exception exception)
			{
				if (null != log)
				{
					log.Error("An unexpected error has occured in Entry#Main.", exception);
				}
			}
			finally
			{
				AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;
			}
		}

		/// <summary>
		/// Connects to the pipe as a client and writes one byte. A handle of -1
		/// (INVALID_HANDLE_VALUE) means no instance is listening, and the message is then dropped
		/// without error.
		/// </summary>
		public static void SendMessage(ApplicationMessage applicationMessage)
		{
			IntPtr handle;
			try
			{
				handle = NativeFunctions.CreateFile(PIPE_NAME, NativeFunctions.GENERIC_WRITE, 0, IntPtr.Zero, NativeFunctions.OPEN_EXISTING, 0, IntPtr.Zero);
			}
			catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
			{
				// No Windows pipes here (Mono): the message is dropped as if no pipe were open.
				return;
			}
			if (-1 != handle.ToInt32())
			{
				IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(BUFFER_SIZE);
				byte[] data = new byte[] {(byte) applicationMessage};
				System.Runtime.InteropServices.Marshal.Copy(data, 0, buffer, BUFFER_SIZE);

				int bytesWritten = -1;
				NativeFunctions.WriteFile(handle, buffer, BUFFER_SIZE, ref bytesWritten, IntPtr.Zero);
				NativeFunctions.CloseHandle(handle);
				System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
			}
		}

		/// <summary>
		/// Two names match when both or neither have a key pair, their public keys are equal byte
		/// for byte, and their name and culture are equal. The version is never compared.
		/// </summary>
		private static bool CheckAssemblyNames(AssemblyName x, AssemblyName y)
		{
			ArgumentValidator.ValidateNotNull(x, "x");
			ArgumentValidator.ValidateNotNull(y, "y");

			if (null != x.KeyPair && null == y.KeyPair)
			{
				return false;
			}

			if (null == x.KeyPair && null != y.KeyPair)
			{
				return false;
			}

			if (null != x.KeyPair)
			{
				if (null != x.KeyPair.PublicKey && null == y.KeyPair.PublicKey)
				{
					return false;
				}

				if (null == x.KeyPair.PublicKey && null != y.KeyPair.PublicKey)
				{
					return false;
				}

				if (null != x.KeyPair.PublicKey)
				{
					if (x.KeyPair.PublicKey.Length != y.KeyPair.PublicKey.Length)
					{
						return false;
					}

					for (int i = 0; i < x.KeyPair.PublicKey.Length; ++i)
					{
						if (x.KeyPair.PublicKey[i] != y.KeyPair.PublicKey[i])
						{
							return false;
						}
					}
				}
			}

			return x.Name == y.Name && x.CultureInfo.Equals(y.CultureInfo);
		}

		/// <summary>
		/// Runs when the runtime cannot load an assembly by itself. It returns an already loaded
		/// assembly whose name matches under CheckAssemblyNames, or null to let the load fail.
		/// </summary>
		private static System.Reflection.Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			AssemblyName assemblyName = new AssemblyName(args.Name);
			System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in assemblies)
			{
				if (CheckAssemblyNames(new AssemblyName(assembly.FullName), assemblyName))
				{
					return assembly;
				}
			}

			return null;
		}

		private static void ListenForMessages()
		{
			IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(BUFFER_SIZE);
			try
			{
				// One pipe handle is reused for every client: each pass waits for a connection,
				// reads one byte and disconnects before the next. If creation returns -1 the loop
				// never runs and the thread ends, and the QuitListener message Main sends later
				// finds no pipe and is dropped.
				IntPtr pipeHandle = NativeFunctions.CreateNamedPipe(PIPE_NAME, NativeFunctions.PIPE_ACCESS_INBOUND, 6, NativeFunctions.PIPE_UNLIMITED_INSTANCES, 1, 1, 1024, NamedPipeHelper.GetSecurityDescriptor());

				byte[] data = new byte[1];
				bool listening = -1 != pipeHandle.ToInt32();
				while (listening)
				{
					int connected = NativeFunctions.ConnectNamedPipe(pipeHandle, IntPtr.Zero);
					// A zero return still counts as connected when the last error is
					// ERROR_PIPE_CONNECTED, which Windows reports when the client connected
					// between pipe creation and this call.
					if (0 != connected || NativeFunctions.ERROR_PIPE_CONNECTED == System.Runtime.InteropServices.Marshal.GetLastWin32Error())
					{
						int bytesRead = -1;
						NativeFunctions.ReadFile(pipeHandle, buffer, BUFFER_SIZE, ref bytesRead, IntPtr.Zero);
						System.Runtime.InteropServices.Marshal.Copy(buffer, data, 0, bytesRead);

						NativeFunctions.DisconnectNamedPipe(pipeHandle);

						// An ASCII '1' byte is mapped to Activate and any other byte is cast as it
						// is. Example: 0x31 becomes Activate, 0x02 becomes Quit, and a byte with
						// no matching case is ignored.
						ApplicationMessage applicationMessage = (ApplicationMessage) (byte) ('1' == data[0] ? (int)ApplicationMessage.Activate : data[0]);
						switch (applicationMessage)
						{
							case ApplicationMessage.Activate:
								applicationController.Activate();
								break;
							case ApplicationMessage.Quit:
								applicationController.Quit();
								break;
							case ApplicationMessage.QuitListener:
								listening = false;
								break;
						}
					}
					else
					{
						NativeFunctions.DisconnectNamedPipe(pipeHandle);
					}
				}
			}
			catch (Exception exception)
			{
				if (null != log)
				{
					log.Error("An unexpected error has occured in Entry while listening for messages.", exception);
				}
			}

			// Reached both after the loop ends and after the catch logs an error, so the buffer is
			// freed either way.
			System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
		}
	}
}
