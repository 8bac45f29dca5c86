/*
 * A string-to-object dictionary that clears itself when it is released back to a generic pool.
 */
using System.Collections.Generic;

namespace LansaLix
{
    public class LocArgDict : Dictionary<string, object>, IGenericPoolObjectOnRelease
    {
        public void OnReleaseGenericPoolObject()
        {
            Clear();
        }
    }
}
