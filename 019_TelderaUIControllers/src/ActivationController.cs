using System;
using System.Collections.Generic;
using Teldera.UI.Framework;
using Teldera.Utility;
using System.Windows.Forms;
using System.Drawing;
using log4net;
using System.Threading;

namespace Teldera.UI.Controllers
{
    using Shell32;
    using Teldera.UI.Controls;
    using View = Teldera.UI.Framework.View;

    /// <summary>
    /// Brings the sidebar forward when it is used, and hands focus back when the pointer leaves. A
    /// 250 ms timer also watches the docked edge.
    /// </summary>
    public class ActivationController : BaseController
    {
        public const string NAME = "ActivationController";

        private static readonly string[] DEPENDENCIES = new string[] { };

        private static readonly ILog LOG = LogManager.GetLogger(typeof(ActivationController));

        private readonly IntPtr desktopListViewHandle;
        private ControlTreeObserver sidebarObserver;
        private System.Windows.Forms.Timer activationChecker;
        private IntPtr telderaInstanceToActivate = IntPtr.Zero;

        public ActivationController() : base(NAME, DEPENDENCIES)
        {
            // The desktop list view handle is captured once, at construction. The timer compares
            // against this value later.
            try
            {
                this.desktopListViewHandle = WindowHandleUtility.GetDesktopListViewHandle();
            }
            catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
            {
                // No Windows desktop window here (Mono): no desktop to recognise.
                this.desktopListViewHandle = IntPtr.Zero;
            }
        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);

            // Setup the timer that will check the state of the view to determine if
            // the Sidebar should be brought up on top
            this.activationChecker = new System.Windows.Forms.Timer();
            // Polls four times a second. The timer only starts on the sliver's Load event, so it
            // never ticks before the form exists.
            this.activationChecker.Interval = 250;
            this.activationChecker.Tick += this.ActivationChecker_Tick;

            // Setup automatic activation
            this.View.SidebarSliver.DoubleClick += this.ActivationToggler_DoubleClick;
            this.View.SidebarSliver.ExpandLabel.Click += this.ActivationToggler_DoubleClick;
            this.View.SidebarSliver.TelderaIconLabel.DoubleClick += this.ActivationToggler_DoubleClick;
            this.View.SidebarSliver.TelderaTextLabel.DoubleClick += this.ActivationToggler_DoubleClick;
            this.View.SidebarSliver.AllowDrop = true;
            this.View.SidebarSliver.DragEnter += this.SidebarForm_DragEnter;
            this.View.SystemTrayItems.Icon.MouseClick += this.Icon_MouseClick;
            this.View.SystemTrayItems.ShowMenuItem.Click += this.ShowMenuItem_Click;

            // Setup observers for the Sidebar view tree
            this.sidebarObserver = new ControlTreeObserver(this.View.Sidebar);
            this.sidebarObserver.ControlAdded += this.SidebarObserver_ControlAdded;
            this.sidebarObserver.ControlRemoved += this.SidebarObserver_ControlRemoved;
            // Init is called after the handlers are attached, presumably so that controls already
            // present also get the mouse enter and leave hooks.
            this.sidebarObserver.Init();

            // Attach the minimize method to both the label minimizer and menu item
            this.View.Sidebar.MinimizeLabel.Click += this.MinimizeLabel_Click;
            this.View.Sidebar.MenuItems.MinimizeSidebarToolStripMenuItem.Click += this.MinimizeLabel_Click;

            // Prevent activation shifting when the Sidebar context menu opens or closes
            this.View.Sidebar.ContextMenu.Popup += this.SidebarMenu_Popup;
            this.View.Sidebar.ContextMenu.Collapse += this.SidebarMenu_Collapse;

            // Turn on activation shifting when the Sidebar loads
            this.View.SidebarSliver.Load += this.SidebarForm_Load;
        }

