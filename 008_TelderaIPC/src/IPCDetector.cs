namespace Teldera.IPC
{
    using System;
    using System.Runtime.Remoting;
    using System.Threading;
    using log4net;
    using Teldera.Utility;

    /// <summary>
    /// Provides services for detecting and tracking another process with <see cref="IPCDetector"/>. Allows the other
    /// process to detect and wait for the calling process to end calling services provided by the item via
    /// <see cref="IPCDetectorResult"/>
    /// </summary>
    public class IPCDetector
    {
        #region Public Methods
        private static readonly ILog logger = LogManager.GetLogger(typeof(IPCDetector));
        #endregion

        #region IPCDetector
        /// <summary>
        /// Initializes a new instance of the <see cref="IPCDetector"/> class.
        /// </summary>
        /// <param name="detectorServiceURI">
        /// The detector service URI. This value must be identical to one provided to
        /// <see cref="IPCDetectorService"/> parameter while registering it via
        /// <see cref="RemotingCommunication.RegisterService"/>.
        /// </param>
        /// <param name="portName">Name of the port.</param>
        /// <param name="cachingTimeMs">The caching time (in ms).Maximum value: 2147483647 (Int32.MaxValue)</param>
        public IPCDetector(string detectorServiceURI, string portName, int cachingTimeMs)
        {
            ArgumentValidator.ValidateNotNullAndEmpty(detectorServiceURI, nameof(detectorServiceURI));
            ArgumentValidator.ValidateNotNullAndEmpty(portName, nameof(portName));
            // With zero the cache is in effect off: elapsed time is normally never below zero, so
            // every DetectService call goes to the remote side.
            ArgumentValidator.ValidateRangeInclusive(cachingTimeMs, 0, Int32.MaxValue, nameof(cachingTimeMs));
            // This only builds a proxy and contacts nothing, so an unreachable service first shows
            // up in DetectService.
            this.detectorService = RemotingCommunication.GetClient<IPCDetectorService>(detectorServiceURI,
                portName);
            this.cachingTimeMs = cachingTimeMs;
        }
        #endregion

        #region Variables
        /// <summary>The synchronised object</summary>
        private readonly object monitorObject = new object();
        /// <summary><c>true</c> if enabled, otherwise <c>false</c></summary>
        private bool isEnabled;
        /// <summary>How long the <see cref="isEnabled"/> flag may be cached (in milliseconds)</summary>
        private readonly int cachingTimeMs;
        /// <summary>Time stamp of the current <see cref="isEnabled"/>.</summary>
        private DateTime? statusUpdated;
        /// <summary>The detector service</summary>
        private readonly IPCDetectorService detectorService;
        #endregion

        #region Methods
        /// <summary>
        /// Detects whether the detection service provides services, thus operating properly. If the detection succeeds, the method
        /// signals the service on the beginning of its next service call via
        /// <see cref="IPCDetectorService.AddServiceCall"/>.This service will end at the Dispose() of the
        /// <see cref="IPCDetectorResult"/> that this method return. See this class for more details about the process.
        /// </summary>
        /// <returns><see cref="IPCDetectorResult"/> with the information whether the service is enabled.</returns>
        public IPCDetectorResult DetectService()
        {
            // Taken before the lock, so time spent waiting for the lock counts toward the cache
            // age.
            DateTime now = DateTime.Now;
            using (IDisposable softLock = LockingUtility.CreateLock(this.monitorObject)) {
                // Example: with cachingTimeMs 500 and a status stamped at 10.000 s, calls up to
                // 10.499 s reuse it. A cached result never incremented the remote counter.
                if (statusUpdated.HasValue && ((now.Subtract(statusUpdated.Value).TotalMilliseconds) < this.cachingTimeMs)) {
                    return new IPCDetectorResult(isEnabled, this, true);
                }

                // A RemotingException means the service could not be reached, and it yields a
                // disabled result. Any other failure is wrapped in IPCException, leaving the stamp
                // set and isEnabled false.
                try {
                    // Stamped before the remote call, so a failed detection is cached as disabled
                    // for as long as a success would be.
                    statusUpdated = DateTime.Now;
                    // Cleared first so a failed call cannot leave the previous enabled value in
                    // place.
                    isEnabled = false;
                    detectorService.AddServiceCall();
                    isEnabled = true;
                } catch (RemotingException) {
                } catch (Exception ex) {
                    throw new IPCException("Failed to interact with the detector service.", ex);
                }

                // Only an enabled result returned from here obliges its Dispose to call
                // RemoveServiceCall.
                return new IPCDetectorResult(isEnabled, this, false);
            }
        }

        /// <summary>
        /// Callback method from the result class
        /// </summary>
        /// <param name="result">Detection result returned by this class</param>
        internal void ReleaseCall(IPCDetectorResult result)
        {
            // Balances the AddServiceCall made for this result. Cached or disabled results never
            // incremented the counter, so they release nothing.
            if (result.IsEnable && !result.IsCached) {
                detectorService.RemoveServiceCall();
            }
        }
        #endregion
    }
    /// <summary>
    /// Result returned by <see cref="IPCDetector.DetectService"/>. Disposing this value notifies the detector service that
    /// the caller has ended an IPC sevice with the remote.
    /// </summary>
    public class IPCDetectorResult : IDisposable
    {
        #region Variables
        private readonly bool isEnabled;

        private readonly IPCDetector detector;

        private readonly bool isCached;
        #endregion

        #region IPCDetectorResult

        internal IPCDetectorResult(bool isEnabled, IPCDetector detector, bool isCached)
        {
            this.isEnabled = isEnabled;
            this.detector = detector;
            this.isCached = isCached;
        }
        #endregion

        #region properties:

        /// <summary>
        /// True if the service is cached and no remote call was made while retrieving the value.
        /// </summary>
        /// <value><c>true</c> if the result cached; otherwise,<c>false</c>.</value>
        public bool IsCached {
            get { return this.isCached; }
        }

        /// <summary>
        /// True if the service is enabled and ready to receive calls.
        /// </summary>
        /// <value><c>true</c> if the service is enabled; otherwise,<c>false</c>.</value>
        public bool IsEnable {
            get { return this.isEnabled; }
        }

        #endregion

        #region Methods

        #region IDisposable Members
        /// <summary>
        /// Disposes <see cref="IPCDetector"/> detection (see the <see cref="IPCDetector"/> for further information
        /// about the method role in the process)
        /// </summary>
        public void Dispose() {
            // Each Dispose of an enabled, non-cached result decrements the remote counter once
            // more, so dispose each result exactly once.
            detector.ReleaseCall(this);
        }
        #endregion
        #endregion
    }
    /// <summary>
    /// Provides services for detecting and tracking another process with <see cref="IPCDetector"/>. Allows the other
    /// process to detect and wait for the calling process to end calling services provided by the item via
    /// <see cref="IPCDetectorResult"/>
    /// </summary>
    public class IPCDetectorService : BaseIPCService
    {
        #region Public Methods
        /// <summary>
        /// Adds a service call to the current counter.
        /// </summary>
        public void AddServiceCall()
        {
            using(LockingUtility.CreateLock(this.monitorObject)) {
                // Counts callers between a successful DetectService and the Dispose of its result.
                // This runs in the process that hosts the service.
                this.currentCalls++;
            }
        }

        /// <summary>
        /// Removes a service call from the current counter.
        /// </summary>
        /// <exception cref="IPCException">Thrown for an attempt to remove a service call that was not added</exception>
        public void RemoveServiceCall()
        {
            using(LockingUtility.CreateLock(this.monitorObject)) {
                // A count that is already zero is refused rather than going negative.
                if (this.currentCalls > 0) {
                    this.currentCalls--;
                } else {
                    throw new IPCException("Illegal operation! Attempting to remove a service call that was not added.");
                }
                // Signal the detector that it may no longer be needed if it waits in Dispose()
                if (currentCalls == 0 && this.initiateDipsose) {
                    logger.Debug("IPCDetectorService (Last client) | notifying waiting threads.");
                    Monitor.PulseAll(this.monitorObject);
                }
            }
        }
        #endregion

        #region IPCDetectorService
        private static readonly ILog logger = LogManager.GetLogger(typeof(IPCDetectorService));
        #endregion

        #region Variables
        /// <summary>Count for the number of service call currently in process.</summary>
        private int currentCalls;
        /// <summary>The synchronized token</summary>
        private readonly object monitorObject = new object();
        private bool initiateDipsose = false;
        #endregion

        #region methods:

        /// <summary>
        /// Waits for all calls to <see cref="AddServiceCall"/> to be compensated by equal number of calls to
        /// <see cref="RemoveServiceCall"/>, thet is number of clients stoping to use the service. This method must
        /// be called only after service calls received from the <see cref="IPCDetector"/> have stopped,
        /// otherwise this method could wait for future clients, instead of active ones.
        /// </summary>
        /// <param name="maxWaitMs">Maximum wait time.</param>
        public void Dispose(int maxWaitMs)
        {
            using(LockingUtility.CreateLock(this.monitorObject)) {
                if (this.currentCalls > 0) {
                    // Set before waiting so RemoveServiceCall knows a waiter exists. Nothing in
                    // this class clears it again.
                    this.initiateDipsose = true;
                    logger.Debug("IPCDetectorService | waiting for clients to stop using...");
                    // Wait releases the lock so RemoveServiceCall can run. It returns on the pulse
                    // or after maxWaitMs, and the bool telling which is ignored.
                    Monitor.Wait(this.monitorObject, maxWaitMs);
                }
            }
        }

        #endregion
    }
}
