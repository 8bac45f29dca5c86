/*
 * Exposes a set of serialized filters (direction of the change, gameplay context, source entity
 * type, stat, resource type and a special-case context) through read-only properties that other
 * code can read to decide whether this effect applies to a stat or resource change. When bound to
 * a unit, it first turns on only the asset root that matches the unit's generic size and then
 * hands the binding to the base controller.
 */
using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxStatResource Change")]
    public class FxStatResourceChange : FxController
    {
        public enum AmountFilter
        {
            Increased,
            Decreased,
        }

        public enum ContextFilter
        {
            NONE,
            CooldownsReduced,
            AbilityCrit,
        }

        [Header("Common Filters")]

        [SerializeField]
        AmountFilter amountFilter;

        [SerializeField]
        GameplayChangeContext gameplayFilter;

        [SerializeField]
        EntityType sourceEntityFilter;

        [SerializeField, Header("Stat Change Filters")]
        StatData statType;

        [SerializeField, Header("Resource Change Filters")]
        ResourceType resourceType = ResourceType.NONE;

        [SerializeField, Header("Special Case Filters")]
        ContextFilter contextFilter;

        [Header("Visuals")]
        [SerializeField, AssertNotNull, Tooltip("Optional Assets for Small sized Units should be embedded under this root (toggled on when spawned)")]
        Transform smallAssetsRoot;
        [SerializeField, AssertNotNull, Tooltip("Optional Assets for Medium sized Units are embedded under this root (toggled on when spawned)")]
        Transform mediumAssetsRoot;
        [SerializeField, AssertNotNull, Tooltip("Optional Assets for Large sized Units are embedded under this root (toggled on when spawned)")]
        Transform largeAssetsRoot;
        [SerializeField, AssertNotNull, Tooltip("Optional Assets for Extra Large sized Units are embedded under this root (toggled on when spawned)")]
        Transform extraLargeAssetsRoot;

        #region Public Properties
        public AmountFilter AmountChangedFilter => amountFilter;
        public GameplayChangeContext GameplayContextFilter => gameplayFilter;
        public EntityType SourceEntityFilter => sourceEntityFilter;
        /// <summary>
        /// Returns string.Empty when no stat asset is assigned, so this property never yields null.
        /// </summary>
        public string StatGuid => statType != null ? statType.Guid : string.Empty;
        public ResourceType ResourceChangedType => resourceType;
        public ContextFilter CustomContextFilter => contextFilter;
        #endregion

        #region FxController
        /// <summary>
        /// Each of the four roots is switched on its own, so a unit of Medium size ends with only
        /// mediumAssetsRoot active. A size outside these four turns all of them off. None of the
        /// roots is null-checked, so all four must be assigned.
        /// </summary>
        public override void BindEntityController(WorldUnitController unitController, FxHandle handle)
        {
            smallAssetsRoot.gameObject.SetActive(unitController.GenericSize == GenericEntitySize.Small);
            mediumAssetsRoot.gameObject.SetActive(unitController.GenericSize == GenericEntitySize.Medium);
            largeAssetsRoot.gameObject.SetActive(unitController.GenericSize == GenericEntitySize.Large);
            extraLargeAssetsRoot.gameObject.SetActive(unitController.GenericSize == GenericEntitySize.ExtraLarge);

            // The visuals are toggled before the internal bind runs.
            BindEntityControllerInternal(unitController, handle);
        }
        #endregion
    }
}
