namespace Teldera.UI.Controls {
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using Teldera.Utility;

    /// <summary>Represents a dialog box that alerts users that an operation of a known amount is in progress.</summary>
    public class ProgressWaitDialog : WaitDialog {
        /// <summary>Represents the total progress of a long run operation, that is. 100%</summary>
        public const int MAX_PROGRESS = 100;

        private IContainer components;
        private ProgressBar progressPanel;
        private int maxProgressTime;
        private int passedProgressTime;
        private Timer timer;
        private Button cancelButton;

        public event EventHandler Cancelled;

        /// <summary>Initializes a new instance of the ProgressWaitDialog class.</summary>
        public ProgressWaitDialog()
            : base() {
            InitializeComponents();
            this.progressPanel.Maximum = ProgressWaitDialog.MAX_PROGRESS;
        }

        /// <summary>
        /// [C#] : Gets or sets the time span beginning from when this dialog is about to show,
        /// upon the end of which the time-out progress will be 100%.
        /// 0 means forbidding time-out progress.
        /// </summary>
        /// <exception cref="ArgumentException">The value is less than 0, or too big</exception>
        public int MaxProgressTime {
            get { return this.maxProgressTime; }
            set {
                // The upper bound keeps passedProgressTime from overflowing. Ticks stop once it
                // reaches maxProgressTime, so it never goes past maxProgressTime plus one
                // Interval.
                ArgumentValidator.ValidateRangeInclusive( value, 0L, int.MaxValue - this.timer.Interval, "MaxProgressTime" );
                // Setting the same value again leaves a running countdown alone; a new non-zero
                // value restarts it from zero.
                if( value != this.maxProgressTime ) {
                    this.maxProgressTime = value;
                    if( this.maxProgressTime == 0 ) {
                        this.timer.Stop();
                    } else {
                        this.passedProgressTime = 0;
                        this.Progress = 0;
                        this.timer.Start();
                    }
                }
            }
        }

        /// <summary>[C#] : Gets or sets the progress.</summary>
        public int Progress {
            get { return this.progressPanel.Value; }
            // ProgressBar throws ArgumentOutOfRangeException for values outside 0 to MAX_PROGRESS.
            set { this.progressPanel.Value = value; }
        }

        /// <summary>
        /// [C#] : Gets or sets a value indicating whether the cancel function is allowed.
        /// When Cancel is disallowed, CancelButton can't be selected.
        /// </summary>
        public bool CancelAllowed {
            get { return this.cancelButton.Visible; }
            set {
                if( this.cancelButton.Visible != value ) {
                    this.cancelButton.Visible = value;
                    // The width changes by the gap between the bar's right edge and the button's,
                    // so hiding and then showing gives back the original width. The inequality
                    // check above keeps the adjustment from being applied twice.
                    if( this.cancelButton.Visible )
                        this.Width += this.cancelButton.Right - this.progressPanel.Right;
                    else
                        this.Width -= this.cancelButton.Right - this.progressPanel.Right;
                }
            }
        }

        /// <summary>[C#] : Gets or sets the button control that is clicked when the ESC key is pressed.</summary>
        public new Button CancelButton {
            get { return this.cancelButton; }
            set { base.CancelButton = value; }
        }

        /// <summary>[C#] : Raises the Cancelled event.</summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        /// <exception cref="ArgumentNullException">e is a null reference</exception>
        protected virtual void OnCancelled( EventArgs e ) {
            ArgumentValidator.ValidateNotNull( e, "e" );
            if( this.Cancelled != null ) {
                this.Cancelled( this, e );
            }
        }

        /// <summary>
        /// Advances the time-out progress by one timer interval. The timer is started only for a
        /// non-zero maxProgressTime, so this never divides by zero.
        /// </summary>
        private void timer_Tick( object sender, EventArgs e ) {
            this.passedProgressTime += this.timer.Interval;
            // The 100L widens the product to long so that large times don't overflow. Example:
            // with Interval 100 and maxProgressTime 5000, after 12 ticks 1200 * 100 / 5000 = 24.
            Int32 progress = (Int32) (this.passedProgressTime * 100L / this.maxProgressTime);
            // Clamps at 100% and stops the timer, so the value stays within the bar's Maximum and
            // no further ticks arrive.
            if( progress >= ProgressWaitDialog.MAX_PROGRESS ) {
                progress = ProgressWaitDialog.MAX_PROGRESS;
                this.timer.Stop();
            }
            this.Progress = progress;
        }

        private void cancelButton_Click( object sender, EventArgs e ) {
            // A modal dialog closes on the button's DialogResult, and FormClosing reports the cancel.
            if( !this.Modal )
                this.OnCancelled( EventArgs.Empty );
        }

        /// <summary>[C#] : Releases the manages and unmanaged resources used by ProgressWaitDialog</summary>
        /// <param name="disposing">true to release both managed and unmanaged resources</param>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if( this.components != null ) {
                    this.components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponents() {
            this.components = new Container();
            this.progressPanel = new ProgressBar();
            // The timer belongs to components and is disposed with it in Dispose.
            this.timer = new Timer( this.components );
            this.cancelButton = new Button();
            this.SuspendLayout();
            // 
            // progressPanel
            // 
            this.progressPanel.Location = new System.Drawing.Point( 12, 34 );
            this.progressPanel.Name = "progressPanel";
            this.progressPanel.Size = new System.Drawing.Size( 283, 16 );
            this.progressPanel.TabIndex = 1;
            // 
            // timer
            // 
            this.timer.Tick += new EventHandler( timer_Tick );
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point( 301, 29 );
            this.cancelButton.Name = "cancel";
            this.cancelButton.Size = new System.Drawing.Size( 75, 23 );
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new EventHandler( cancelButton_Click );
            // 
            // ProgressWaitDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ControlBox = true;
            this.Controls.Add( this.cancelButton );
            this.Controls.Add( this.progressPanel );
            this.MaximizeBox = false;
            this.Name = "ProgressWaitDialog";
            this.ShowIcon = true;
            this.ShowInTaskbar = true;
            this.Text = "ProgressWaitDialog";
            // Any close, including the control box and Esc, reports a cancel while the cancel
            // button is enabled.
            this.FormClosing += delegate( Object sender, FormClosingEventArgs e ) {
                if( this.cancelButton.Enabled )
                    this.OnCancelled( EventArgs.Empty );
            };
            // Both controls are set to index 0 in turn, so the cancel button ends up first in the
            // z-order.
            this.Controls.SetChildIndex( this.progressPanel, 0 );
            this.Controls.SetChildIndex( this.cancelButton, 0 );
            this.ResumeLayout( false );
            this.ClientSize = new System.Drawing.Size( 385, 62 );
        }
    }
}
