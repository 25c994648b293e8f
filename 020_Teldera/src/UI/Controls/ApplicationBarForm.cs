using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Teldera.Utility;

using log4net;

namespace Teldera.UI.Controls {
	/// <summary>
	/// Form that behaves like a taskbar-like application bar.
	/// </summary>
	public class ApplicationBarForm : VanishableForm {
		#region Private Fields
		/// <summary>
		/// Logger.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(typeof(ApplicationBarForm));

		/// <summary>
		/// Screen edge where the application bar is docked.
		/// </summary>
		private ApplicationBarEdge screenEdge;

		/// <summary>
		/// Bounds of the application bar.
		/// </summary>
		private Rectangle applicationBarBounds;

		/// <summary>
		/// Indicates whether the application bar is registered.
		/// </summary>
		private bool isRegistered = false;

		/// <summary>
		/// Indicates full screen
		/// </summary>
		private bool fullScreen = false;

		/// <summary>
		/// Windows message called when the taskbar bounds changed
		/// </summary>
		private int taskbarPositionChangedMessage;

		/// <summary>
		/// Indicates whether the application bar has been disposed.
		/// </summary>
		private bool disposed = false;

		/// <summary>
		/// Number of times that the application bar adjustment has been paused.
		/// </summary>
		private int applicationBarAdjustmentPauseCount = 0;

		/// <summary>
		/// EventHandler for the TaskBarPositionChanged event.
		/// </summary>
		private EventHandler taskBarPositionChanged;
		#endregion

		#region P/Invoke
		/// <summary>
		/// Windows message sent when a window is activated or deactivated.
		/// </summary>
		private const int WM_ACTIVATE = 0x0006;

		/// <summary>
		/// Sends an appbar message to the system.
		/// </summary>
		/// <param name="dwMessage">Appbar message value to send.</param>
		/// <param name="pData">Pointer to an <see cref="ApplicationBarData"/> structure, the content of which depends on the value of <em>dwMessage</em>.</param>
		/// <returns>Depends on the appbar message specified by the <i>dwMessage</i> parameter.</returns>
		[DllImport("Shell32.dll", EntryPoint = "SHAppBarMessage")]
		private static extern UIntPtr SHAppBarMessageNative(ApplicationBarMessage dwMessage, ref ApplicationBarData pData);

