/*
 * Draws the marker for a player ping. When no entity is pinged, a directional target marker sits
 * at the destination. When an entity is pinged, a ring sits at that entity's position instead: one
 * unit ring chosen by unit size, or one interactable ring chosen by targeting radius.
 * GenerateTargetingAssets and SetInitialPositionsAndRotations build the rings and fill
 * selectionRanges, then reset the tracked handle so the next UpdatePing starts from the
 * nothing-pinged state. UpdatePing runs each frame. It only moves the active object until the
 * pinged handle changes, and then it switches which objects and rings are shown.
 */
using System.Collections.Generic;
using FixedPointy;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix.Ares
{
    public class PlayerPingTargetingElement : TargetingElement
    {
        /// <summary>
        /// Radius of the target marker; it is passed negated when the target filigrees are built.
        /// </summary>
        [SerializeField] private float targetSize = 1;
        /// <summary>
        /// Multiplier on each unit size's x scale. Half of the product is the ring range stored in
        /// selectionRanges.
        /// </summary>
        [SerializeField] private float selectionSizeScale = 1;
        /// <summary>
        /// Added to each interactable ring's index to get its radius: ring i has radius i + buffer.
        /// </summary>
        [SerializeField] private float interactableSelectionRadiusBuffer = 0.5f;
        [AssertNotNull, SerializeField] private RadialFiligrees[] unitSelectionAssets;
        [SerializeField, AssertNotNull] private RadialFiligrees[] interactableSelectionAssets;
        [SerializeField, AssertNotNull] private TargetingFiligrees targetFiligrees;
        [SerializeField, AssertNotNull] private GameObject targetParentObject;
        [AssertNotNull, SerializeField] private GameObject selectionParentObject;

        /// <summary>
        /// Ring range for each unit size index, kept parallel to unitSelectionAssets. It is
        /// refilled on generation and on initial placement, and read by SetTargetingIsInRange.
        /// </summary>
        private readonly List<float> selectionRanges = new();

        /// <summary>
        /// Last pinged handle seen. TrySetPingSelection compares against it so that it switches
        /// visibility only when the target changes.
        /// </summary>
        private EntityHandle currentPingTargetHandle;

        /// <summary>
        /// Registers every filigree asset (unit rings, interactable rings and target filigrees) in
        /// the base class's TargetAssets collection.
        /// </summary>
        protected override void InitElement()
        {
            foreach (RadialFiligrees filigree in unitSelectionAssets)
            {
                filigree.AddAssets(TargetAssets);
            }
            foreach (RadialFiligrees itemSelectionAsset in interactableSelectionAssets)
            {
                itemSelectionAsset.AddAssets(TargetAssets);
            }
            foreach (var filigree in targetFiligrees.Filigrees)
            {
                TargetAssets.Add(filigree.TargetAsset);
            }
        }

        protected override void GenerateAbilityMeshes(TargetElementInfo targetElementInfo)
        {
            GenerateTargetingAssets(targetElementInfo, targetElementInfo.abilityId);
        }

        private void SetParentTransforms(TargetElementInfo targetElementInfo)
        {
            Vector3 targetPosition = targetElementInfo.positionDestination;
            targetParentObject.transform.position = targetPosition;
            // The marker's forward axis points opposite to the origin-to-target direction, so it
            // faces back toward the origin.
            targetParentObject.transform.rotation = Quaternion.LookRotation(-targetElementInfo.toTargetPosDir, Vector3.up);
        }

        public void UpdatePing(WorldState.IReadonly worldStateRo,
            CreateUnityEntitiesSystem.State.IReadonly entitiesSystemRo,
            TargetingSystem.State.IReadonly targetingSystemRo, AssetLibrary assetLibrary,
            TargetElementInfo targetElementInfo)
        {
            SetFxPosition(targetElementInfo.positionOrigin);
            // The target marker is repositioned only when nothing is pinged; while an entity is
            // pinged it stays where it was.
            if (!TrySetPingSelection(worldStateRo, entitiesSystemRo, targetingSystemRo, assetLibrary, targetElementInfo.positionDestination.ToFixVec2()))
            {
                SetParentTransforms(targetElementInfo);
            }
        }

        private bool TrySetPingSelection(WorldState.IReadonly worldStateRo,
            CreateUnityEntitiesSystem.State.IReadonly entitiesSystemRo,
            TargetingSystem.State.IReadonly targetingSystemRo, AssetLibrary assetLibrary,
            FixVec2 targetPosition,
            bool forceUpdate = false)
        {
            var pingTargetHandle = targetingSystemRo.GetPingedEntityHandle();
            bool isPointingAtEntity = pingTargetHandle.IsValid;

            worldStateRo.GetUnitCombatDBRo();
            if (isPointingAtEntity)
            {
                // A pinged entity overrides the cursor destination, so the ring snaps to the
                // entity.
                targetPosition = targetingSystemRo.GetPingedEntityPosition();
            }

            var worldPingTargetPos = targetPosition.FixVec2ToVector3();
            // The ring keeps the target marker's height and takes only x and z from the ping.
            worldPingTargetPos.y = targetParentObject.transform.position.y;
            selectionParentObject.transform.position = worldPingTargetPos;

            // When the handle is unchanged and no update is forced, only the position above is
            // updated and the current visibility is kept.
            if (currentPingTargetHandle != pingTargetHandle || forceUpdate)
            {
                //Reset state if we've switched targets or we're forcing an update
                currentPingTargetHandle = pingTargetHandle;
                // The marker and the selection ring are mutually exclusive: the marker shows for
                // an invalid handle, the ring for a valid one.
                targetParentObject.gameObject.SetActive(currentPingTargetHandle.IsInvalid);
                selectionParentObject.gameObject.SetActive(currentPingTargetHandle.IsValid);

                if (currentPingTargetHandle.IsValid)
                {
                    bool isUnit = targetingSystemRo.GetPingedEntityType() == EntityType.Unit;
                    // A unit whose size cannot be resolved falls through to the interactable
                    // branch and is drawn by targeting radius.
                    if (isUnit &&
                        FxTargetingControllerPlayer.TryGetUnitSizeScale(currentPingTargetHandle, worldStateRo, assetLibrary,
                            out _, out var targetUnitSize))
                    {
                        foreach (RadialFiligrees itemSelectionAsset in interactableSelectionAssets)
                        {
                            itemSelectionAsset.gameObject.SetActive(false);
                        }

                        for (int i = 0; i < unitSelectionAssets.Length; ++i)
                        {
                            // Only the ring whose index equals the size's byte value is shown; for
                            // example, size 2 shows ring 2. A size past the array's end shows no
                            // ring.
                            unitSelectionAssets[i].gameObject.SetActive(i == (byte) targetUnitSize);
                        }
                    }
                    else
                    {
                        foreach (RadialFiligrees unitSelectionAsset in unitSelectionAssets)
                        {
                            unitSelectionAsset.gameObject.SetActive(false);
                        }
                    
                        //Interactable target
                        int itemRadiusSizeIndex = System.Math.Clamp(
                            (int)Mathf.Floor(targetingSystemRo.GetPingedEntityTargetingRadius().ToFloat()), 
                            0, 
                            interactableSelectionAssets.Length - 1);
                    
                        for (int i = 0; i < interactableSelectionAssets.Length; ++i)
                        {
                            interactableSelectionAssets[i].gameObject.SetActive(i == itemRadiusSizeIndex);
                        }
                    }

                    // The element is unhidden only once an entity is pinged.
                    SetIsHiding(false);
                }
                else
                {
                    // With no pinged entity, every ring is hidden and only the target marker
                    // remains.
                    ClearSelectables();
                }
            }

            return currentPingTargetHandle.IsValid;
        }


        public override void SetTargetingIsInRange(bool setIsInRange, bool forceUpdate = false)
        {
            // Repeated calls with the same state do nothing unless an update is forced.
            if(!forceUpdate && setIsInRange == IsInRange)
                return;
        
            base.SetTargetingIsInRange(setIsInRange, forceUpdate);

            targetFiligrees.SetInRange(IsInRange);

            for (int i = 0; i < unitSelectionAssets.Length; ++i)
            {
                // The guard covers calls made before selectionRanges is filled, or when it holds
                // fewer entries than there are rings.
                if(i < selectionRanges.Count)
                    unitSelectionAssets[i].SetInRange(setIsInRange, selectionRanges[i]);
            }
            
            foreach (RadialFiligrees itemSelectionAsset in interactableSelectionAssets)
            {
                // Interactable rings get a range of 0 rather than a per-ring value.
                itemSelectionAsset.SetInRange(setIsInRange, 0);
            }

            UpdateCombatCenter();
        }

        public void SetPingSelectionIsActive(bool pingSelectionIsActive)
        {
            // Forcing the update pushes the state to all filigrees even when IsInRange already
            // matches.
            SetTargetingIsInRange(pingSelectionIsActive, true);
        }

        public override void SetActive(bool setIsActive)
        {
            gameObject.SetActive(setIsActive);
            // Each activation or deactivation also resets the filigrees to out of range.
            SetTargetingIsInRange(false, true);
        }

        private void GenerateTargetingAssets(TargetElementInfo targetElementInfo, string abilityId)
        {
            // The handle is reset and the directional marker shown, so the next UpdatePing starts
            // from the state with nothing pinged.
            currentPingTargetHandle = EntityHandle.InvalidEntity;
            targetParentObject.gameObject.SetActive(true);
            selectionParentObject.gameObject.SetActive(false);
            
            // The target filigrees span 180 degrees; the other two arguments are passed as shown.
            targetFiligrees.CreateRadialFiligrees(abilityId, 180, -targetSize);

            selectionRanges.Clear();
            for (int i = 0; i < unitSelectionAssets.Length; ++i)
            {
                var sizeScale = FxTargetingControllerPlayer.TryGetUnitSizeScale((GenericEntitySize)(byte)i).x;
                // Example: a size scale x of 2 with selectionSizeScale 1 gives a range of 1.
                var selectionRange = sizeScale * selectionSizeScale / 2;
                selectionRanges.Add(selectionRange);
                unitSelectionAssets[i].CreateRadialFiligrees(abilityId, 360, 0, selectionRange);
            }

            for (int i = 0; i < interactableSelectionAssets.Length; ++i)
            {
                // With a buffer of 0.5, ring 1 has radius 1.5, so a pinged radius between 1 and 2
                // selects a ring slightly larger than itself.
                interactableSelectionAssets[i].CreateRadialFiligrees(abilityId, 360, 0, i + interactableSelectionRadiusBuffer);
            }

            // Forced so that the newly built filigrees start in the out-of-range state.
            SetTargetingIsInRange(false, true);
        }

        protected override void SetInitialPositionsAndRotations(TargetElementInfo targetElementInfo)
        {
            // Same reset as in GenerateTargetingAssets, so placement starts with nothing pinged.
            currentPingTargetHandle = EntityHandle.InvalidEntity;
            targetParentObject.gameObject.SetActive(true);
            selectionParentObject.gameObject.SetActive(false);
            
            SetParentTransforms(targetElementInfo);

            var characterPivotRotation = Quaternion.LookRotation(-targetElementInfo.toTargetPosDir, Vector3.up);
            targetFiligrees.SetRadialFiligreeRotations(characterPivotRotation);
            targetFiligrees.SetRadialFiligreePositions(targetElementInfo.positionDestination, targetElementInfo.toTargetPosDir, 1.0f);

            // A rotation from a vector to itself is the identity rotation.
            var zeroZRotation = Quaternion.FromToRotation(-Vector3.forward, -Vector3.forward);
            
            selectionRanges.Clear();
            for (int i = 0; i < unitSelectionAssets.Length; ++i)
            {
                // This repeats the range calculation from GenerateTargetingAssets, so both fill
                // selectionRanges identically.
                var sizeScale = FxTargetingControllerPlayer.TryGetUnitSizeScale((GenericEntitySize)(byte)i).x;
                var selectionRange = sizeScale * selectionSizeScale / 2;
                selectionRanges.Add(selectionRange);
                unitSelectionAssets[i].SetInitialRadialFiligreeRotations(zeroZRotation, selectionRange);
                unitSelectionAssets[i].SetInitialRadialFiligreePositions(-Vector3.forward, selectionRange);
            }

            for (int i = 0; i < interactableSelectionAssets.Length; ++i)
            {
                interactableSelectionAssets[i].SetInitialRadialFiligreeRotations(zeroZRotation, i + interactableSelectionRadiusBuffer);
                interactableSelectionAssets[i].SetInitialRadialFiligreePositions(-Vector3.forward, i +  interactableSelectionRadiusBuffer);
            }

            // All rings start hidden until TrySetPingSelection picks one.
            ClearSelectables();
            
            SetIsHiding(false);
            SetTargetingIsInRange(false, true);
        }
        
        /// <summary>
        /// Hides every unit ring and every interactable ring. The selection parent's own active
        /// state is left as it is.
        /// </summary>
        private void ClearSelectables()
        {
            foreach (RadialFiligrees filigree in unitSelectionAssets)
            {
                filigree.gameObject.SetActive(false);
            }
            foreach (RadialFiligrees itemSelectionAsset in interactableSelectionAssets)
            {
                itemSelectionAsset.gameObject.SetActive(false);
            }
        }
    }
}
