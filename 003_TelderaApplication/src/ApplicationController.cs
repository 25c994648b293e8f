/*
 * Builds and runs the sidebar application. It opens the SQLite data store, builds the model, the
 * view and a fixed set of controllers, and orders the controllers so each one is initialized after
 * the ones it depends on. It then runs the Windows Forms message loop on the sidebar sliver form.
 * Once that form is shown the plugin loader starts, and when the loader reports completion three
 * more controllers are created and initialized. Activate and Quit may be called from other threads
 * and re-post themselves to the UI thread, while the sliver form's BeforeClose event drives
 * disposal and saving of view settings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using Teldera.DataStore;
using Teldera.DataStore.SQLite;
using Teldera.Plugin.DataSource;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.Licensing;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Framework;
using Teldera.Updater;
using Teldera.Utility;

namespace Teldera.Application
{
    public class ApplicationController
    {
        /// <summary>
        /// Key under which the model's view settings dictionary is read at startup and written back
        /// on close.
        /// </summary>
        private const string VIEW_SETTINGS_KEY = "ViewSettings";
        private static readonly ILog log = LogManager.GetLogger(typeof (ApplicationController));
        private DataSourcePluginLoader pluginLoader;
        private Model model;
        private View view;
        private ThreadingController threadingController;
        private IList<IController> controllers;
        private readonly UpdateController updateController;
        private DataStoreManager dataStoreManager;

        public ApplicationController(UpdateController updateController)
        {
            this.updateController = updateController;
        }

        /// <summary>
        /// Disposes one object and logs any exception instead of letting it escape, so one failing
        /// disposal does not stop the rest of a shutdown sequence.
        /// </summary>
        private static void DisposeInstance(IDisposable instance)
        {
            try
            {
                instance.Dispose();
            }
            catch (Exception exception)
            {
                log.Error(string.Format("Error when I dispose the instance {0}", instance), exception);
            }
        }

        /// <summary>
        /// Topological sort for finding the order ot initialization of controllers.
        /// </summary>
        private static void TopologicalSort(IList<IController> controllers)
        {
            // Reorders the list in place so that every controller comes after all controllers
            // named in its DependencyControllers. Each dependency name must belong to a controller
            // in this same list, or the dictionary lookup throws KeyNotFoundException. If two
            // controllers share a name, the later index wins.
            int count = controllers.Count;
            IDictionary<string, int> indexesByName = new Dictionary<string, int>();
            for (int i = 0; i < count; ++i)
            {
                indexesByName[controllers[i].Name] = i;
            }

            // graph[i, d] is true when controller i depends on controller d, and indegrees[i]
            // counts the dependencies controller i still waits for. A dependency listed twice is
            // counted twice but marked once, so that controller never reaches zero and the sort
            // throws.
            bool[,] graph = new bool[count, count];
            int[] indegrees = new int[count];
            Queue<IController> queue = new Queue<IController>(count);

            for (int i = 0; i < count; ++i)
            {
                foreach (string dependencyControllerName in controllers[i].DependencyControllers)
                {
                    graph[i, indexesByName[dependencyControllerName]] = true;
                    indegrees[i]++;
                }

                // Controllers with no dependencies seed the queue in their list order.
                if (indegrees[i] == 0)
                {
                    queue.Enqueue(controllers[i]);
                }
            }

            IList<IController> topologicalValues = new List<IController>(count);
            // Example: A has no dependencies and B depends on A. A is queued first. Removing it
            // finds graph[1, 0] set, drops B's count from 1 to 0 and queues B, giving A, B.
            while (queue.Count > 0)
            {
                IController control = queue.Dequeue();
                topologicalValues.Add(control);

                for (int j = 0; j < count; ++j)
                {
                    if (graph[j, indexesByName[control.Name]])
                    {
                        indegrees[j]--;
                        if (indegrees[j] == 0)
                        {
                            queue.Enqueue(controllers[j]);
                        }
                    }
                }
            }

            // Any controller left out still had an unmet dependency, meaning the dependencies form
            // a cycle. In that case the caller's list is left unchanged.
            if (topologicalValues.Count < count)
            {
                throw new ArgumentException("Cyclic dependency found.", "controllers");
            }
            for (int i = 0; i < count; ++i)
            {
                controllers[i] = topologicalValues[i];
            }
        }

        /// <summary>
        /// Creates the data store first because several controllers take it in their constructors.
        /// It then blocks in the message loop until the sliver form closes; shutdown work happens
        /// in SidebarSliverBeforeClose before the loop exits.
        /// </summary>
        public void Run()
        {
            // Create the main DataStoreManager
            dataStoreManager = SQLiteDataStoreManager.CreateDataStoreManager(ApplicationPaths.DataFolder);

            CreateObjects();
            UpdateController.Owner = view.SidebarSliver;
            System.Windows.Forms.Application.Run(view.SidebarSliver);
            log.Debug("Exited message loop");
        }

        /// <summary>
        /// Called from the pipe listener thread in Entry. Because cross-thread control access is
        /// checked, the call re-posts itself with BeginInvoke and returns at once, then runs again
        /// on the UI thread, where clicking the tray menu's show item brings the sidebar up.
        /// </summary>
        public void Activate()
        {
            // Use Control.Invoke in order to handle race conditions.
            if (view.Sidebar.InvokeRequired)
            {
                view.Sidebar.BeginInvoke(new ThreadStart(Activate));
                return;
            }

            view.SystemTrayItems.ShowMenuItem.PerformClick();
        }

        /// <summary>
        /// Finds the controller named ClosureController and closes without asking the user; if no
        /// controller has that name, nothing happens.
        /// </summary>
        public void Quit()
        {
            if (view.Sidebar.InvokeRequired)
            {
                view.Sidebar.BeginInvoke(new ThreadStart(Quit));
                return;
            }

            foreach (IController control in controllers)
            {
                if ("ClosureController" == control.Name)
                {
                    ((ClosureController)control).CloseWithoutPrompt();
                    break;
                }
            }
        }

        /// <summary>
        /// The data store is disposed before the sidebar. View settings must be saved before this
        /// call, since the store is closed afterwards.
        /// </summary>
        private void DisposeAll()
        {
            // Dispose DataStore here.
            DisposeInstance(dataStoreManager);
            log.Debug("dataStoreManager disposed");

            DisposeInstance(view.Sidebar);
            log.Debug("view.Sidebar disposed");
        }

        /// <summary>
        /// Stored view settings are used if present, otherwise an empty dictionary. If the stored
        /// value is not an IDictionary&lt;string, object&gt;, the as cast gives null and the model
        /// receives null.
        /// </summary>
        private void CreateObjects()
        {
            log.DebugFormat("[S] get view settings");

            IDictionary<string, object> viewSettings = new Dictionary<string, object>();
            if (dataStoreManager.UserData.IsUserDataStored(VIEW_SETTINGS_KEY))
            {
                viewSettings = dataStoreManager.UserData.GetUserData(VIEW_SETTINGS_KEY) as IDictionary<string, object>;
            }

            log.DebugFormat("[E] get view settings");

            model = new Model(viewSettings);
            view = new View();

            // One name map is shared. It is handed to the plugin loader and to every Init call,
            // and each controller is added only after its own Init. During Init a controller
            // therefore finds only the threading controller and those initialized before it, which
            // is why the list is sorted first.
            IDictionary<string, IController> controllersByName = new Dictionary<string, IController>();

            log.DebugFormat("[S] create plugin loader");

            pluginLoader = new DataSourcePluginLoader(this.model, this.view, controllersByName);
            this.pluginLoader.PluginsLoadCompleted += PluginsLoadCompleted;

            log.DebugFormat("[E] create plugin loader");
            log.DebugFormat("[S] create threading controller");

            // The threading controller is initialized and registered before the others, so any of
            // them can find it in the map.
            this.threadingController = new ThreadingController();
            this.threadingController.Init(this.model, this.view, controllersByName);
            controllersByName[this.threadingController.Name] = this.threadingController;

            log.DebugFormat("[E] create threading controller");

            log.DebugFormat("[S] create controllers");

            // pass the required dependencies to the controller constructors.
            this.controllers = new List<IController>
                                   {
                                       new ClosureController(),
                                       new ActivationController(),
                                       new WindowStateController(),
                                       new OptionsController(),
                                       new TelderaUpdaterConfigController(this.updateController),
                                       new WebLinkMenuItemController(),
                                       new AboutTelderaController(),
                                       new CheckForUpdatesWizardController(this.updateController),
                                       new MenuStripDisplayController(this.updateController),
                                       new AutoStartTelderaMenuController(),
                                       new PageController(),
                                       new BreadCrumbLinksController(),
                                       new ItemsTabController(this.dataStoreManager),
                                       new RefreshController(),
                                       new SidebarSettingsController(),
                                       new HomePageItemsController(this.dataStoreManager),
                                       new SendLogController(),
                                       new SyncFileController(),
                                       new LicensingController(this.pluginLoader)
                                   };

            log.DebugFormat("[E] create controllers");

            log.DebugFormat("[S] sort controllers");

            TopologicalSort(this.controllers);

            log.DebugFormat("[E] sort controllers");

            foreach (IController control in this.controllers)
            {
                log.DebugFormat("[S] initialize controller {0}", control.GetType().Name);
                control.Init(this.model, this.view, controllersByName);
                log.DebugFormat("[E] initialize controller {0}", control.GetType().Name);

                controllersByName[control.Name] = control;
            }

            // BeforeClose drives the whole shutdown; Shown starts plugin loading only once the
            // form is on screen.
            this.view.SidebarSliver.BeforeClose += this.SidebarSliverBeforeClose;
            this.view.SidebarSliver.Shown += this.SidebarSliverShown;
        }

        /// <summary>
        /// Builds a new name map from the current list, which, unlike the startup map, does not
        /// contain the threading controller. The three plugin-dependent controllers are appended to
        /// the list, so the shutdown loop disposes them first. They all get this same map, which
        /// does not include one another.
        /// </summary>
        void PluginsLoadCompleted(object sender, EventArgs e)
        {
            IDictionary<string, IController> controllersByName = new Dictionary<string, IController>();
            foreach (IController control in this.controllers)
            {
                controllersByName[control.Name] = control;
            }

            // pass the required dependencies to the controller constructors.
            TagsPageController tagsPageController = new TagsPageController(this.dataStoreManager);
            this.controllers.Add(tagsPageController);
            tagsPageController.Init(this.model, this.view, controllersByName);

            UsageLogController usageLogController = new UsageLogController(this.pluginLoader);
            this.controllers.Add(usageLogController);
            usageLogController.Init(this.model, this.view, controllersByName);

            ModulesPageController modulesPageController = new ModulesPageController(this.pluginLoader, this.dataStoreManager);
            this.controllers.Add(modulesPageController);
            modulesPageController.Init(this.model, this.view, controllersByName);
            log.Debug("[E] Teldera Startup");
        }

        /// <summary>
        /// Plugin loading starts here, after the form is shown; its completion raises
        /// PluginsLoadCompleted. An exception is handed to Application.OnThreadException rather
        /// than left to propagate.
        /// </summary>
        void SidebarSliverShown(object sender, EventArgs e)
        {
            try
            {
                this.pluginLoader.Init(this.dataStoreManager, ApplicationPaths.PluginsFolder);
            }
            catch (Exception exception)
            {
                // Windows hands an exception of a Shown handler to Application.ThreadException and
                // the program goes on; Mono lets it end the message loop. Handed on the same way.
                System.Windows.Forms.Application.OnThreadException(exception);
            }
        }

        /// <summary>
        /// Shutdown order matters. The plugin loader goes first, then the controllers from last to
        /// first, so a controller is disposed before those it depends on, then the threading
        /// controller. View settings are saved while the data store is still open, and only then
        /// does DisposeAll close it. Each controller disposal is caught separately, so one failure
        /// does not skip the rest.
        /// </summary>
        private void SidebarSliverBeforeClose(object sender, EventArgs e)
        {
            log.Debug("Sidebar closing finally.. removing controllers");

            DisposeInstance(this.pluginLoader);
            log.Debug("finished disposing plugin loader");

            for (int i = this.controllers.Count - 1; i >= 0; --i)
            {
                try
                {
                    this.controllers[i].Dispose();
                    log.DebugFormat("finished disposing controller: {0}", this.controllers[i].Name);
                }
                catch (Exception exception)
                {
                    log.Error("failed to dispose controller", exception);
                }                
            }

            try
            {
                this.threadingController.Dispose();
                log.Debug("finished disposing threading controller");
            }
            catch (Exception exception)
            {
                log.Error("failed to dispose threading controller", exception);
            }

            log.Debug("Saving ViewSettings...");
            dataStoreManager.UserData.SetUserData(VIEW_SETTINGS_KEY, model.ViewSettings);

            DisposeAll();

            updateController.Dispose();
            log.Debug("updater disposed");

            OutlookAccessorHelper.Dispose();
            log.Debug("OutlookAccessorHelper disposed");
        }
    }
}
