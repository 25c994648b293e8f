/*
 * A single row that shows one plugin's icon, name link, description and "More..." link, plus a
 * button and progress bar for adding or removing it. StartBackgroundThread clears the progress
 * flags and raises BackgroundThread on a new thread, so subscribers do their work off the UI
 * thread. When they finish they call EndBackgroundThread, which moves back to the UI thread,
 * records the outcome and flips ModuleInstalled on success. Making the progress bar visible hides
 * the description and starts a Windows Forms timer that calls ProgBarThread every 100 ms.
 * ProgBarThread advances the bar according to ProgressStart and ProgressDone, and once the bar is
 * full it hides it and sets the button from the final state.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using Teldera.Utility;
using Teldera.UI.Controllers.PageModule;
using log4net;

namespace Teldera.UI.Controllers
{
    public partial class ModuleInfoRow : UserControl
    {
        /// <summary>
        /// Captions for the manage button: the designer starts the button on Add, and ProgBarThread
        /// switches it to Removed or Add when a run completes.
        /// </summary>
        public const string REMOVE_BUTTON_TEXT = "Remove";
        public const string ADD_BUTTON_TEXT = "Add";
        public const string REMOVED_BUTTON_TEXT = "Removed";
        public const string REMOVING_BUTTON_TEXT = "Removing...";
        public const string ADDING_BUTTON_TEXT = "Adding...";

        /// <summary>
        /// Only the "More..." click handler uses this logger, to record a link it could not open.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ModuleInfoRow));

        #region Data
        // state
        private bool moduleInstalled             = false;
        /// <summary>
        /// Together with progressStart this picks ProgBarThread's branch: neither set leaves the
        /// bar idle, both set advance it by 5, done only fills it at once, and start only creeps it
        /// by 1.
        /// </summary>
        private bool progressDone                = false;
        private bool progressStart               = false;
        /// <summary>
        /// Written by EndBackgroundThread and read once the bar is full, together with
        /// progressStart, to tell whether a removal actually took place.
        /// </summary>
        private bool lastSucceeded               = false;
        private string pluginVersionSuccess;
        private string pluginDir;
        private string pluginDllName;
        private string pluginFrameworkVersionSuccess;

        // use this to move the progress bar along
        readonly System.Windows.Forms.Timer progressBarThread = new System.Windows.Forms.Timer();

        // event delegate
        public event EventHandler BackgroundThread;

        // the page controller used to open the plugin's page
        private readonly PageController pageController;
        #endregion

        #region Event Handlers
        /// <summary>
        /// Event Handler for the BackgroundThread method, raises an event
        /// when the thread has been triggered.
        /// 
        /// @throw ArgumentNullException when e is null
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected virtual void OnBackgroundThread(EventArgs e)
        {
            // A null argument throws ArgumentNullException before any subscriber is called;
            // StartBackgroundThread passes EventArgs.Empty.
            ArgumentValidator.ValidateNotNull(e, "e");

            // With no subscribers nothing runs, so the flags stay as StartBackgroundThread left
            // them and the bar stays idle.
            if (BackgroundThread != null)
            {
                BackgroundThread(this, e);
            }
        }
        #endregion

        #region CTOR
        /// <summary>
		/// CTOR
		/// </summary>
		/// <exception cref="ArgumentNullException">Thrown when pageController is null.</exception>
		public ModuleInfoRow(PageController pageController)
        {
            // The check comes before InitializeComponent, so a null controller fails before any
            // child controls are built.
            ArgumentValidator.ValidateNotNull(pageController, "pageController");
            InitializeComponent();
            this.pageController = pageController;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Sets the progress done value
        /// </summary>
        public bool ProgressDone
        {
            get { return progressDone; }
            set { progressDone = value; }
        }

        /// <summary>
        /// Property to sets the process start value
        /// </summary>
        public bool ProgressStart
        {
            get { return progressStart; }
            set { progressStart = value; }
        }

        /// <summary>
        /// Gets and sets whether the module is installed or not.
        /// </summary>
        public bool ModuleInstalled
        {
            get
            {
                return moduleInstalled;
            }
            set
            {
                moduleInstalled = value;
            }
        }

        /// <summary>
        /// get and sets the Plugin icon
        /// </summary>
        public Image PluginIcon
        {
            get
            {
                return imageLabel.Image;
            }
            set
            {
                imageLabel.Image = value;
            }
        }

        /// <summary>
        /// gets and sets the version number of the plugin
        /// </summary>
        public string PluginVersion
        {
            get
            {
                return pluginVersionSuccess;
            }
            set
            {
                pluginVersionSuccess = value;
            }
        }

        /// <summary>
        /// gets and sets the name of the plugin
        /// </summary>
        public string PluginName
        {
            get
            {
                return pluginLinkLabel.Text;
            }
            set
            {
                pluginLinkLabel.Text = value;
            }
        }

        /// <summary>
        /// gets and sets the fullname of the plugin
        /// </summary>
        public string PluginFullName
        {
            get
            {
                return pluginDllName;
            }
            set
            {
                pluginDllName = value;
            }
        }

        /// <summary>
        /// gets and sets the directory of the plugin
        /// </summary>
        public string PluginDirectory
        {
            get
            {
                return pluginDir;
            }
            set
            {
                pluginDir = value;
            }
        }

        /// <summary>
		/// gets and sets the Plugin link
		/// </summary>
		public string PluginLink
        {
            get
            {
                return pluginLinkLabel.Tag as string;
            }
            set
            {
                pluginLinkLabel.Tag = value;

                // The whole label text becomes clickable only when a link is stored; an empty or
                // null value gives LinkArea(0, 0), so no part of the text is a link.
                if (string.IsNullOrEmpty(value) == false)
                {
                    pluginLinkLabel.LinkArea = new LinkArea(0, pluginLinkLabel.Text.Length);
                }
                else
                {
                    pluginLinkLabel.LinkArea = new LinkArea(0, 0);
                }
            }
        }

        /// <summary>
        /// gets and sets the plugin more info link
        /// </summary>
        public string PluginMoreInfoLink
        {
            get
            {
                return moreInfoLabel.Tag as string;
            }
            set
            {
                moreInfoLabel.Tag = value;

                // Same rule as PluginLink: the "More..." text is clickable only when a non-empty
                // target is stored in Tag.
                if (string.IsNullOrEmpty(value) == false)
                {
                    moreInfoLabel.LinkArea = new LinkArea(0, moreInfoLabel.Text.Length);
                }
                else
                {
                    moreInfoLabel.LinkArea = new LinkArea(0, 0);
                }
            }
        }

        /// <summary>
        /// Get and sets the description of the plugin.
        /// </summary>
        public string PluginDesc
        {
            get
            {
                return descLabel.Text;
            }
            set
            {
                descLabel.Text = value;
            }
        }

        /// <summary>
		/// gets and sets the framework version
		/// </summary>
		public string FrameworkVersion {
			get
			{
                return pluginFrameworkVersionSuccess;
			}
			set 
			{
                pluginFrameworkVersionSuccess = value;
			}
		}

        /// <summary>
        /// gets the manage status button
        /// </summary>
        public Button ManagePluginButton
        {
            get
            {
                return manageStatusButton;
            }
        }

        /// <summary>
        /// gets the description label
        /// </summary>
        public Label PluginDescLabel
        {
            get
            {
                return descLabel;
            }
        }

        /// <summary>
        /// gets the progress bar
        /// </summary>
        public ProgressBar ManagePluginProgressBar
        {
            get
            {
                return manageStatusProgressBar;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Starts the background thread
        /// </summary>
        public void StartBackgroundThread()
        {
            // The flags and the bar are cleared before the worker starts, so a finished state left
            // by an earlier run cannot make the first tick jump straight to full.
            this.ProgressStart = false;
            this.ProgressDone = false;
            manageStatusProgressBar.Value = 0;

            // Subscribers run on this new thread; an exception from any of them is caught here and
            // goes no further, so the row learns the result only through EndBackgroundThread.
            Thread t = new Thread(delegate()
            {
                try
                {
                    this.OnBackgroundThread(EventArgs.Empty);
                }
                catch (Exception) 
                { 
                }
            });

            t.Start();
        }

        /// <summary>
        /// Ends the background thread
        /// </summary>
        public void EndBackgroundThread(object succeeded)
        {
            // Called from the worker thread, the method posts itself to the UI thread and returns.
            // The flags are then written on the same thread the timer reads them on.
            if (this.InvokeRequired == true)
            {
                this.BeginInvoke(new ParameterizedThreadStart(EndBackgroundThread), succeeded);
                return;
            }

            this.ProgressDone = true;
            // succeeded must be a boxed bool. Unboxing another type throws InvalidCastException,
            // and unboxing null throws NullReferenceException.
            this.lastSucceeded = (bool)succeeded;
            // Success toggles the install state: true becomes false after a removal, and false
            // becomes true after an add. Failure leaves it unchanged.
            this.ModuleInstalled = (bool)succeeded ? !ModuleInstalled : ModuleInstalled;
        }
        #endregion
        
        #region GUI Handlers
         
        /// <summary>
        /// Handles the Progress Bar to implement a loading effect
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventsArg</param>
        private void ProgBarThread(object sender, EventArgs e)
        {
            // The timer raises Tick on the UI thread; this branch only redirects calls that arrive
            // from other threads.
            if (this.InvokeRequired == true)
            {
                this.BeginInvoke(new EventHandler(ProgBarThread));
                return;
            }
            
            // The timer keeps ticking while neither flag is set, but the bar does not move.
            if (this.progressStart == false && this.progressDone == false)
            {
                return;
            }

            // if installing or uninstalling has finished, then update this quickly.
            if (this.ProgressDone == true && this.ProgressStart == true)
            {
                // Finishing after a start speeds the bar up. For example, from 40 of 100 it takes
                // 12 ticks, about 1.2 s, to reach full; Increment stops at Maximum.
                manageStatusProgressBar.Increment(5);
            }
            else if (this.ProgressDone == true && this.ProgressStart == false)
            {
                // Done without a start has no progress to show, so the bar is filled at once.
                manageStatusProgressBar.Value = manageStatusProgressBar.Maximum;
            }
            else if (manageStatusProgressBar.Value + 1 < manageStatusProgressBar.Maximum)
            {
                // While work is running the bar stops one short of Maximum (at 99 when Maximum is
                // 100). Only ProgressDone can therefore reach the completion block below.
                manageStatusProgressBar.Increment(1);
            }

            // disable the progress bar
            if (manageStatusProgressBar.Value >= manageStatusProgressBar.Maximum)
            {
                // hide the button progress bar
                manageStatusProgressBar.Visible = false;

                // take action dependent on whether or not the module is installed or not
                if (this.ModuleInstalled == false)
                {
                    // Once a module is removed, the button stays disabled until restart. If
                    // nothing was removed, it offers Add again.
                    bool removed = this.ProgressStart && this.lastSucceeded;
                    // A removal counts only if the run started and succeeded. For example,
                    // ProgressStart true, lastSucceeded true and ModuleInstalled false give a
                    // disabled "Removed" button. A failed or unstarted run gives an enabled "Add"
                    // button instead.
                    manageStatusButton.Enabled = !removed;
                    manageStatusButton.Text = removed ? ModuleInfoRow.REMOVED_BUTTON_TEXT : ModuleInfoRow.ADD_BUTTON_TEXT;

                    if (removed)
                    {
                        // The bar has just been hidden, so its VisibleChanged handler shows
                        // descLabel again with this text.
                        PluginDesc = "Restart Teldera to finish the operation.";
                    }
                }
                else
                {
                    // A successful add, or a failed removal, ends here with the button enabled and
                    // offering removal again.
                    manageStatusButton.Enabled = true;
                    manageStatusButton.Text = "Remove";
                }
            }
        }

        /// <summary>
		/// Handles the link clicked event for a plugin link
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">LinkLabelLinkClickedEventArgs</param>
		private void LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The string stored by PluginLink doubles as the page key, so setting ActivePageKey
            // opens that plugin's page.
            pageController.ActivePageKey = pluginLinkLabel.Tag as string;
        }
        #endregion
        #region Wrappers

        #region Win Form Component Designer Generated Code

        private System.ComponentModel.IContainer components;
        private Label imageLabel;
        private Button manageStatusButton;
        private Label descLabel;
        private ProgressBar manageStatusProgressBar;
        private LinkLabel pluginLinkLabel;
        private LinkLabel moreInfoLabel;

        /// <summary>
        /// Runs the cleanup code.
        /// </summary>
        /// <param name="disposing">True when the client has called Dispose, false when the Finalizer calls Dispose</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Handles the construction of the components of the user control
        /// </summary>
        private void InitializeComponent()
        {
            this.imageLabel = new System.Windows.Forms.Label();
            this.manageStatusButton = new System.Windows.Forms.Button();
            this.descLabel = new System.Windows.Forms.Label();
            this.manageStatusProgressBar = new System.Windows.Forms.ProgressBar();
            this.pluginLinkLabel = new System.Windows.Forms.LinkLabel();
            this.moreInfoLabel = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // iconPictureBox
            // 
            this.imageLabel.Location = new System.Drawing.Point(4, 8);
            this.imageLabel.Name = "iconPictureBox";
            this.imageLabel.Size = new System.Drawing.Size(32, 32);
            this.imageLabel.TabIndex = 1;
            // 
            // manageStatusButton
            // 
            this.manageStatusButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.manageStatusButton.Location = new System.Drawing.Point(202, 45);
            this.manageStatusButton.Name = "manageStatusButton";
            this.manageStatusButton.Size = new System.Drawing.Size(63, 21);
            this.manageStatusButton.TabIndex = 3;
            this.manageStatusButton.Text = ModuleInfoRow.ADD_BUTTON_TEXT;
            this.manageStatusButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.manageStatusButton.UseVisualStyleBackColor = true;
            // 
            // descLabel
            // 
            this.descLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.descLabel.AutoEllipsis = true;
            this.descLabel.Location = new System.Drawing.Point(37, 30);
            this.descLabel.Name = "descLabel";
            this.descLabel.Size = new System.Drawing.Size(234, 13);
            this.descLabel.TabIndex = 4;
            this.descLabel.Text = "Description of the plugin";
            // 
            // manageStatusProgressBar
            // 
            this.manageStatusProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.manageStatusProgressBar.Location = new System.Drawing.Point(40, 28);
            this.manageStatusProgressBar.Name = "manageStatusProgressBar";
            this.manageStatusProgressBar.Size = new System.Drawing.Size(224, 16);
            this.manageStatusProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.manageStatusProgressBar.TabIndex = 5;
            this.manageStatusProgressBar.Visible = false;
            this.manageStatusProgressBar.VisibleChanged += delegate(object sender, EventArgs e) 
            {
                this.descLabel.Visible = !manageStatusProgressBar.Visible;
                if (manageStatusProgressBar.Visible == true)
                {
                    this.progressBarThread.Interval = 100;
                    this.progressBarThread.Tick -= new EventHandler(ProgBarThread);
                    this.progressBarThread.Tick += new EventHandler(ProgBarThread);
                    this.progressBarThread.Start();
                }
                else
                {
                    this.progressBarThread.Stop();
                }
            };
            // 
            // pluginLinkLabel
            // 
            this.pluginLinkLabel.AutoSize = true;
            this.pluginLinkLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pluginLinkLabel.Location = new System.Drawing.Point(37, 3);
            this.pluginLinkLabel.Name = "pluginLinkLabel";
            this.pluginLinkLabel.Size = new System.Drawing.Size(94, 20);
            this.pluginLinkLabel.TabIndex = 6;
            this.pluginLinkLabel.TabStop = true;
            this.pluginLinkLabel.Text = "Plugin Label";
            this.pluginLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
            // 
            // moreInfoLabel
            // 
            this.moreInfoLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.moreInfoLabel.AutoSize = true;
            this.moreInfoLabel.Location = new System.Drawing.Point(225, 3);
            this.moreInfoLabel.Name = "moreInfoLabel";
            this.moreInfoLabel.Size = new System.Drawing.Size(39, 13);
            this.moreInfoLabel.TabIndex = 7;
            this.moreInfoLabel.TabStop = true;
            this.moreInfoLabel.Text = "More...";
            this.moreInfoLabel.LinkClicked += delegate(object sender, LinkLabelLinkClickedEventArgs e)
            {
                try
                {
                    System.Diagnostics.Process.Start(this.moreInfoLabel.Tag as string);
                }
                catch (Exception)
                { 
                    log.DebugFormat("Unable to access '{0}'.", this.moreInfoLabel.Tag as string);
                }
            };
            // 
            // ModuleInfoControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.moreInfoLabel);
            this.Controls.Add(this.pluginLinkLabel);
            this.Controls.Add(this.manageStatusProgressBar);
            this.Controls.Add(this.descLabel);
            this.Controls.Add(this.manageStatusButton);
            this.Controls.Add(this.imageLabel);
            this.Name = "ModuleInfoControl";
            this.Size = new System.Drawing.Size(268, 66);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        #endregion

        #endregion
    }
}
