namespace LansaLix.Ares
{
    /// <summary>
    /// Records a unit's cosmetic by data id with two independent flags, Playing and Scheduled, all
    /// fixed at construction.
    /// </summary>
    public sealed class WorldStateChangeCosmeticPlaying : WorldStateChange
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public string CosmeticDataId { get; private set; } = string.Empty;
        public bool Playing { get; private set; }
        public bool Scheduled { get; private set; }

        public WorldStateChangeCosmeticPlaying(EntityHandle unitPlayerHandle, string cosmeticDataId, bool playing, bool scheduled)
        {
            Log.Assert(LogGroups.Gameplay, unitPlayerHandle.IsValid);
            // A null or empty cosmetic id fails this check; the handle must also be valid.
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(cosmeticDataId));

            UnitEntityHandle = unitPlayerHandle;
            CosmeticDataId = cosmeticDataId;
            Playing = playing;
            Scheduled = scheduled;
        }

        public override string ToString()
        {
            // The debug string reports Playing but leaves Scheduled out, so logs alone don't show
            // that flag.
            return $"{nameof(WorldStateChangeCosmeticPlaying)}-EntityHandle:{UnitEntityHandle}-CosmeticDataId:{CosmeticDataId}-Playing:{Playing}";
        }
    }
}
