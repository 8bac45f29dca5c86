/*
 * Holds a snapshot of the cosmetic ids owned by one unit, copied into an array when the change is
 * built.
 */
using System.Collections.Generic;
using System.Linq;

namespace LansaLix.Ares
{
    public sealed class WorldStateChangeCosmeticsOwnedUpdated : WorldStateChange
    {
        public EntityHandle EntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string[] CosmeticsOwned { get; private set; } = new string[0];

        public WorldStateChangeCosmeticsOwnedUpdated(EntityHandle unitPlayerHandle, IEnumerable<string> cosmeticsOwned)
        {
            Log.Assert(LogGroups.Gameplay, unitPlayerHandle.IsValid);
            EntityHandle = unitPlayerHandle;
            // ToArray copies the sequence, so later changes to the caller's collection don't reach
            // this change; a null sequence makes ToArray throw.
            CosmeticsOwned = cosmeticsOwned.ToArray();
        }

        public override string ToString()
        {
            // Prints only the count, e.g. three ids give "NumAttached:3".
            return $"{nameof(WorldStateChangeCosmeticsOwnedUpdated)}-EntityHandle:{EntityHandle}-NumAttached:{CosmeticsOwned.Length}";
        }
    }
}
