/*
 * Lists the phases TheVault2DataStore records in state, including Error.
 */
using System;

namespace VelsaVan
{
    public enum TheVault2DataStoreState
    {
        Convert,
        Read,
        Write,
        Nothing,
        Error
    }
}
