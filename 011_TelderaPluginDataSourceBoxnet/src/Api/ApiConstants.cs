namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    public static class ApiConstants
    {
        /// <summary>
        /// The sign-in page; the slot {0} takes the ticket.
        /// </summary>
        public static string BOXNET_AUTH_URL
        {
            get { return BoxnetApi.AUTH_URL_FORMAT; }
        }
    }
}
