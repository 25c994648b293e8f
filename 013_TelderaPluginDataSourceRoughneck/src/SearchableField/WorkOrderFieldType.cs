namespace Teldera.Plugin.DataSource.Roughneck.SearchableField
{
    /// <summary>
    /// A list of possible searchable fields for work order.
    /// </summary>
    public enum WorkOrderFieldType
    {
        /// <summary>
        /// The group name of the work order.
        /// </summary>
        GroupName,

        /// <summary>
        /// The description of the work order.
        /// </summary>
        Description,

        /// <summary>
        /// The status type of the work order.
        /// </summary>
        StatusType,

        /// <summary>
        /// The type of the maintenance ticket.
        /// </summary>
        MaintenanceType
    }
}
