namespace Teldera.Utility {

    /// <summary>
    ///     Date helpers.
    /// </summary>
    public static class DateUtility {

        /// <summary>
        ///     The date format the program shows.
        /// </summary>
        public const string STANDARD_DATE_FORMAT = "yyyy-MM-dd";
    }
}
