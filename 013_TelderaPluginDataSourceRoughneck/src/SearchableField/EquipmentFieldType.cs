namespace Teldera.Plugin.DataSource.Roughneck.SearchableField
{
    /// <summary>
    /// A list of possible searchable fields for equipment.
    /// </summary>
    public enum EquipmentFieldType
    {
        /// <summary>
        /// Description of the piece of equipment.
        /// </summary>
        Description,

        /// <summary>
        /// The A number of the piece of equipment.
        /// </summary>
        ANumber,

        /// <summary>
        /// The PR number of the piece of equipment.
        /// </summary>
        PrnNumber,

        /// <summary>
        /// The serial number of the piece of equipment.
        /// </summary>
        SerialNumber,

        /// <summary>
        /// The field tag number of the piece of equipment.
        /// </summary>
        FieldTagNumber,

        /// <summary>
        /// The current status of the piece of equipment.
        /// </summary>
        Status
    }
}
