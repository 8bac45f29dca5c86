/*
 * Reports that a unit gained currency, holding the amount added and the resulting total, and
 * supports client prediction. IsSameAsPredicted checks a predicted copy against this one, and
 * CreatePredictionWrapper wraps it for a given prediction flow. GetWorldStateChangeId returns the
 * id passed at construction.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangeAddCurrencyToUnit : WorldStateChangeSupportsPrediction
    {
        public EntityHandle UnitEntityHandle { get; private set; } = EntityHandle.InvalidEntity;
        public CurrencyType CurrencyType { get; private set; }
        /// <summary>
        /// The constructor overwrites these -1 defaults. AmountAdded has no range check, while
        /// NewCurrencyAmount must be zero or more, and the currency type must not be NONE.
        /// </summary>
        public long AmountAdded { get; private set; } = -1;
        public long NewCurrencyAmount { get; private set; } = -1;
        public WorldStateChangeId WorldStateChangeId { get; private set; } = LansaLix.Ares.WorldStateChangeId.Invalid;

        public WorldStateChangeAddCurrencyToUnit( EntityHandle unitEntityHandle,
            CurrencyType currencyType,
            long amountAdded,
            long newCurrencyAmount,
            WorldStateChangeId worldStateChangeId )
        {
            Log.Assert( LogGroups.Gameplay, unitEntityHandle.IsValid, "Expected valid unitEntityHandle value" );
            Log.Assert( LogGroups.Gameplay, currencyType != CurrencyType.NONE, "Expected valid currencyType value" );
            Log.Assert( LogGroups.Gameplay, newCurrencyAmount >= 0, "Expected valid newCurrencyAmount value" );
            UnitEntityHandle = unitEntityHandle;
            CurrencyType = currencyType;
            AmountAdded = amountAdded;
            NewCurrencyAmount = newCurrencyAmount;
            WorldStateChangeId = worldStateChangeId;
        }

        public override WorldStateChangeId GetWorldStateChangeId()
        {
            return WorldStateChangeId;
        }

        /// <summary>
        /// Returns false when the prediction is null or of another type, because the as cast then
        /// yields null. Otherwise all five fields must match: a prediction of 50 added for a new
        /// total of 150 fails against a confirmed 50 added for 140.
        /// </summary>
        public override bool IsSameAsPredicted( WorldStateChange worldStateChangePredicted )
        {
            var predictedAsAddCurrency = worldStateChangePredicted as WorldStateChangeAddCurrencyToUnit;
            return predictedAsAddCurrency != null &&
                UnitEntityHandle == predictedAsAddCurrency.UnitEntityHandle &&
                CurrencyType == predictedAsAddCurrency.CurrencyType &&
                AmountAdded == predictedAsAddCurrency.AmountAdded &&
                NewCurrencyAmount == predictedAsAddCurrency.NewCurrencyAmount &&
                WorldStateChangeId == predictedAsAddCurrency.WorldStateChangeId;
        }

        /// <summary>
        /// Wraps this instance, not a copy, in the generic prediction wrapper, tagged with the
        /// given flow type.
        /// </summary>
        public override WorldStateChange CreatePredictionWrapper( PredictionFlowType predictionFlowType )
        {
            return new WorldStateChangePredictionWrapper<WorldStateChangeAddCurrencyToUnit>( this, predictionFlowType );
        }

        public override string ToString()
        {
            return string.Format( "{0}-UnitEntityHandle:{1}-CurrencyType:{2}-AmountAdded:{3}-NewCurrencyAmount:{4}-WorldStateChangeId:{5}",
                nameof( WorldStateChangeAddCurrencyToUnit ),
                UnitEntityHandle,
                CurrencyType,
                AmountAdded,
                NewCurrencyAmount,
                WorldStateChangeId );
        }
    }
}
