/*
 * The WellView versions the code can tell apart, plus Unsupported.
 */
namespace Teldera.Plugin.DataSource.PelotonWellView
{
    public enum WellViewVersion
    {
        Unsupported,
        WellView300,
        WellView310
    }
}
