namespace Teldera.UI.Controls {
	/// <summary>Messages sent to the shell with SHAppBarMessage (the ABM_* constants).</summary>
	public enum ApplicationBarMessage {
		New = 0,
		Remove = 1,
		QueryPosition = 2,
		SetPosition = 3,
		GetTaskbarPosition = 5,
		Activate = 6
	}
}
