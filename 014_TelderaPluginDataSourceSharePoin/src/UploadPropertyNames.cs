/*
 * Holds the fixed property-name keys the upload service uses for email metadata and property-bag
 * values, written in WebDAV and Exchange schema namespaces; the fields are static readonly, so
 * callers can read them but cannot reassign them.
 */
namespace Teldera.Plugin.DataSource.SharePoint
{
    public static class UploadPropertyNames
    {
        // Upload Service PropertyNames
        // Email
        public static readonly string ReceivedTime = "urn:schemas:mailheader:date";
        public static readonly string SenderEmailAddress = "http://schemas.microsoft.com/exchange/sender-email-address";
        public static readonly string RecipientEmailAddresses = "http://schemas.microsoft.com/exchange/recipients-email-addresses";

        // PropertyBag
        public static readonly string Subject = "urn:schemas:httpmail:subject";
        public static readonly string DateModified = "DAV:getlastmodified";
        public static readonly string ContentCreated = "DAV:creationdate";
        public static readonly string DateLastSaved = "DAV:lastaccessed";
    }
}
