/*
 * Byte-backed tree request options; OneLevel is zero, the others single bits.
 */
namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    public enum AccountTreeOptions : byte
    {
        OneLevel = 0, NoFiles = 1 << 0, NoZip = 1 << 1, Simple = 1 << 2
    }
}
