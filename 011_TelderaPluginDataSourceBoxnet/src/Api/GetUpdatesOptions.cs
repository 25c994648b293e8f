/*
 * Flag options for an updates request; NoZip is its only bit.
 */
using System;

namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    [Flags]
    public enum GetUpdatesOptions : byte
    {
        None = 0
        ,
        NoZip = 1 << 0
    }
}
