using System;

namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    /// <summary>
    /// Flags can be combined; each value needs its own bit and must fit in a byte.
    /// </summary>
    [Flags]
    public enum GetAccountTreeOptions : byte
    {
        None = 0
        ,
        NoZip = 1 << 0
        ,
        OneLevel = 1 << 1
        ,
        NoFiles = 1 << 2
        ,
        Simple = 1 << 3
        ,
        Has_Collaborators = 1 << 4
        ,
        Checksum = 1 << 5
        ,
        ShowPermissions = 1 << 6
        ,
        // The names the callers use for the flags above: one level, folders only, and the
        // tree sent as plain XML rather than zipped.
        SimpleCall = OneLevel
        ,
        OnlyFolders = NoFiles
        ,
        Zip = NoZip
    }
}
