/*
 * Reports XP gained by a source entity: the total added, the new XP value and how much of the
 * addition came from a boost. The constructor asserts each number is zero or more and stores them
 * unchanged.
 */
namespace LansaLix.Ares
{
    /// <summary>
    /// XP is given before Level Up (XpLevelUp) state change, which is given before Level Up Rewards (AbilityUnlock/AspectRarityUp)
    /// </summary>
    public sealed class WorldStateChangeAddedXP : WorldStateChange
    {
        public EntityHandle SourceEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public int XpAdded { get; private set; } = -1;
        public int XpNewValue { get; private set; } = -1;
        /// <summary>
        /// BoostedXpBonus is treated as the part of XpAdded that came from the boost; it is not a
        /// separate extra amount.
        /// </summary>
        public int BoostedXpBonus { get; private set; } = -1;
        public WorldStateChangeAddedXP( EntityHandle sourceEntityHandle, int setXpAdded, int setXpNewValue, int setBoostedXpBonus )
        {
            Log.Assert( LogGroups.Gameplay, sourceEntityHandle.IsValid, "Expected sourceEntityHandle to be valid" );
            Log.Assert( LogGroups.Gameplay, setXpAdded >= 0, "Expected setXpAdded to be valid" );
            Log.Assert( LogGroups.Gameplay, setXpNewValue >= 0, "Expected setXpNewValue to be valid" );
            Log.Assert( LogGroups.Gameplay, setBoostedXpBonus >= 0, "Expected setBoostedXpBonus to be valid" );
            SourceEntityHandle = sourceEntityHandle;
            XpAdded = setXpAdded;
            XpNewValue = setXpNewValue;
            BoostedXpBonus = setBoostedXpBonus;
        }
        
        public override string ToString()
        {
            // BaseXpAdded is not stored but derived as XpAdded minus BoostedXpBonus: with 120
            // added, of which 20 is boost, the log shows BaseXpAdded:100.
            return string.Format( "{0}-SourceEntityHandle:{1}-XpAdded:{2}-XpNewValue:{3}-BaseXpAdded:{4}-BoostedXpBonus:{5}",
                nameof( WorldStateChangeAddedXP ),
                SourceEntityHandle,
                XpAdded,
                XpNewValue,
                XpAdded - BoostedXpBonus,
                BoostedXpBonus );
        }
    }
}
