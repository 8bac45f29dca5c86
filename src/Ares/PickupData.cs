/*
 * Describes a pickup asset as serialized configuration read through read-only properties. It
 * covers localization keys, an addressable asset GUID, collision data, an ability fired on click,
 * a will cost and an optional required status effect. It also covers tooltip and
 * interaction-distance settings, a raycast priority, and a removal turn count with per-turn visual
 * states. No member changes state after load: each reads a serialized field, and only the asset
 * reference and the fixed-point wrapper are converted on access.
 */
namespace LansaLix.Ares
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.AddressableAssets;

    public sealed class PickupData : BaseData, INameable, IDescribeable, IAssetAddress, ICollidable
    {
        public string NameKey => pickupName;
        public string DescriptionKey => description;
        public string DebugName => $"{nameof(PickupData)}-{this.name} ({NameKey} {Guid})";
        public bool ShowTooltips => showPickupTooltips;

        public bool IsPrimaryPickupOrb => this.isPrimaryPickupOrb;

        /// <summary>
        /// Yields the reference's AssetGUID, or an empty string when the reference itself is null.
        /// </summary>
        public string AssetAddress => assetAddress?.AssetGUID ?? string.Empty;
        public CollisionData GetCollisionData()
        {
            return this.collisionData;
        }

        [SerializeField] private bool isPrimaryPickupOrb = false;
        [Space]
        [SerializeField, Localize] private string pickupName = string.Empty;
        [SerializeField, Localize, Description] private string description = string.Empty;
        [SerializeField] private AssetReference assetAddress = default;
        [SerializeField] private AbilityData abilityTriggeredOnClick = default;
        /// <summary>
        /// New assets default to a ground-environment sphere built from the two given float values;
        /// assets saved with other values keep theirs.
        /// </summary>
        [SerializeField] private CollisionData collisionData = new(CollisionType.Ground_Environment, CollisionShape.Sphere, 0.5f, 1.0f);
        [SerializeField] private int costInWillToInteract = default;
        [SerializeField] private StatusEffectData statusEffectRequiredToActivate = default;
        [SerializeField] private bool showPickupTooltips = true;
        [SerializeField] private bool hasInteractionDistanceOverride = false;
        [SerializeField] private FixWrapper interactionDistanceOverride = new FixWrapper(0);

        /// <summary>
        /// Used when raycasting to choose the pickup which best compliments the relative move direction.
        /// </summary>
        [Tooltip("Pickup priority when raycasted")]
        [SerializeField] private PickupPriority pickupPriority = PickupPriority.Low;

        [Space]
        [SerializeField] private int turnCountUntilRemoved = default;

        /// <summary>
        /// Serialized as a list of enum values; StatesPerTurn returns this same list rather than a
        /// copy, so callers that change it change the asset's data.
        /// </summary>
        [SerializeField] private List<VisualState> statesPerTurn = new();

        public AbilityData AbilityTriggeredOnClick => this.abilityTriggeredOnClick;
        public int CostInWillToInteract => this.costInWillToInteract;

        /// <summary>
        /// Determine if a pickup requires a specific status effect before it can be interacted with
        /// </summary>
        /// <param name="value">The resulting StatusEffectData if found</param>
        /// <returns>True, is pickup requires a status effect before it can be interacted with. False, otherwise</returns>
        public bool TryGetStatusEffectRequiredToActivate(out StatusEffectData value)
        {
            // The out value is assigned in both cases, so on false the caller receives null rather
            // than an unset variable.
            var result = this.statusEffectRequiredToActivate != null;
            value = this.statusEffectRequiredToActivate;
            return result;
        }

        public int TurnCountUntilRemoved => this.turnCountUntilRemoved;
        public List<VisualState> StatesPerTurn => statesPerTurn;

        /// <summary>
        /// Unity stores enum fields by their numeric value, so renumbering a member would change
        /// what already-saved StatesPerTurn entries mean.
        /// </summary>
        public enum VisualState : int
        {
            None = 0,
            Outro = 1,
            Dying = 2,
            Spawn = 3,
            Small = 50,
            Medium = 51,
            Large = 52,
            ExtraLarge = 53,
        }

        public bool HasInteractionDistanceOverride => this.hasInteractionDistanceOverride;

        /// <summary>
        /// Builds a new Fix from the wrapper on every read, and returns it whether or not
        /// HasInteractionDistanceOverride is set.
        /// </summary>
        public Fix InteractionDistanceOverride => this.interactionDistanceOverride.ToFix();

        public PickupPriority PickupPriority
        {
            get => this.pickupPriority;
        }
    }
}
