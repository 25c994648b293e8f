using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Reflection;

using Teldera.Utility;

using Teldera.UI.Framework;
using Teldera.Plugin.DataSource;

namespace Teldera.UI.Controllers
{

	#region Class UsageLogController
    
	public class UsageLogController : BaseController
	{

        // Constructors
        public UsageLogController(DataSourcePluginLoader pluginLoader)
            : base("UsageLogController", VALROLIA_CONTROLLERS)
		{
            ArgumentValidator.ValidateNotNull(pluginLoader, "pluginLoader");

            _pluginLoader = pluginLoader;
        }

        // Redeclarations
        public new const string NAME = "UsageLogController";

		// Data members
        private readonly DataSourcePluginLoader _pluginLoader;
        private Thread thread = null;
        private string id = string.Empty;

        // helpers	
        private void Log()
        {
            // Logging starts only once per instance. A second call throws.
            if (thread!=null)
                throw new InvalidOperationException("The thread has already been logging.");
            
            thread = new Thread (new ThreadStart(delegate() {
				
				// Sleep for 10 seconds before doing anything
				// This is useful to avoid delaying the startup time, which is bad
				// as this should be completely useless to the user
				try
				{
					// The first report waits 10 seconds. An interrupt during this wait, as Dispose
					// sends, ends the thread without reporting.
					Thread.Sleep (10000);
				} catch (ThreadInterruptedException) {
					return;
				}
				
				bool success;
				
				// Reports repeat until Disposed becomes true.
				while (!Disposed) {
					success = true;
					
					using (WebClient client = new WebClient())
					{
						// Log
						try
                        {
                            IList<string> allPluginNames = new List<string>();
                            IList<string> configuredPluginNames = new List<string>();

                             foreach (IDataSourcePlugin plugin in _pluginLoader.AllPlugins.Values )
                            {
                                allPluginNames.Add(plugin.Name);
                                if (plugin.Configured)
                                    configuredPluginNames.Add(plugin.Name);
                            }


                            // All plugin names and the configured ones are sent comma-joined,
                            // along with the stored id and a three-part assembly version. Any
                            // failure, including a timeout, only marks the attempt as failed.
                            client.DownloadString(String.Format("http://usage.vendor.example/log_version3.php?{0}", String.Format("id={0}&allplugins={1}&configuredplugins={2}&VERSION={3}", id, string.Join(",",allPluginNames.ToArray()), string.Join(",", configuredPluginNames.ToArray()),Assembly.GetExecutingAssembly().GetName().Version.ToString(3)))); // FORMAT: "id=123&allplugins=Plugin1,Plugin2,Plugin3&configuredplugins=Plugin1,Plugin2"
						}
						catch 
						{
							// A timeout occurred or something else happened 
							// which must be handled by this plugin - 
							// Teldera won't mind.
							success = false;
						}
					}
					
					// Now check for disposal
					if (!Disposed)
					{
						try
						{
							// Sleep for either 24 hours or 1 hour,
							// depending on whether logging was a success or not
							Thread.Sleep (success ? 1000 * 3600 * 24 : 1000 * 3600);
						}
						catch (ThreadInterruptedException)
						{
						}
					}
				}
			}));
			
			thread.Start ();
        }

		// Inherited Members
        private static readonly string[] VALROLIA_CONTROLLERS = new string[] { };

		public override void Init(Model model, View view, IDictionary<string, IController> controllers)
		{
			// Find the controllers
			base.Init(model, view, controllers);

			// Check if an ID exists
			if (!Model.ViewSettings.ContainsKey ("UsageLogController_ID"))
				Model.ViewSettings ["UsageLogController_ID"] = Guid.NewGuid().ToString();
			
			// Get the ID
			id = (string)Model.ViewSettings ["UsageLogController_ID"];
            
            // Start the log
            Log();
		}
        
        public override void Dispose()
        {
            // base.Dispose runs first, so Disposed is already true when the interrupt wakes the
            // thread and the loop exits.
            base.Dispose();
            
            if (thread!=null)
			{
				// Interrupt
				try
				{
					// Interrupt wakes whichever Sleep the thread is in. Join then waits for it to
					// finish, including any report still in flight.
					thread.Interrupt();
				}
				catch {}
				
				// Wait until it's dead
				thread.Join ();
				thread = null;
		    }
        }
	}

	#endregion
}
