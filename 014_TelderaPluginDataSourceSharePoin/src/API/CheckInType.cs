namespace Teldera.Plugin.DataSource.SharePoint.API {
	/// <summary>Check-in kinds, numbered as the Lists service's CheckinType argument.</summary>
	public enum CheckInType {
		MinorCheckIn,
		MajorCheckIn,
		OverwriteCheckIn
	}
}
