/*
 * Holds Box.net error texts as public constants for malformed server responses.
 */
namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    public static class BoxnetExceptionStrings
    {
        public const string WrongResponseFormatException = "The server response has a wrong format.";

        public const string XMLCorrupted = "XML Corrupted";
    }
}
