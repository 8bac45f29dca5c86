/*
 * Records a refund of premium currency, held as a long amount, to a player unit.
 */
#define LANSALIX_LOGGING_ENABLED


namespace LansaLix.Ares
{
    public sealed class WorldStateChangeGrantRefund : WorldStateChange
    {
        public EntityHandle PlayerUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public long PremiumCurrencyAmount { get; private set; }

        /// <summary>
        /// Only the handle is asserted valid. The amount has no sign or range check, so zero and
        /// negative values pass.
        /// </summary>
        public WorldStateChangeGrantRefund(EntityHandle setPlayerUnitHandle, long currencyAmount)
        {
            Log.Assert(LogGroups.Gameplay, setPlayerUnitHandle.IsValid, "Expected setPlayerUnitHandle to be valid");

            PlayerUnitHandle = setPlayerUnitHandle;
            PremiumCurrencyAmount = currencyAmount;
        }

        /// <summary>
        /// Prints only the amount, not the player handle.
        /// </summary>
        public override string ToString()
        {
            return $"{"WorldStateChangeGrantRefund"}-PremiumCurrencyAmount:{PremiumCurrencyAmount}";
        }
    }
}
