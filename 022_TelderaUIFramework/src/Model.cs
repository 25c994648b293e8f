using System.Collections.Generic;
using System.Threading;

namespace Teldera.UI.Framework
{
	/// <summary>
	/// The state shared by the controllers: the view settings saved with the user data, the
	/// sidebar's state and whether the automatic focus switch is suspended.
	/// </summary>
	public class Model
	{
		private readonly IDictionary<string, object> viewSettings;

		private readonly SidebarModel sidebar = new SidebarModel();

		/// <summary>Number of pending SuspendAutoFocusSwitch calls.</summary>
		private int autoFocusSwitchSuspendCount;

		/// <summary>
		/// Creates the model with the stored view settings; null (no or unreadable settings)
		/// starts with empty ones.
		/// </summary>
		public Model(IDictionary<string, object> viewSettings)
		{
			this.viewSettings = viewSettings ?? new Dictionary<string, object>();
		}

		public IDictionary<string, object> ViewSettings
		{
			get { return this.viewSettings; }
		}

		public SidebarModel Sidebar
		{
			get { return this.sidebar; }
		}

		public bool IsAutoFocusSwitchSuspended
		{
			get { return this.autoFocusSwitchSuspendCount > 0; }
		}

		/// <summary>Suspends the automatic focus switch until the matching Resume call.</summary>
		public void SuspendAutoFocusSwitch()
		{
			Interlocked.Increment(ref this.autoFocusSwitchSuspendCount);
		}

		/// <summary>Undoes one SuspendAutoFocusSwitch call; extra calls are ignored.</summary>
		public void ResumeAutoFocusSwitch()
		{
			if (Interlocked.Decrement(ref this.autoFocusSwitchSuspendCount) < 0)
			{
				Interlocked.Exchange(ref this.autoFocusSwitchSuspendCount, 0);
			}
		}
	}
}
