/*
 * Interfaces for view objects that display game data. IDataView variants receive data, an optional
 * helper and an index through Set, and Clear resets them. The combat zone viewer takes fixed-point
 * radii and two on/off flags. The equipment viewer shows, hides and queries equipment per
 * EquipmentType and fills a caller-supplied list with that equipment's renderers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using FixedPointy;

namespace LansaLix
{
    public interface IDataViewBase
    {
        void Clear();
    }

    public interface IDataView<T> : IDataViewBase
    {
        void Set( T data, int index );
    }

    public interface IDataView<T, U> : IDataViewBase
    {
        void Set( T data, U helper, int index );
    }

    public interface IDataViewerCombatZone : IDataViewerEntityTransform
    {
        /// <summary>
        /// Fix is the FixedPointy fixed-point type, so the radii are passed as fixed-point numbers
        /// rather than floats.
        /// </summary>
        public void SetCombatZoneFenceRadius( Fix setRadius ); // desired advertising zone radius

        public void SetCombatZoneTriggerRadius( Fix setRadius ); // detection radius
        public void SetCombatZonePlayerInRange( bool isActive );

        public void SetCombatZoneActiveCombat( bool isActive );
    } // IDataViewerCombatZone

    public interface IDataViewerEntityEquipment : IDataViewer
    {
        public void SetEntityEquipmentInfo( IEnumerable<IEquipmentVisual> activeEquipmentVisuals, IEnumerable<EquipmentData> innateEquipmentItems );
        /// <summary>
        /// Passing only the type shows the equipment, because isVisible defaults to true;
        /// allowInterpolation defaults to false.
        /// </summary>
        public void SetEquipmentVisible( EquipmentType typeEquipment, bool isVisible = true, bool allowInterpolation = false );
        public bool IsEquipmentVisible( EquipmentType typeEquipment );
        public bool TryGetEquipmentRenderers( EquipmentType typeEquipment, List<Renderer> results ); // result empty if related equipment is not active or not found

    } // IDataViewerEntityEquipment
}
