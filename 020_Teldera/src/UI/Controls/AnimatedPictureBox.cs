using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.UI.Controls {
    /// <summary>
    /// <see cref="PictureBox"/> control that handles Animated GIFs.
    /// </summary>
    public class AnimatedPictureBox : PictureBox {
        #region Private Fields
        /// <summary>
        /// Object used for mutex.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Bitmap frames.
        /// </summary>
        private Bitmap[] frames;

        /// <summary>
        /// Index of the fram to show next.
        /// </summary>
        private int frameIndex;

        /// <summary>
        /// Container of the control's components.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Timer used to animate the image.
        /// </summary>
        private System.Windows.Forms.Timer frameRefreshTimer;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AnimatedPictureBox"/> class.
        /// </summary>
        public AnimatedPictureBox() {
            InitializeComponent();

            // Each frame is shown for 100 ms, ten frames a second, whatever delays the image
            // itself carries.
            frameRefreshTimer.Interval = 100;
            frameRefreshTimer.Tick += new EventHandler(frameRefreshTimer_Tick);
        }
        #endregion

        #region Control's Public Properties
        /// <summary>
        /// Gets or sets the picture to display.
        /// </summary>
        public new System.Drawing.Image Image {
            get {
                return base.Image;
            }
            // Shares the lock with the tick handler so frames and frameIndex always change
            // together. A null value clears the frames; the timer still starts, but the next tick
            // stops it.
            set {
                lock (syncObject) {
                    // stop animation
                    frameRefreshTimer.Stop();

                    // get frames
                    frames = value == null ? null : ImageUtility.GetFrames(value);

                    // set image
                    base.Image = frames != null && frames.Length > 0 ? frames[0] : value;

                    // reset index           
                    frameIndex = 0;

                    // start animation
                    frameRefreshTimer.Start();
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Handles the <see cref="Control"/> class's <see cref="Control.VisibleChanged"/> event.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e) {
            // Hiding the control pauses the animation, and showing it again resumes from the
            // current frameIndex rather than from frame 0.
            if(this.Visible) {
                this.frameRefreshTimer.Start();
            } else {
                this.frameRefreshTimer.Stop();
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Handles the <see cref="frameRefreshTimer"/> class's <see cref="Timer.Tick"/> event.
        /// </summary>
        private void frameRefreshTimer_Tick(object sender, EventArgs e) {
            lock (syncObject) {
                if (frames != null && frames.Length > 0) {
                    // get the next frame of this animated gif
                    // the image's frame should be updated            
                    base.Image = frames[frameIndex];

                    // modify frame index
                    frameIndex = (frameIndex + 1) % frames.Length;

                    // check if number of frames is 1
                    // stop timer if true
                    if (frames.Length == 1) {
                        frameRefreshTimer.Stop();
                    }
                } else {
                    // With no frames, the timer stays stopped until Image is set or the control
                    // becomes visible again.
                    frameRefreshTimer.Stop();
                }
            }
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.frameRefreshTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