        public override void Dispose()
        {
            if (!this.Disposed)
            {
                // Unsetup the timer that will check the state of the view to determine if
                // the Sidebar should be brought up on top
                this.activationChecker.Stop();
                this.activationChecker.Tick -= this.ActivationChecker_Tick;

                // Unsetup automatic activation
                this.View.SidebarSliver.DoubleClick -= this.ActivationToggler_DoubleClick;
                this.View.SidebarSliver.ExpandLabel.Click -= this.ActivationToggler_DoubleClick;
                this.View.SidebarSliver.TelderaIconLabel.DoubleClick -= this.ActivationToggler_DoubleClick;
                this.View.SidebarSliver.TelderaTextLabel.DoubleClick -= this.ActivationToggler_DoubleClick;
                this.View.SidebarSliver.DragEnter -= this.SidebarForm_DragEnter;
                this.View.SystemTrayItems.Icon.MouseClick -= this.Icon_MouseClick;
                this.View.SystemTrayItems.ShowMenuItem.Click -= this.ShowMenuItem_Click;

                // Unsetup observers for the Sidebar view tree
                this.sidebarObserver.Dispose();

                // Unattach the minimize method from both the label minimizer and menu item
                this.View.Sidebar.MinimizeLabel.Click -= this.MinimizeLabel_Click;
                this.View.Sidebar.MenuItems.MinimizeSidebarToolStripMenuItem.Click -= this.MinimizeLabel_Click;

                // Unprevent activation shifting when the Sidebar context menu opens or closes
                this.View.Sidebar.ContextMenu.Popup -= this.SidebarMenu_Popup;
                this.View.Sidebar.ContextMenu.Collapse -= this.SidebarMenu_Collapse;

                // Unturn on activation shifting when the Sidebar loads
                this.View.SidebarSliver.Load -= this.SidebarForm_Load;
            }
            base.Dispose();
        }

        /// <summary>
        /// Compares process ids, not window handles. Any window of this process, such as an owned
        /// dialog, counts as not another program.
        /// </summary>
        private bool IsAnotherProgramFocused()
        {
            uint foregroundWindowProcessId;
            uint windowProcessId;
            try
            {
                IntPtr foregroundWindowHandle = NativeFunctions.GetForegroundWindow();

                // Checked the process-based thread
                foregroundWindowProcessId = NativeFunctions.GetWindowThreadProcessId(foregroundWindowHandle, IntPtr.Zero);
                windowProcessId = NativeFunctions.GetWindowThreadProcessId(this.View.Sidebar.Handle, IntPtr.Zero);
            }
            catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
            {
                // No Windows window functions here (Mono): other programs' windows can't be told
                // apart, so the pointer never switches focus by itself.
                return false;
            }

            return (foregroundWindowProcessId != windowProcessId);
        }

