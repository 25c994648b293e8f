using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Teldera.Utility;

namespace Teldera.IPC
{
    /// <summary>
    /// Provides basic methods for communication via .NET remoting.
    /// </summary>
    public static class RemotingCommunication
    {
        /// <summary>THe default port name TelderaApplication (and components) are using to communicate.</summary>
        public const string TELDERA_APP_IPC_PORT_NAME = "teldera";
        /// <summary>
        /// Name of the channel, by which Dispose finds it again.
        /// </summary>
        private const string CHANNEL_NAME = "ipc://89c14d00-ca72-4d42-b7da-8e187783623c";

        #region Registration operations

        /// <summary>
        /// Rregisters a service at a specific service URI.
        /// </summary>
        /// <param name="service">Service to register</param>
        /// <param name="serviceURI">Service URI to register the service at. Problems will occur if the service
        /// URI is not identical on the service and client side.</param>
        /// <exception cref="IPCException">Thrown when the service registration fails.</exception>
        public static void RegisterService(BaseIPCService service, string serviceURI)
        {
            ArgumentValidator.ValidateNotNull(service, "service");
            ArgumentValidator.ValidateNotNullAndEmpty(serviceURI, "serviceURI");

            try {
                RemotingServices.Marshal(service, serviceURI);
            }
            catch(Exception ex) {
                throw new IPCException(String.Format(
                    "Failed to register service '{0}' at URI '{1}'.", service, serviceURI), ex);
            }
        }

        #endregion

        #region Channels

        /// <summary>
        /// Initializes the inter proccess communication chanell with the default port name.
        /// </summary>
        /// <exception cref="IPCException">Thrown in case of error.</exception>
        public static void InitIPCChannel()
        {
            InitIPCChannel(TELDERA_APP_IPC_PORT_NAME);
        }

        /// <summary>
        /// Initializes the inter proccess communication chanell. 
        /// </summary>
        /// <param name="portName">Interprocess communication port name.</param>
        /// <exception cref="IPCException">Thrown in case of error.</exception>
        public static void InitIPCChannel(String portName)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(portName, "portName");
            registerIpcChannel(portName);
        }

        /// <summary>
        /// Registers a new inter process communication channel.
        /// </summary>
        /// <param name="portName">Port name to register the channel with</param>
        private static void registerIpcChannel(string portName)
        {
            IDictionary ipcProperties = new Hashtable();
            ipcProperties["portName"] = portName;
            ipcProperties["name"] = CHANNEL_NAME;
            // Client channel parameters
            BinaryClientFormatterSinkProvider ipcClientChannelProvider =
                new BinaryClientFormatterSinkProvider();
            // Server channel parameters. The services take only plain serializable data (log events),
            // so the server deserializes at the Low filter level, which refuses object references,
            // delegates and other types that could run code in this process.
            BinaryServerFormatterSinkProvider ipcServerChannelProvider =
                new BinaryServerFormatterSinkProvider {
                    TypeFilterLevel = TypeFilterLevel.Low
                };
            var channel = new IpcChannel(ipcProperties, ipcClientChannelProvider, ipcServerChannelProvider);
            // Register the channel.
            ChannelServices.RegisterChannel(channel, false);
        }

        /// <summary>
        /// Unregisters and disposes the channel. Call this methond only if no IPC communication is required. Fail
        /// to do so will result with IPC exceptions between processes.
        /// </summary>
        public static void Dispose()
        {
            IChannel ipcChannel = ChannelServices.GetChannel(CHANNEL_NAME);

            if (ipcChannel != null) {
                ChannelServices.UnregisterChannel(ipcChannel);
            }
        }

        /// <summary>
        /// Retrieves IPC client with default port name teldera.
        /// </summary>
        /// <typeparam name="T">IPC client to retrieve</typeparam>
        /// <param name="serviceURI">Service URI to retrieve the client from. This URI must match the one used
        /// while <see cref="RegisterService"/></param>
        public static T GetClient<T>(string serviceURI) where T : BaseIPCService
        {
            return GetClient<T>(serviceURI, TELDERA_APP_IPC_PORT_NAME);
        }

        /// <summary>
        /// Retrieves IPC client from the REMOTE side.
        /// </summary>
        /// <typeparam name="T">IPC object/serviceT to retrieve</typeparam>
        /// <param name="serviceURI">Service URI to retrieve the client from. This URI must match the one used
        /// while <see cref="RegisterService"/></param>
        /// <param name="portName">Port name to retrieve the client from. Use default name teldera.</param>
        /// <exception cref="ArgumentNullException">Thrown when portName is null or empty string.</exception>
        /// <exception cref="IPCException">Thrown when getting the client fails.</exception>
        /// <returns>Requested client or null if there is no client registered at specified URI.</returns>
        public static T GetClient<T>(String serviceURI, String portName) where T : BaseIPCService
        {
            ArgumentValidator.ValidateNotNullAndEmpty(serviceURI, "serviceURI");

            try {
                return (T)Activator.GetObject(typeof(T), "ipc://" + portName + "/" + serviceURI);
            } catch(Exception ex) {
                throw new IPCException(
                    String.Format("Failed to get remote client for interface '{0}' at service URI {1}.",
                        typeof(T).FullName, serviceURI), ex);
            }
        }

        #endregion

        #region Deregistration operations
        /// <summary>
        /// Deregistrs a service. After deregistration service will no longer react on remoting calls from the client.
        /// </summary>
        /// <param name="service">Service to unregister</param>
        /// <exception cref="IPCException">Thrown when the deregistration fails.</exception>
        public static void UnregisterService(BaseIPCService service)
        {
            ArgumentValidator.ValidateNotNull(service, "service");
            try {
                RemotingServices.Disconnect(service);
            } catch(Exception ex) {
                throw new IPCException("Failed to unregister service", ex);
            }
        }

        #endregion

    }
}
