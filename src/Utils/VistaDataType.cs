using System;

namespace BMS.Utils
{
    /// <summary>
    /// The kinds of data pulled from a VistA site; a site's types are a combination of these flags.
    /// </summary>
    [Flags]
    public enum VistaDataType
    {
        None = 0,
        ADT = 1,
        Labs = 2,
        SA = 4,
        MDWSQuery = 8
    }
}
