/*
 * Exposes a read-only integer index for an object.
 */
using System;

namespace Clusters
{
    public interface IIndex
    {
        int Index
        {
            get;
        }
    }
}