        /// <summary>
        /// Performs Sidebar deactivation actions
        /// </summary>
        private void DeactivateTeldera()
        {
            // Restores the window that had focus before the last activation, then clears the
            // stored handle so a second deactivation does nothing.
            if (this.telderaInstanceToActivate != IntPtr.Zero)
            {
                NativeFunctions.SetForegroundWindow(this.telderaInstanceToActivate);
                this.telderaInstanceToActivate = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Performs Sidebar activation actions
        /// </summary>
        private void ActivateTeldera()
        {
            // The current foreground window must be captured before focusing the sidebar, or
            // DeactivateTeldera would get the sidebar's own handle back.
            try
            {
                this.telderaInstanceToActivate = NativeFunctions.GetForegroundWindow();

                WindowHandleUtility.Focus(this.View.Sidebar.Handle);
            }
            catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
            {
                // No Windows window functions here (Mono): the form activates itself.
                this.telderaInstanceToActivate = IntPtr.Zero;
                this.View.Sidebar.Activate();
            }

            this.View.Sidebar.WindowState = FormWindowState.Normal;
            this.Model.Sidebar.IsExpanded = true;
        }

        /// <summary>
        /// Gets the bounds of the given form without its padding.
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        private Rectangle GetEnlargedFormBounds(Form form)
        {
            Rectangle bounds = form.Bounds;
            Padding padding = form.Padding;

            bounds.X += padding.Left;
            bounds.Y += padding.Top;
            // Horizontal is Left + Right. For example, a 300 px wide form with 5 px padding on
            // each side gives a 290 px width starting at X + 5.
            bounds.Width -= padding.Horizontal;
            bounds.Height -= padding.Vertical;

            return bounds;
        }

        /// <summary>
        /// Shows the desktop when the point at the Sidebar's docked edge belongs to the desktop or the taskbar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActivationChecker_Tick(object sender, EventArgs e)
        {
            // An undocked sidebar has no edge to probe, so the check is skipped.
            if(this.Model.Sidebar.DockEdge == null)
            {
                return;
            }

            if (this.View.Sidebar.IsMoving)
            {
                return;
            }

            if (this.Model.Sidebar.IsExpanded)
            {
              try
              {
                // Probes the top corner on the docked side. On the right edge it uses Right - 1,
                // because Right is one pixel past the form.
                IntPtr hoverWindowHandle = NativeFunctions.WindowFromPoint(
                    (this.Model.Sidebar.DockEdge.Value == ApplicationBarEdge.Left)
                        ? new NativeFunctions.POINT(this.View.Sidebar.Left, this.View.Sidebar.Top)
                        : new NativeFunctions.POINT(this.View.Sidebar.Right - 1, this.View.Sidebar.Top));

                if (hoverWindowHandle != this.View.Sidebar.Handle)
                {
                    // Only reacts when the probed point is on the desktop icons or the taskbar
                    // class, not on any other window.
                    if (hoverWindowHandle == this.desktopListViewHandle || WindowHandleUtility.GetWindowClassName(hoverWindowHandle) == "Shell_TrayWnd")
                    {
                        LOG.DebugFormat("Desktop click at {0}. ListViewHandle={1}!={2}=DesktopListViewHandle",
                            hoverWindowHandle,
                            (hoverWindowHandle == this.desktopListViewHandle) ? "DesktopListViewHandle" : "Shell TrayWnd",
                            this.desktopListViewHandle);

                        // Uses the Shell.Application COM object through late binding. Any failure,
                        // including a failed cast to IShellDispatch4, is logged and not rethrown.
                        try
                        {
                            object shell = Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application"));

                            // Hide open windows
                            (shell as IShellDispatch4).ToggleDesktop();

                            // Seems necessary in Windows 10
                            Thread.Sleep(200);

                            // Show the desktop
                            (shell as IShellDispatch4).MinimizeAll();
                        }
                        catch (Exception eex)
                        {
                            LOG.Error("Unable to minimize open windows.", eex);
                        }
                    }
                }
              }
              catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
              {
                  // No Windows window functions here (Mono): the desktop can't be probed.
                  this.activationChecker.Stop();
              }
            }
        }

        /// <summary>
        /// Activates the Sidebar when the sliver or its labels are used
        /// </summary>
        private void ActivationToggler_DoubleClick(object sender, EventArgs e)
        {
            this.ActivateTeldera();
        }

        /// <summary>
        /// Handles drag and drop activation, by bringing the Sidebar activation on top
        /// </summary>
        private void SidebarForm_DragEnter(object sender, DragEventArgs e)
        {
            this.ActivateTeldera();
        }

        /// <summary>
        /// Recieves notices of mouse clicks on the System Tray icon
        /// </summary>
        private void Icon_MouseClick(object sender, MouseEventArgs e)
        {
            // Only matters if the left mouse button is pressed
            if (e.Button == MouseButtons.Left)
            {
                this.ActivateTeldera();
            }
        }

        /// <summary>
        /// Recieves notices of clicks on the "Show" menu item in the System Tray
        /// </summary>
        private void ShowMenuItem_Click(object sender, EventArgs e)
        {
            this.ActivateTeldera();
        }

        /// <summary>
        /// Adds auto-focus switching to the controls on the Sidebar
        /// </summary>
        private void SidebarObserver_ControlAdded(object sender, ControlEventArgs e)
        {
            e.Control.MouseEnter += this.Control_MouseEnter;
            e.Control.MouseLeave += this.Control_MouseLeave;
        }

        /// <summary>
        /// Stops auto-focus switch from controls that were removed from the Sidebar
        /// </summary>
        private void SidebarObserver_ControlRemoved(object sender, ControlEventArgs e)
        {
            e.Control.MouseEnter -= this.Control_MouseEnter;
            e.Control.MouseLeave -= this.Control_MouseLeave;
        }

        /// <summary>
        /// Mouse enter method to automatically activate the Sidebar when the cursor enters
        /// the enlarged area
        /// </summary>
        private void Control_MouseEnter(object sender, EventArgs e)
        {
            if (this.Model.Sidebar.DockEdge == null)
            {
                return;
            }

            // Activates only when nothing suspends switching, and when focus currently lies with
            // another process.
            if (this.IsAutoFocusSwitchHappening == true && this.IsAnotherProgramFocused() == true)
            {
                // The cursor must be inside the padding-reduced bounds. An entry into the padded
                // margin alone does nothing.
                if (this.GetEnlargedFormBounds(this.View.Sidebar).Contains(Cursor.Position))
                {
                    this.ActivateTeldera();
                }
            }
        }

        /// <summary>
        /// Mouse leave method to automatically deactivate the Sidebar when the cursor is no
        /// longer over the enlarged area
        /// </summary>
        private void Control_MouseLeave(object sender, EventArgs e)
        {
            if (this.Model.Sidebar.DockEdge == null)
            {
                return;
            }

            // Deactivates only while this process holds focus and the cursor is outside the
            // reduced bounds.
            if (this.IsAutoFocusSwitchHappening == true && this.IsAnotherProgramFocused() == false)
            {
                if (this.GetEnlargedFormBounds(this.View.Sidebar).Contains(Cursor.Position) == false)
                {
                    this.DeactivateTeldera();
                }
            }
        }

        /// <summary>
        /// Returns whether the auto-focus switch is happening
        /// </summary>
        private bool IsAutoFocusSwitchHappening
        {
            get
            {
                // Any visible owned form of the sidebar or the sliver also blocks switching, so
                // that an open dialog does not lose focus.
                if (this.Model.IsAutoFocusSwitchSuspended)
                {
                    return false;
                }

                foreach (Form form in this.View.Sidebar.OwnedForms)
                {
                    if (form.Visible)
                    {
                        return false;
                    }
                }

                foreach (Form form in this.View.SidebarSliver.OwnedForms)
                {
                    if (form.Visible)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Minimizes the sidebar when the minimize label is clicked
        /// </summary>
        private void MinimizeLabel_Click(object sender, EventArgs e)
        {
            // When docked, minimizing collapses the sidebar. When floating, it uses the normal
            // window minimize.
            if (this.Model.Sidebar.DockEdge != null)
            {
                this.Model.Sidebar.IsExpanded = false;

                if (!this.IsAnotherProgramFocused())
                {
                    this.DeactivateTeldera();
                }
            }
            else
            {
                this.View.Sidebar.WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// Prevents the auto-focus switch from switching focus when the context-menu is displayed
        /// </summary>
        private void SidebarMenu_Popup(object sender, EventArgs e)
        {
            // The Popup and Collapse handlers must stay paired, or switching stays suspended after
            // the menu closes.
            this.Model.SuspendAutoFocusSwitch();
        }

        /// <summary>
        /// Resumes the auto-focus switch when the context-menu closes
        /// </summary>
        private void SidebarMenu_Collapse(object sender, EventArgs e)
        {
            this.Model.ResumeAutoFocusSwitch();
        }

        /// <summary>
        /// Loads the auto-focus switch when the Sidebar finishes loading
        /// </summary>
        private void SidebarForm_Load(object sender, EventArgs e)
        {
            this.activationChecker.Start();
        }
    }
}
