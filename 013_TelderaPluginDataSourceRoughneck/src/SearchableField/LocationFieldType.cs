namespace Teldera.Plugin.DataSource.Roughneck.SearchableField
{
    /// <summary>
    /// A list of possible searchable fields for location.
    /// </summary>
    public enum LocationFieldType
    {
        /// <summary>
        /// The Well ID.
        /// </summary>
        WellId,

        /// <summary>
        /// The Well ID type.
        /// </summary>
        WellIdType,

        /// <summary>
        /// The district of the location.
        /// </summary>
        District,

        /// <summary>
        /// The area of the location.
        /// </summary>
        Area,

        /// <summary>
        /// The field name of the location.
        /// </summary>
        Field,

        /// <summary>
        /// The name of the location.
        /// </summary>
        Name,

        /// <summary>
        /// The name of the contact (last name, first name).
        /// </summary>
        ContactName,

        /// <summary>
        /// The phone of the contact.
        /// </summary>
        ContactPhone,

        /// <summary>
        /// The current status of the location.
        /// </summary>
        Status,

        /// <summary>
        /// The type of location (LocationType).
        /// </summary>
        Type
    }
}
