/*
 * Reports whether any stat entry state in a list carries a given stat data GUID.
 */
using System.Collections.Generic;

using LansaLix.Ares;

namespace LansaLix.Ares
{
    public static class StatEntryStateHelper
    {
        public static bool HasStatDataGuid( this List<StatEntryState> list, string statDataGuid )
        {
            foreach( StatEntryState statEntryState in list )
            {
                // This is case-sensitive string equality, and a null argument matches an entry
                // whose GUID is null.
                if( statEntryState.StatDataGuid == statDataGuid )
                {
                    return true;
                }
            }
            return false;
        }
    }
}
