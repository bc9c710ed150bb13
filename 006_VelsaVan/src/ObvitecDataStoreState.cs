using System;

namespace VelsaVan
{
    /// <summary>
    /// Progress of a data store operation; Error means LastException holds the cause.
    /// </summary>
    public enum ObvitecDataStoreState
    {
        Convert,
        Read,
        Write,
        Nothing,
        Error
    }
}
