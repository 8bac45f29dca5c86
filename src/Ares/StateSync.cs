/*
 * Defines two small value types. One bundles a status effect state, a source entity handle and two
 * stack counts passed in together. The other holds a primary and a secondary hair colour exposed
 * as a two-item read-only list, where index 0 and the first enumerated item are primary and index
 * 1 and the second are secondary.
 */
using System.Collections;
using System.Collections.Generic;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
  public struct RemovedStatusEffectInfo
  {
    public RemovedStatusEffectInfo(StatusEffectState statusEffectState, EntityHandle sourceEntityHandle, int stacksRemoved, int newStacksValue)
    {
      this.statusEffectState = statusEffectState;
      this.sourceEntityHandle = sourceEntityHandle;
      this.stacksRemoved = stacksRemoved;
      this.newStacksValue = newStacksValue;
    }

    public StatusEffectState statusEffectState;
    public EntityHandle sourceEntityHandle;
    public int stacksRemoved;
    public int newStacksValue;
  }

  public struct HairTints : IReadOnlyList<FixColor3>
  {
    public HairTints(FixColor3 setPrimary, FixColor3 setSecondary)
    {
      primary = setPrimary;
      secondary = setSecondary;
    }

    public FixColor3 primary;
    public FixColor3 secondary;

    // Pseudo IList impl so that it can be indexed without extra allocations
    public int Count => 2;
    public FixColor3 this[int index]
    {
      get
      {
        switch (index)
        {
          case 0:
            return primary;
          case 1:
            return secondary;
          default:
            // Out-of-range indexes, including negative ones, log an error and return a default
            // colour instead of throwing, so callers get no exception to catch.
            Log.Error(LogGroups.Engine, $"HairTints: Index {index} is invalid.");
            return default;
        }
      }
    }
    
    public IEnumerator<FixColor3> GetEnumerator()
    {
      yield return primary;
      yield return secondary;
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