		/// <summary>
		/// Calls SHAppBarMessage; where the shell has no appbar support (Mono), the message is
		/// dropped and zero returned, so the form still works as a plain window.
		/// </summary>
		private static UIntPtr SHAppBarMessage(ApplicationBarMessage dwMessage, ref ApplicationBarData pData) {
			try {
				return SHAppBarMessageNative(dwMessage, ref pData);
			} catch(DllNotFoundException) {
				return UIntPtr.Zero;
			} catch(EntryPointNotFoundException) {
				return UIntPtr.Zero;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ApplicationBarForm"/> class.
		/// </summary>
		public ApplicationBarForm() {
		}
		#endregion

		#region Static Methods (Public)
		/// <summary>
		/// Normalize the provided rectangle and update its bounds and position depending on 
		/// the application bar's screen edge, full screen and existence of the Windows Task Bar.
		/// </summary>
		/// <param name="handle">Target form's handle.</param>
		/// <param name="rect">Rectangle structure to normalize.</param>
		/// <param name="screenEdge">Screen edge where the application bar is docked.</param>
		/// <param name="isFullScreen">Specify whether the application bar is full screen.</param>
		public static Boolean NormalizeApplicationBarBounds(IntPtr handle, ref Rectangle rect, ApplicationBarEdge screenEdge, Boolean isFullScreen) {
			// Only the Left and Right edges are supported. When the taskbar already occupies the
			// requested edge, false is returned and rect is left untouched.
			if(screenEdge == ApplicationBarEdge.Top || screenEdge == ApplicationBarEdge.Bottom) {
				throw new NotSupportedException("Top/Bottom screen edge is not supported.");
			}

			// Initialize TaskBar data().
			ApplicationBarData appBarData = new ApplicationBarData(handle);
			// Get current screen edge where the Windows Task Bar is docked.
			SHAppBarMessage(ApplicationBarMessage.GetTaskbarPosition, ref appBarData);

			// Determine current screen edge
			ApplicationBarEdge currEdge;
			// The taskbar edge is inferred from its rectangle on the primary monitor. Origin (0,0)
			// with full width means Top; origin (0,0) otherwise means Left; x 0 with a nonzero y
			// means Bottom; anything else means Right. For example, on 1920x1080 a taskbar at
			// (0,1040) sized 1920x40 counts as Bottom.
			if(appBarData.Rect.Left == 0 && appBarData.Rect.Top == 0) {
				if(appBarData.Rect.Width == SystemInformation.PrimaryMonitorSize.Width) {
					currEdge = ApplicationBarEdge.Top;
				} else {
					currEdge = ApplicationBarEdge.Left;
				}
			} else if(appBarData.Rect.Left == 0) {
				currEdge = ApplicationBarEdge.Bottom;
			} else {
				currEdge = ApplicationBarEdge.Right;
			}

			// To avoid overlapping with Windows Task Bar, skip normalization if they are in
			// the same screen docking edge.
			if(currEdge == screenEdge) {
				// Skip normalization
				return false;
			}

			// Set y to 0 and height to screen height if full screen
			if(isFullScreen) {
				// A full-screen bar spans the full primary monitor height before the taskbar is
				// subtracted.
				rect.Y = 0;
				rect.Height = SystemInformation.PrimaryMonitorSize.Height;
			}

			// Update x
			rect.X = (screenEdge == ApplicationBarEdge.Left ? 0 :
				SystemInformation.PrimaryMonitorSize.Width - rect.Width);


			// Avoid overlapping with the Windows Task Bar.
			if(currEdge == ApplicationBarEdge.Top) {
				// push the bar down
				var diff = Math.Max(rect.Y, appBarData.Rect.Bottom) - rect.Y;
				// diff is how far the taskbar's bottom reaches past rect.Y, or 0 if it does not.
				// With Y 0, height 1080 and a taskbar bottom at 40, the result is Y 40 and height
				// 1040. A bottom taskbar instead cuts the height at its top: a taskbar at y 1040
				// gives height 1040.
				rect.Y += diff;
				rect.Height -= diff;
			} else if(currEdge == ApplicationBarEdge.Bottom) {
				// decrease height to avoid overlapping
				rect.Height = Math.Min(rect.Bottom, appBarData.Rect.Top) - rect.Y;
			}

			// Return true -implies success.
			return true;
		}

		/// <summary>
		/// Gets the suitable edge to dock.
		/// </summary>
		/// <param name="handle">The target form's handle.</param>
		/// <param name="dockEdge">The original target docking edge.</param>
		/// <returns>Suitable edge or null, if no suitable edge is found.</returns>
		public static ApplicationBarEdge? GetSuitableEdgeToDock(IntPtr handle, ApplicationBarEdge dockEdge) {
			// Create a point first, to use the same rect during validation.
			var rect = new Rectangle(0, 0, 1, 1);
			// Check if its suitable.
			if(!ApplicationBarForm.NormalizeApplicationBarBounds(handle, ref rect, dockEdge, true)) {
				// Check the other edge then.
				dockEdge = GetOppositeEdge(dockEdge); // get the opposite edge
				// Check again
				if(!ApplicationBarForm.NormalizeApplicationBarBounds(handle, ref rect, dockEdge, true)) {
					// No option left.
					return null;
				}
			}
			// Returns the requested edge when the taskbar is elsewhere, otherwise the opposite
			// edge, or null if the taskbar blocks both. The probe is a 1x1 full-screen rectangle,
			// so only the edges matter. Top or Bottom input throws.
			return dockEdge;
		}
		#endregion

		#region Static Methods (Private)
		/// <summary>
		/// Gets the opposite edge.
		/// </summary>
		/// <param name="edge">The active edge.</param>
		/// <returns>Opposite edge.</returns>
		private static ApplicationBarEdge GetOppositeEdge(ApplicationBarEdge edge) {
			// Any value outside the four named edges throws ArgumentException.
			switch(edge) {
				case ApplicationBarEdge.Top:
					return ApplicationBarEdge.Bottom;
				case ApplicationBarEdge.Right:
					return ApplicationBarEdge.Left;
				case ApplicationBarEdge.Bottom:
					return ApplicationBarEdge.Top;
				case ApplicationBarEdge.Left:
					return ApplicationBarEdge.Right;
				default:
					throw new ArgumentException("Provided edge is not valid.");
			}
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets the edge on the screen where the application bar is docked.
		/// </summary>  
		/// <exception cref="System.ArgumentException">
		/// The <paramref name="value"/> is not an <see cref="ApplicationBarEdge"/> value.
		/// </exception>
		public virtual ApplicationBarEdge ScreenEdge {
			get {
				this.CheckObjectIsNotDisposed();

				return screenEdge;
			}
			set {
				this.CheckObjectIsNotDisposed();

				ArgumentValidator.ValidateEnumConstant(value, "screenEdge");

				if(value != screenEdge) {
					screenEdge = value;

					// Re-docking has no effect until the bar is registered.
					this.UpdateApplicationBarBounds();
				}
			}
		}

		/// <summary>
		/// Gets or sets the bounds of the application bar.
		/// </summary>    
		/// <returns>A <see cref="System.Drawing.Rectangle"/> that represents the bounds, in pixels, of the application bar.
		/// It's <see cref="System.Drawing.Rectangle"/> should represent the size and location of the 
		/// application bar.
		/// </returns>
		public virtual Rectangle ApplicationBarBounds {
			get {
				this.CheckObjectIsNotDisposed();

				return applicationBarBounds;
			}
			set {
				this.CheckObjectIsNotDisposed();

				// Assigning equal bounds is ignored. Otherwise the stored bounds are normalised
				// and replaced by the shell's answer, so the getter can return something other
				// than what was set.
				if(value != applicationBarBounds) {
					applicationBarBounds = value;

					this.UpdateApplicationBarBounds();
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the application bar is full screen.
		/// </summary>  
		public virtual bool IsFullScreen {
			get {
				this.CheckObjectIsNotDisposed();

				return fullScreen;
			}
			set {
				this.CheckObjectIsNotDisposed();

				// No equality check here: assigning the same value still re-docks the bar.
				fullScreen = value;

				this.UpdateApplicationBarBounds();
			}
		}

		/// <summary>
		/// Gets or sets whether the application bar is registered.
		/// </summary>    
		public virtual bool IsRegistered {
			get {
				this.CheckObjectIsNotDisposed();

				return isRegistered;
			}
			set {
				this.CheckObjectIsNotDisposed();

				if(isRegistered != value) {
					isRegistered = value;

					if(value) {
						// The registered message id becomes the callback the shell uses to notify
						// this window; WndProc compares incoming messages against it. Reading
						// Handle creates the window handle if none exists yet.
						try {
							this.taskbarPositionChangedMessage = NativeFunctions.RegisterWindowMessage(Guid.Empty.ToString());
						} catch(DllNotFoundException) {
							// no user32 (Mono): the shell sends no notifications anyway
						} catch(EntryPointNotFoundException) {
						}

						// Register the form
						var appBarData = new ApplicationBarData(this.Handle) {
							CallbackMessage = this.taskbarPositionChangedMessage,
						};
						// Registration has to come before any position message, so the bounds are
						// applied only after it.
						SHAppBarMessage(ApplicationBarMessage.New, ref appBarData);

						// Update the bounds
						this.UpdateApplicationBarBounds();
					} else {
						// unregister form
						var appBarData = new ApplicationBarData(this.Handle);
						// Removing the bar releases the screen area the shell had reserved for it.
						SHAppBarMessage(ApplicationBarMessage.Remove, ref appBarData);
					}
				}
			}
		}
		#endregion

		#region Method Overrides
		/// <summary>
		/// Processes Windows messages.
		/// </summary>
		/// <param name="m"><see cref="T:System.Windows.Forms.Message"/> that represents the window message to process.</param>
		protected override void WndProc(ref Message m) {
			// The base form handles the message first; the shell is notified afterwards.
			base.WndProc(ref m);

			switch(m.Msg) {
				case WM_ACTIVATE:
					// Only a registered bar tells the shell about its activation.
					if(!isRegistered) {
						break;
					}
					ApplicationBarData msgData = new ApplicationBarData(this.Handle);
					// A WParam of 0 means the window became inactive. Any other activation state
					// is passed to the shell as 1.
					msgData.LParam = new IntPtr(m.WParam.ToInt32() == 0 ? 0 : 1);
					SHAppBarMessage(ApplicationBarMessage.Activate, ref msgData);
					break;
				default:
					// Shell notifications arrive on the registered callback message with the
					// notification code in WParam; only position changes are forwarded.
					if(m.Msg == this.taskbarPositionChangedMessage) {
						if(m.WParam.ToInt32() == (int)ApplicationBarNotificationCode.PositionChanged) {
							this.OnTaskBarPositionChanged(EventArgs.Empty);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="ApplicationBarForm"/> and 
		/// optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			// Unregister the form if it has not been disposed.
			if(!this.disposed) {
				// Unregisters while the handle still exists, before base disposal. If the bar is
				// not registered, the setter does nothing.
				this.IsRegistered = false;
				this.disposed = true;
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Occurs when the position of the taskbar changes.
		/// </summary>
		public event EventHandler TaskBarPositionChanged {
			add {
				this.taskBarPositionChanged += value;
			}
			remove {
				this.taskBarPositionChanged -= value;
			}
		}

		/// <summary>
		/// Raises the <see cref="TaskBarPositionChanged"/> event.
		/// </summary>
		/// <param name="e"></param>
		/// <exception cref="ArgumentNullException">
		/// <para>
		/// <paramref name="e"/> is a null reference.
		/// </para>
		/// </exception>
		protected virtual void OnTaskBarPositionChanged(EventArgs e) {
			ArgumentValidator.ValidateNotNull(e, "eventArgs");

			if(taskBarPositionChanged != null) {
				taskBarPositionChanged(this, e);
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Prevents the <see cref="ApplicationBarForm"/> from handling a <see cref="TaskBarPositionChanged"/>
		/// event, until the <see cref="ResumeApplicationBarAdjustment"/> method is called.
		/// If suspended <see cref="TaskBarPositionChanged"/> events are received, the <see cref="ApplicationBarForm"/>
		/// won't be automatically adjusting its position, instead, it depends on the <see cref="TaskBarPositionChanged"/>  
		/// event handler to respond by moving the <see cref="ApplicationBarForm"/> 
		/// to a new position and adjusting its size accordingly.
		/// </summary>
		public void SuspendApplicationBarAdjustment() {
			// Calls nest, so each Suspend needs a matching Resume. While the count is above 0, the
			// shell is only queried and the bar is not moved.
			this.applicationBarAdjustmentPauseCount++;
		}

		/// <summary>
		/// Handles <see cref="TaskBarPositionChanged"/> events, and automatically adjusts its size and position.
		/// <note>Events in this case refers to the <see cref="TaskBarPositionChanged"/> events received,
		/// while the <see cref="SuspendApplicationBarAdjustment"/> method was called.</note>
		/// </summary>
		public void ResumeApplicationBarAdjustment() {
			// Re-docks immediately, even if other Suspend calls are still outstanding. Any count
			// of 0 or less counts as unpaused.
			this.applicationBarAdjustmentPauseCount--;
			this.UpdateApplicationBarBounds();
		}
		#endregion

		#region Methods (Private)
		/// <summary>
		/// Updates the bounds and position of the application bar.
		/// </summary>
		private void UpdateApplicationBarBounds() {
			// just return if not registered
			if(!isRegistered) return;

			// normalize the bounds, return if it failed
			if(!ApplicationBarForm.NormalizeApplicationBarBounds(this.Handle, ref applicationBarBounds, screenEdge, fullScreen)) return;

			// send app bar message
			var appBarData = new ApplicationBarData(this.Handle) {
				Edge = screenEdge,
				Rect = new Rect(applicationBarBounds),
			};
			// QueryPosition lets the shell adjust the proposed rectangle around other bars, and
			// SetPosition then reserves it. The stored bounds take the queried result even while
			// paused.
			SHAppBarMessage(ApplicationBarMessage.QueryPosition, ref appBarData);
			if(this.applicationBarAdjustmentPauseCount <= 0) {
				SHAppBarMessage(ApplicationBarMessage.SetPosition, ref appBarData);
			}

			// retrieve the bounds
			applicationBarBounds = appBarData.Rect.ToRectangle();
		}

		/// <summary>
		/// Checks if the object is already disposed.
		/// </summary>
		/// <exception cref="ObjectDisposedException">
		/// The object has been disposed.
		/// </exception>
		private void CheckObjectIsNotDisposed() {
			if(disposed) {
				throw new ObjectDisposedException(null);
			}
		}
		#endregion
	}
}
