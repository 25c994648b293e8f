namespace Teldera.UI.Controls {
	/// <summary>Notifications the shell sends to a registered application bar (the ABN_* constants).</summary>
	public enum ApplicationBarNotificationCode {
		PositionChanged = 1
	}
}
