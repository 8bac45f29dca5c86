/*
 * Builds one flattened texture of a unit's face decals. It instantiates decal prefabs under a
 * container, places them in the view of a dedicated orthographic camera, renders that camera and
 * reads the pixels back into a new Texture2D. TryUpdateDecalsForUnit runs the build and then swaps
 * the result into a per-unit cache, destroying the texture it replaces and raising
 * FaceDecalTextureUpdated. TryGetUncachedDecalImage runs the same build but leaves the cache
 * alone, so the caller keeps the returned texture. Every build first empties the container, so
 * only the current build's decals are in the scene. The component registers itself as a named
 * resource once the application is bound and unregisters on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FixedPointy;
using LansaLix.Ares;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using UnityEngine;

namespace LansaLix
{
    public class CharacterFaceDecalController : MonoBehaviour
    {
        public const string ResourceName = "CharacterFaceDecalController";

        /// <summary>
        /// ClearDecals destroys every child of this object, so anything else parented here is lost
        /// on the next build.
        /// </summary>
        [SerializeField] private GameObject faceDecalContainer;
        /// <summary>
        /// Its orthographicSize sets how normalized 0..1 decal coordinates map to local units. Its
        /// targetTexture is the surface that gets read back, so it must be assigned.
        /// </summary>
        [SerializeField] private Camera faceDecalCamera;
        [SerializeField] private bool ignoreFailureToFindApplicationBinding;

        /// <summary>
        /// Raised only by TryUpdateDecalsForUnit, after the unit's cache entry has been replaced;
        /// the uncached path never raises it.
        /// </summary>
        public event Action<IClientAssetOwnerId> FaceDecalTextureUpdated;

        private ApplicationBinding appBinding;
        /// <summary>
        /// Owns the textures it holds: an entry's texture is destroyed when CleanupDecalsForUnit or
        /// CleanupDecalsForAllUnits removes it.
        /// </summary>
        private readonly Dictionary<IClientAssetOwnerId, Texture2D> latestDecalsImagesCache = new();
        private Material decalMaterialInstance;
        /// <summary>
        /// Depth for the next placed decal. Each placement moves it 0.0625 further negative, so
        /// decals get distinct depths in placement order, and ClearDecals resets it to 0.
        /// </summary>
        private float nextDecalPositionZ;

        private void Start()
        {
            appBinding = gameObject.FindApplicationBinding(!ignoreFailureToFindApplicationBinding);
            if (appBinding != null)
            {
                // Registration waits for the app-bound callback; if no binding was found, the
                // controller is never registered.
                appBinding.NotifyWhenAppBound(() =>
                {
                    appBinding.RegisterResource(ResourceName, this);
                });
            }
        }

        private void OnDestroy()
        {
            if (appBinding != null)
            {
                appBinding.UnRegisterResource(ResourceName, this);
            }

            CoreUtil.SetMaterialInstance(ref decalMaterialInstance, null);
        }

        /// <summary>
        /// Returns true only when a new image was captured. On false, updatedDecalsImage is null
        /// and the unit's previous cached texture stays as it was.
        /// </summary>
        public bool TryUpdateDecalsForUnit(IClientAssetOwnerId unitHandle, IEnumerable<LoadedFaceDecal> loadedDecals,
            ClientAssetDB clientAssetDb, AssetLibrary assetLibrary, out Texture2D updatedDecalsImage)
        {
            var updatedDecalsImageCache = false;
            updatedDecalsImage = null;
            if (TryGetUncachedDecalImageImpl(unitHandle, loadedDecals, clientAssetDb, assetLibrary, out var updatedDecalsImageOut))
            {
                // Must come before the assignment: it destroys the old texture stored under this
                // key, and after the assignment it would destroy the new one instead.
                CleanupDecalsForUnit(unitHandle);
                latestDecalsImagesCache[unitHandle] = updatedDecalsImageOut;
                updatedDecalsImage = updatedDecalsImageOut;
                updatedDecalsImageCache = true;
                // Handlers run after the cache holds the new texture, so TryGetLatestDecalsForUnit
                // called from a handler returns it.
                FaceDecalTextureUpdated?.Invoke(unitHandle);
            }

            return updatedDecalsImageCache;
        }

        /// <summary>
        /// The returned texture is not cached and nothing in this class destroys it, so the caller
        /// owns it.
        /// </summary>
        public bool TryGetUncachedDecalImage(IClientAssetOwnerId unitHandle, IEnumerable<LoadedFaceDecal> loadedDecals,
            ClientAssetDB clientAssetDb, AssetLibrary assetLibrary, out Texture2D updatedDecalsImage)
        {
            return TryGetUncachedDecalImageImpl(unitHandle, loadedDecals, clientAssetDb, assetLibrary, out updatedDecalsImage);
        }

        /// <summary>
        /// Works in two passes over loadedDecals. The first checks that every primary and non-empty
        /// secondary asset is already loaded for the unit, and any miss aborts the build with false
        /// and no capture. The second instantiates and places each decal; per-decal failures
        /// (missing data, failed instantiation, unknown type) are only logged and skipped. The
        /// capture still runs after such failures, so the image can lack those decals.
        /// </summary>
        private bool TryGetUncachedDecalImageImpl(IClientAssetOwnerId unitHandle, IEnumerable<LoadedFaceDecal> loadedDecals,
            ClientAssetDB clientAssetDb, AssetLibrary assetLibrary, out Texture2D updatedDecalsImage)
        {
            var captureDecalsImage = false;
            updatedDecalsImage = null;

            // Runs before validation, so even a build that fails validation leaves the container
            // empty.
            ClearDecals();

            var hasError = false;
            // The loop continues after the first miss so that every missing asset gets logged.
            foreach (var faceDecal in loadedDecals)
            {
                if (!clientAssetDb.HasResource(unitHandle, faceDecal.AssetName))
                {
                    Log.Warning(LogGroups.Gameplay,
                        $"Decal asset was not previously loaded when applying face decal to player unit: {unitHandle} - decal prefab asset name: {faceDecal.AssetName}. Face decals image will not be updated");
                    hasError = true;
                }

                if (!string.IsNullOrEmpty(faceDecal.SecondaryAssetName) &&
                    !clientAssetDb.HasResource(unitHandle, faceDecal.SecondaryAssetName))
                {
                    Log.Warning(LogGroups.Gameplay,
                        $"Decal asset was not previously loaded when applying face decal to player unit: {unitHandle} - decal prefab asset name: {faceDecal.SecondaryAssetName}. Face decals image will not be updated");
                    hasError = true;
                }
            }

            if (!hasError)
            {
                // loadedDecals is enumerated a second time here, so it must yield the same items
                // on each pass.
                foreach (var faceDecal in loadedDecals)
                {
                    var placement = faceDecal.DecalPlacement;

                    // Find root data
                    if (!assetLibrary.TryGetData(placement.DataId, out CharacterFaceDecalData decalData))
                    {
                        Log.Warning(LogGroups.Gameplay,
                            $"Unable to load CharacterFaceDecalData when applying face decal to player unit: {unitHandle} - dataId: {placement.DataId}");
                        continue;
                    }

                    // Determine normalized position with decal offset
                    var normalizedPos = placement.NormalizedPosition + decalData.PositionOffset;

                    switch (faceDecal.DecalType)
                    {
                        case CharacterFaceDecalType.Standard:

                            // Create game object for decal
                            if (clientAssetDb.TryInstantiate(unitHandle, faceDecal.AssetName, out GameObject decalInstance))
                            {
                                SetDecalTransformAndParent(decalInstance, normalizedPos, placement.RotationInDegrees,
                                    placement.NormalizedScale, placement.DecalTint, placement.IsMirrored);
                            }
                            else
                            {
                                Log.Warning(LogGroups.Gameplay,
                                    $"Decal asset could not be instantiated when applying standard face decal to player unit: {unitHandle} - decal prefab asset name: {faceDecal.AssetName}. Face decals image may have missing decals");
                            }

                            break;
                        case CharacterFaceDecalType.Eyes:
                            // For eyes, X is the full distance between the two eyes, and each eye
                            // sits half of it either side of the 0.5 center. Example: X = 0.4
                            // gives a half of 0.2, so the left eye is at 0.3 and the right at 0.7,
                            // both at the same Y.
                            var halfPosValue = normalizedPos.X * Fix.Half;
                            var leftPos = new FixVec2(Fix.Half - halfPosValue, normalizedPos.Y);
                            var rightPos = new FixVec2(Fix.Half + halfPosValue, normalizedPos.Y);

                            // Create game objects for decals - one for left, one for right
                            if (string.IsNullOrEmpty(faceDecal.SecondaryAssetName))
                            {
                                // With one asset, both eyes are copies of the same prefab; the
                                // right copy is flipped horizontally and its rotation negated so
                                // the pair is symmetric.
                                if (clientAssetDb.TryInstantiate(unitHandle, faceDecal.AssetName, out GameObject decalInstanceLeft) &&
                                    clientAssetDb.TryInstantiate(unitHandle, faceDecal.AssetName, out GameObject decalInstanceRight))
                                {
                                    SetDecalTransformAndParent(decalInstanceLeft, leftPos, placement.RotationInDegrees,
                                        placement.NormalizedScale, placement.DecalTint, false);
                                    SetDecalTransformAndParent(decalInstanceRight, rightPos, -placement.RotationInDegrees,
                                        placement.NormalizedScale, placement.DecalTint, true);
                                }
                                else
                                {
                                    // Covers the case where the first instance was created but the
                                    // second failed, so no lone eye stays in the container.
                                    if (decalInstanceLeft != null)
                                    {
                                        UnityEngine.Object.Destroy(decalInstanceLeft);
                                    }

                                    Log.Warning(LogGroups.Gameplay,
                                        $"Decal asset could not be instantiated when applying eyes face decal to player unit: {unitHandle} - decal prefab asset name: {faceDecal.AssetName}. Face decals image may have missing decals");
                                }
                            }
                            else
                            {
                                // IsMirrored swaps which asset goes to which side. When false, the
                                // primary goes left unflipped and the secondary goes right
                                // flipped. When true, the secondary goes left flipped and the
                                // primary goes right unflipped.
                                if (clientAssetDb.TryInstantiate(unitHandle, faceDecal.AssetName, out GameObject decalLeft) &&
                                    clientAssetDb.TryInstantiate(unitHandle, faceDecal.SecondaryAssetName, out GameObject decalRight))
                                {
                                    SetDecalTransformAndParent(placement.IsMirrored ? decalRight : decalLeft, leftPos, placement.RotationInDegrees,
                                        placement.NormalizedScale, placement.DecalTint, placement.IsMirrored);
                                    SetDecalTransformAndParent(placement.IsMirrored ? decalLeft : decalRight, rightPos, -placement.RotationInDegrees,
                                        placement.NormalizedScale, placement.DecalTint, !placement.IsMirrored);
                                }
                                else
                                {
                                    if (decalLeft != null)
                                    {
                                        UnityEngine.Object.Destroy(decalLeft);
                                    }

                                    Log.Warning(LogGroups.Gameplay,
                                        $"Decal assets could not be instantiated when applying eyes face decal to player unit: {unitHandle} - primary decal prefab asset name: {faceDecal.AssetName} - secondary decal prefab asset name: {faceDecal.SecondaryAssetName}. Face decals image may have missing decals");
                                }
                            }

                            break;
                        default:
                            Log.Warning(LogGroups.Gameplay,
                                $"Decal type is not yet implemented when applying standard face decal to player unit: {unitHandle} - decal type: {faceDecal.DecalType} - prefab asset name: {faceDecal.AssetName}. Face decals image may have missing decals");
                            break;
                    }
                }

                // Only a failed texture-format lookup makes the capture fail; skipped decals do
                // not stop it.
                if (TryCaptureDecalsImage(out var decalsImageTemp))
                {
                    updatedDecalsImage = decalsImageTemp;
                    captureDecalsImage = true;
                }
            }

            return captureDecalsImage;
        }

        /// <summary>
        /// The texture stays owned by this controller and is destroyed on the unit's next
        /// successful update or cleanup.
        /// </summary>
        public bool TryGetLatestDecalsForUnit(IClientAssetOwnerId unitHandle, out Texture2D latestDecalsImage)
        {
            return latestDecalsImagesCache.TryGetValue(unitHandle, out latestDecalsImage);
        }

        /// <summary>
        /// Any reference handed out earlier for this unit points to a destroyed texture after this
        /// call, and no event is raised.
        /// </summary>
        public void CleanupDecalsForUnit(IClientAssetOwnerId unitHandle)
        {
            if (latestDecalsImagesCache.TryGetValue(unitHandle, out var latestDecalsImage))
            {
                UnityEngine.Object.Destroy(latestDecalsImage);
                latestDecalsImagesCache.Remove(unitHandle);
            }
        }

        public void CleanupDecalsForAllUnits()
        {
            foreach (var latestDecalsImage in latestDecalsImagesCache.Values)
            {
                UnityEngine.Object.Destroy(latestDecalsImage);
            }
            latestDecalsImagesCache.Clear();
        }

        /// <summary>
        /// Each child is deactivated because Unity's Destroy is deferred to the end of the frame,
        /// while the capture renders at once. Without this, old decals would still show in the
        /// image. DetachChildren then empties the container's child list immediately.
        /// </summary>
        private void ClearDecals()
        {
            foreach (Transform decalIdx in faceDecalContainer.transform)
            {
                var decalTransform = (Component)decalIdx;
                decalTransform.gameObject.SetActive(false);
                Destroy(decalTransform.gameObject);
            }

            faceDecalContainer.transform.DetachChildren();
            nextDecalPositionZ = 0;
        }

        /// <summary>
        /// Maps a normalized position to local units centered on the camera view as (pos - 0.5) * 2
        /// * orthographicSize, and uses the same factor for scale. Example: orthographicSize 5
        /// gives a factor of 10, so position (0.3, 0.5) becomes (-2, 0) and scale 0.2 becomes 2; a
        /// mirrored decal gets x scale -2.
        /// </summary>
        private void SetDecalTransformAndParent(GameObject decalInstance, FixVec2 normalizedPosition,
            Fix rotationInDegrees, Fix normalizedScale, FixColor3 decalTint, bool mirrorImageHorizontally)
        {
            var orthoSize = faceDecalCamera.orthographicSize * 2;
            var scaleInWorldSize = new Vector2((normalizedScale.ToFloat()) * (mirrorImageHorizontally ? -1 : 1),
                                               (normalizedScale.ToFloat())) * orthoSize;

            var rotationQuat = UnityEngine.Quaternion.Euler(0, 0, rotationInDegrees.ToFloat());
            var normalizedPosAs2DUnityVector = normalizedPosition.ToVector2();

            var normalizedPosShiftWorld = (normalizedPosAs2DUnityVector - Vector2.one * 0.5f) * orthoSize;

            decalInstance.transform.localScale = scaleInWorldSize;
            decalInstance.transform.localRotation = rotationQuat;
            decalInstance.transform.localPosition = new Vector3(normalizedPosShiftWorld.x, normalizedPosShiftWorld.y,
                nextDecalPositionZ);
            nextDecalPositionZ -= 0.0625f;

            // Reading renderer.material makes Unity create a per-renderer copy. The field only
            // tracks the most recently placed decal's material, and the tint goes onto that copy.
            CoreUtil.SetMaterialInstance(ref decalMaterialInstance, decalInstance.GetComponent<MeshRenderer>().material);

            decalMaterialInstance.SetColor("_PrimaryColor", decalTint.ToColor().ClampColorBounds());

            GameObjectUtil.SetParentKeepLocalScale(decalInstance.transform, faceDecalContainer.transform, false);
        }

        /// <summary>
        /// Renders the camera into its target and copies the pixels into a new CPU-side Texture2D
        /// of matching size, format and mip setting, which the caller owns. Returns false when
        /// TextureHelper finds no Texture2D format for the target's format.
        /// </summary>
        private bool TryCaptureDecalsImage(out Texture2D result)
        {
            var success = false;
            result = null;

            var camTarget = faceDecalCamera.targetTexture;

            if (TextureHelper.TryGetTextureFormat(camTarget.format, out var textureFormat))
            {
                var oldRt = RenderTexture.active;
                // ReadPixels reads from the active render texture, so the camera target has to be
                // made active first; the previous one is restored afterwards.
                RenderTexture.active = camTarget;

                faceDecalCamera.Render();

                var tex = new Texture2D(camTarget.width, camTarget.height, textureFormat, camTarget.useMipMap);
                tex.ReadPixels(new Rect(0, 0, camTarget.width, camTarget.height), 0, 0);
                // Apply uploads the read pixels so the texture can be sampled.
                tex.Apply();

                RenderTexture.active = oldRt;

                result = tex;
                success = true;
            }

            return success;
        }
    }
}
