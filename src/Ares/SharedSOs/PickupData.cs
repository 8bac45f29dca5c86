/*
 * Holds editor-authored settings for a pickup: localization keys for name and description, a
 * collision shape, an addressable asset, an ability run on click, a will cost, an optional
 * required status effect, an optional interaction distance, a turn lifetime with per-turn visual
 * states, and a raycast priority. Everything is read at runtime through properties and small
 * getters.
 */
using System.Collections.Generic;
using FixedPointy;
using UnityEngine;
using UnityEngine.AddressableAssets;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares.SharedSOs;

/// <summary>
/// Defines baseline data for pickups
/// </summary>
public sealed class PickupData : BaseData,
    INameable, IDescribeable, IAssetAddress, ICollidable
{
    /// <summary>
    /// Worldspace visual state for a pickup
    /// </summary>
    public enum VisualState
    {
        None = 0,
        Outro = 1,
        Dying = 2,
        Spawn = 3,

        /// <summary>
        /// Size states start at 50, leaving a gap after the lifecycle states above.
        /// </summary>
        Small = 50,
        Medium = 51,
        Large = 52,
        ExtraLarge = 53
    }
        
    [Space, SerializeField, Localize(false)]
    private string pickupName = string.Empty;

    [SerializeField]
    private bool isPrimaryPickupOrb = false;
        
    [Description, SerializeField, Localize(false)]
    private string description = string.Empty;

    [SerializeField]
    private CollisionData collisionData =
        new CollisionData(CollisionType.Trigger, CollisionShape.Capsule, 0.5f, 1f);

    [SerializeField]
    private bool showPickupTooltips = true;
    public string NameKey => pickupName;
    public string DescriptionKey => description;
    public string DebugName => $"{nameof(PickupData)}-{name} ({NameKey} {Guid})";
    public bool ShowTooltips => showPickupTooltips;
    public bool IsPrimaryPickupOrb => isPrimaryPickupOrb;

    [SerializeField]
    private AssetReference assetAddress;
    /// <summary>
    /// Yields the referenced asset's GUID, or an empty string when no reference is assigned.
    /// </summary>
    public string AssetAddress => assetAddress?.AssetGUID ?? string.Empty;

    public CollisionData GetCollisionData() => collisionData;

    [SerializeField]
    private AbilityData abilityTriggeredOnClick;
    public AbilityData AbilityTriggeredOnClick => abilityTriggeredOnClick;

    [SerializeField]
    private int costInWillToInteract;
    public int CostInWillToInteract => costInWillToInteract;

    [SerializeField]
    private StatusEffectData statusEffectRequiredToActivate;
    /// <summary>
    /// Reports whether a required status effect is set; the out value is the field itself, so it is
    /// null whenever the method returns false.
    /// </summary>
    public bool TryGetStatusEffectRequiredToActivate(out StatusEffectData value)
    {
        bool hasValue = statusEffectRequiredToActivate != null;
        value = statusEffectRequiredToActivate;
        return hasValue;
    }

    [SerializeField]
    private FixWrapper interactionDistanceOverride = new(0f);
    [SerializeField]
    private bool hasInteractionDistanceOverride = false;
    public bool HasInteractionDistanceOverride => hasInteractionDistanceOverride;

    /// <summary>
    /// Converted from the serialized wrapper on every read; it is returned whatever
    /// HasInteractionDistanceOverride says, and defaults to zero.
    /// </summary>
    public Fix InteractionDistanceOverride => interactionDistanceOverride.ToFix();

    [Space]
    [SerializeField]
    private int turnCountUntilRemoved;
    public int TurnCountUntilRemoved => turnCountUntilRemoved;

    [SerializeField]
    private List<VisualState> statesPerTurn = new List<VisualState>();
    /// <summary>
    /// Exposes the serialized list itself, so changes made through this property alter the asset's
    /// data.
    /// </summary>
    public List<VisualState> StatesPerTurn => statesPerTurn;

    [SerializeField, Tooltip("Pickup priority when raycasted")]
    private PickupPriority pickupPriority = PickupPriority.Low;
    public PickupPriority PickupPriority => pickupPriority;
}
