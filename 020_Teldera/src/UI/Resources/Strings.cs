namespace Teldera.UI.Resources
{
    /// <summary>Common strings of the user interface.</summary>
    public static class Strings
    {
        public const string PAGE_ELLIPSIS = "...";
    }
}
