/*
 * Runs the effect shown on a unit that takes damage. Binding turns on the asset root that matches
 * the unit's size category and passes the binding to the base class. Spawn and Despawn hide the
 * visuals root, and only Play shows it again, so the visuals stay hidden from spawn until play.
 * Each override then hands off to the matching base-class internal method.
 */
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxDamageVictim")]
    public sealed class FxDamageVictim : FxController
    {
        // ------------------------------------------------------------------
        #region Key Properties

        [Header("Visuals")]
        [Tooltip("Root for embedded visual assets")]
        [SerializeField, AssertNotNull] private Transform visualsRoot = null;

        /// <summary>
        /// After BindEntityController, at most one of these five roots is active: the one for the
        /// bound unit's GenericSize.
        /// </summary>
        [Space][Tooltip("Optional Assets for Small sized Units should be embedded under this root (toggled on when spawned)")]
        [SerializeField, AssertNotNull] private Transform smallAssetsRoot = null;
        [Tooltip("Optional Assets for Medium sized Units are embedded under this root (toggled on when spawned)")]
        [SerializeField, AssertNotNull] private Transform mediumAssetsRoot = null;
        [Tooltip("Optional Assets for Large sized Units are embedded under this root (toggled on when spawned)")]
        [SerializeField, AssertNotNull] private Transform largeAssetsRoot = null;
        [Tooltip("Optional Assets for XLarge sized Units are embedded under this root (toggled on when spawned)")]
        [SerializeField, AssertNotNull] private Transform extraLargeAssetsRoot = null;
        [Tooltip("Optional Assets for XXLarge sized Units are embedded under this root (toggled on when spawned)")]
        [SerializeField, AssertNotNull] private Transform extraExtraLargeAssetsRoot = null;

        #endregion
        // ------------------------------------------------------------------
        #region Properties

        private List<ActionData> tempActionDataTypeFilters = new List<ActionData>();

        /// <summary>
        /// The getter returns the same list instance each time, so callers add and remove filters
        /// on this controller's own list.
        /// </summary>
        public List<ActionData> TempActionDataTypeFilters
        { get { return tempActionDataTypeFilters; } }

        #endregion

        // ------------------------------------------------------------------
        #region IFxController

        public override void BindEntityController(WorldUnitController unitCtrl, FxHandle handle)
        {
            // Each root is set from its own comparison, so binding to a new size also switches off
            // the root left on by an earlier binding. For example, a Large unit leaves only
            // largeAssetsRoot active.
            smallAssetsRoot.gameObject.SetActive(unitCtrl.GenericSize == GenericEntitySize.Small);
            mediumAssetsRoot.gameObject.SetActive(unitCtrl.GenericSize == GenericEntitySize.Medium);
            largeAssetsRoot.gameObject.SetActive(unitCtrl.GenericSize == GenericEntitySize.Large);
            extraLargeAssetsRoot.gameObject.SetActive(unitCtrl.GenericSize == GenericEntitySize.ExtraLarge);
            extraExtraLargeAssetsRoot.gameObject.SetActive(unitCtrl.GenericSize == GenericEntitySize.ExtraExtraLarge);
            // The base binding runs only after the size roots are chosen.
            BindEntityControllerInternal(unitCtrl, handle);
        }

        public override void Spawn(bool isVisible)
        {
            // Visuals are hidden at spawn so nothing shows until Play turns them on.
            if (visualsRoot != null)
            { visualsRoot.gameObject.SetActive(false); }
            SpawnInternal(isVisible);
        }

        /// <summary>
        /// Visuals are hidden again on despawn, so a pooled instance starts hidden the next time it
        /// spawns.
        /// </summary>
        public override void Despawn(bool isVisible)
        {
            if (visualsRoot != null)
            { visualsRoot.gameObject.SetActive(false); }
            DespawnInternal(isVisible);
        }

        /// <summary>
        /// The visuals root is shown before the base play logic runs.
        /// </summary>
        public override void Play()
        {
            if (visualsRoot != null)
            { visualsRoot.gameObject.SetActive(true); }
            PlayInternal();
        }

        #endregion
    }
}
