using Teldera.UI.Framework;
using Teldera.UI.Controls;
using Teldera.Utility;
using System;

namespace Teldera.UI.Framework
{
	/// <summary>
	/// Provides a sidebar model
	/// </summary>
	public class SidebarModel
	{
		/// <summary>
		/// Whether or not the sidebar is expanded
		/// </summary>
		private bool isExpanded;

		/// <summary>
		/// Whether or not the sidebar is docked
		/// </summary>
		private bool isDocked;

		/// <summary>
		/// Which edge does the sidebar dock to (if any)
		/// </summary>
		private ApplicationBarEdge? dockEdge;

		/// <summary>
		/// Instantiates a new sidebar model
		/// </summary>
		public SidebarModel()
		{
			// IsDocked starts false and DockEdge starts null by default. No events fire during
			// construction.
			this.isExpanded = false;
		}

		/// <summary>
		/// Gets or sets whether or not the sidebar is expanded
		/// </summary>
		public bool IsExpanded
		{
			get { return this.isExpanded; }
			set
			{
				// Events fire only on a real change. Assigning the current value is a no-op, so
				// handlers may set the property back without looping.
				if (this.isExpanded != value)
				{
					this.isExpanded = value;
					this.OnIsExpandedChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets whether or not the sidebar is docked
		/// </summary>
		public bool IsDocked
		{
			get { return this.isDocked; }
			set
			{
				if (this.isDocked != value)
				{
					this.isDocked = value;
					this.OnIsDockedChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets or sets which edge does the sidebar dock to (if any)
		/// </summary>
		public ApplicationBarEdge? DockEdge
		{
			get { return this.dockEdge; }
			set
			{
				// Lifted comparison on a nullable: null to null is not a change, while null to an
				// edge, or an edge to null, is.
				if (this.dockEdge != value)
				{
					this.dockEdge = value;
					this.OnDockEdgeChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Invoked when the value of IsExpanded has changed
		/// </summary>
		public event EventHandler IsExpandedChanged;

		/// <summary>
		/// Invoked when the value of IsDocked has changed
		/// </summary>
		public event EventHandler IsDockedChanged;

		/// <summary>
		/// Invoked when the value of DockEdge has changed
		/// </summary>
		public event EventHandler DockEdgeChanged;

		/// <summary>
		/// Invoked when the data of the model have been initialized
		/// </summary>
		public event EventHandler DataInitialized;

		/// <summary>
		/// Quickly initializes the model without triggering events and such
		/// </summary>
		/// <param name="isExpanded">Whether or not the sidebar is expanded</param>
		/// <param name="isDocked">Whether or not the sidebar is docked</param>
		/// <param name="dockEdge">Which edge does the sidebar dock to (if any)</param>
		public void initialize(bool isExpanded, bool isDocked, ApplicationBarEdge? dockEdge)
		{
			// Writes the fields directly, so none of the three change events fire. Listeners must
			// handle DataInitialized to pick up the new state, and it fires even when the values
			// are unchanged.
			this.isExpanded = isExpanded;
			this.isDocked = isDocked;
			this.dockEdge = dockEdge;
			this.OnDataInitialized(EventArgs.Empty);
		}

		/// <summary>
		/// Invokes <see cref = "IsExpandedChanged" />
		/// </summary>
		/// <param name = "e">Data assoicated with the event</param>
		protected virtual void OnIsExpandedChanged(EventArgs e)
		{
			// Null-checking the handler before invoking avoids a NullReferenceException when
			// nobody has subscribed.
			ArgumentValidator.ValidateNotNull(e, "e");
			if (this.IsExpandedChanged != null)
			{
				this.IsExpandedChanged(this, e);
			}
		}

		/// <summary>
		/// Invokes <see cref = "IsDockedChanged" />
		/// </summary>
		/// <param name = "e">Data assoicated with the event</param>
		protected virtual void OnIsDockedChanged(EventArgs e)
		{
			ArgumentValidator.ValidateNotNull(e, "e");
			if (this.IsDockedChanged != null)
			{
				this.IsDockedChanged(this, e);
			}
		}

		/// <summary>
		/// Invokes <see cref = "DockEdgeChanged" />
		/// </summary>
		/// <param name = "e">Data assoicated with the event</param>
		protected virtual void OnDockEdgeChanged(EventArgs e)
		{
			ArgumentValidator.ValidateNotNull(e, "e");
			if (this.DockEdgeChanged != null)
			{
				this.DockEdgeChanged(this, e);
			}
		}

		/// <summary>
		/// Invokes <see cref = "DataInitialized" />
		/// </summary>
		/// <param name = "e">Data assoicated with the event</param>
		protected virtual void OnDataInitialized(EventArgs e)
		{
			ArgumentValidator.ValidateNotNull(e, "e");
			if (this.DataInitialized != null)
			{
				this.DataInitialized(this, e);
			}
		}
	}
}
