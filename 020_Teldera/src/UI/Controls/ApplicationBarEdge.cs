namespace Teldera.UI.Controls {
	/// <summary>Screen edge of an application bar; the values are the shell's ABE_* constants.</summary>
	public enum ApplicationBarEdge {
		Left = 0,
		Top = 1,
		Right = 2,
		Bottom = 3
	}
}
