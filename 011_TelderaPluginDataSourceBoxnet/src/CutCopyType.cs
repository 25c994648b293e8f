/*
 * Tells a cut apart from a copy in a cut-or-copy operation.
 */
namespace Teldera.Plugin.DataSource.Boxnet
{
    public enum CutCopyType
    {
        Cut,
        Copy
    }
}
