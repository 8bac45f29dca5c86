using System;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
  /// <summary>
  /// Maps a stat asset name to its StatData, ignoring case.
  /// </summary>
  public static class StatDataLookup
  {
    /// <summary>
    /// Built once, on the first call, and kept for the rest of the process. Assets added to a
    /// library afterwards, or a different library passed later, are never seen.
    /// </summary>
    static Dictionary<String, StatData> _lookup;
    
    public static bool TryGetStatDataByName(string statName, AssetLibrary assetLibrary, out StatData statDataResult)
    {
      // Only the assetLibrary from the first call is read. Later calls ignore the argument.
      if (_lookup == null)
      {
        var lookup = new Dictionary<string, StatData>();
        
        var statDataList = assetLibrary.GetDataList<StatData>();
        foreach (var statData in statDataList)
        {
          // Add throws on a duplicate key, so two assets whose names differ only by case make the
          // first build fail. The dictionary is assigned only after it is filled, so after that
          // throw nothing is kept and the next call builds it again.
          lookup.Add(statData.name.ToLowerInvariant(), statData);
        }
        _lookup = lookup;
      }

      // Both sides are lowered with the invariant culture so the match does not depend on the
      // locale. A null statName throws here.
      return _lookup.TryGetValue(statName.ToLowerInvariant(), out statDataResult);
    }
  }
}
