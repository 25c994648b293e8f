using System;
using System.Runtime.InteropServices;

namespace Teldera.UI.Controls {
	/// <summary>
	/// Data passed with an application bar message.
	/// </summary>
	public struct ApplicationBarData {
		#region Private Fields
		/// <summary>
		/// Size of the structure, in bytes.
		/// </summary>
		private int size;

		/// <summary>
		/// Handle of the application bar window.
		/// </summary>
		private IntPtr windowHandle;

		/// <summary>
		/// Application-defined message identifier.
		/// </summary>
		private int callbackMessage;

		/// <summary>
		/// Screen edge of the application bar.
		/// </summary>
		private ApplicationBarEdge edge;

		/// <summary>
		/// Bounding rectangle of the application bar.
		/// </summary>
		private Rect rect;

		/// <summary>
		/// Message-dependent value.
		/// </summary>
		private IntPtr lParam;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ApplicationBarData"/> structure.
		/// </summary>
		/// <param name="handle">Handle of the application bar window.</param>
		public ApplicationBarData(IntPtr handle)
			: this() {
			// this() zeroes every other field; the handle tells the shell which bar the message is
			// about.
			this.windowHandle = handle;
			// The shell reads this byte count to recognise the structure. It is the marshalled
			// size, so it does not depend on field values. Field order and types form the layout
			// passed to SHAppBarMessage; reordering them breaks the call.
			this.size = Marshal.SizeOf((object)this);
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets the application-defined message identifier.
		/// </summary>
		public int CallbackMessage {
			get { return this.callbackMessage; }
			set { this.callbackMessage = value; }
		}

		/// <summary>
		/// Gets or sets the screen edge of the application bar.
		/// </summary>
		public ApplicationBarEdge Edge {
			get { return this.edge; }
			set { this.edge = value; }
		}

		/// <summary>
		/// Gets or sets the bounding rectangle of the application bar.
		/// </summary>
		public Rect Rect {
			get { return this.rect; }
			set { this.rect = value; }
		}

		/// <summary>
		/// Gets or sets the message-dependent value.
		/// </summary>
		public IntPtr LParam {
			get { return this.lParam; }
			set { this.lParam = value; }
		}
		#endregion
	}
}
