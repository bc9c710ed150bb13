/*
 * Lists the same five phases, Convert through Error, under a separate type.
 */
using System;

namespace VelsaVan
{
    public enum WppDataStoreState
    {
        Convert,
        Read,
        Write,
        Nothing,
        Error
    }
}
