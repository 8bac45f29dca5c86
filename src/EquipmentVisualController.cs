using System;
using System.Collections.Generic;
using LansaLix;
using LansaLix.Ares; using LansaLix.Ares.SharedSOs;
using static LansaLix.VisualEffectsSystem.State;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Shows one character's gear. Each slot has one entry in activeEquipment,
/// activeEquipmentGameObjects and activeEquipmentMaterialInstance. Innate class items used as
/// fallbacks are also cached in the backup fields. DebugName uses Unity's overloaded null check, so
/// it returns an empty string once the component is destroyed.
/// </summary>
public sealed class EquipmentVisualController : MonoBehaviour, IDataViewerEntityEquipment     { public event Action onVisualEquipmentChanged; public string DebugName => this != null ? gameObject.name : string.Empty; public bool TryGetBodyMaterial(out Material value) => TryGetActiveEquipmentMaterialInstance(EquipmentType.Body, out value); public bool TryGetHairMaterial(out Material value) => TryGetActiveEquipmentMaterialInstance(EquipmentType.Hair, out value);
    [SerializeField] private Transform rootJoint;
    [SerializeField] private Material expectedPlayerBodyMaterial;
    private GameObject backupHair;
    private string backupHairDataId = string.Empty;
    private GameObject backupBodyArmor;
    private string backupBodyArmorDataId = string.Empty;
    private GameObject backupWeapon;
    private string backupWeaponDataId = string.Empty;
    public EntityHandle EntityHandle { get; set; } = EntityHandle.InvalidEntity;
    private ApplicationBinding appBinding;
    private ClientAssetDB clientAssetDb;
    private bool registerDataViewers = true;


    /// <summary>
    /// Holds InvalidEntity until Setup supplies the owner used for every instantiation.
    /// </summary>
    private IClientAssetOwnerId clientAssetOwnerId = EntityHandle.InvalidEntity;
    /// <summary>
    /// AttachEquipment and DetachEquipment always add and remove a slot in both this map and
    /// activeEquipmentGameObjects together.
    /// </summary>
    private readonly Dictionary<EquipmentType, IEquipmentVisual> activeEquipment = new();
    private readonly Dictionary<EquipmentType, GameObject> activeEquipmentGameObjects = new();
    private readonly Dictionary<EquipmentType, RendererMaterial> activeEquipmentMaterialInstance = new();
    /// <summary>
    /// Starts true, and is set true again whenever a slot is detached or an asset fails to
    /// instantiate.
    /// </summary>
    public bool IsLoadedEquipmentDirty { get; set; } = true;
    /// <summary>
    /// Built lazily on the first attach and reused afterwards. Maps bone names under rootJoint to
    /// transforms.
    /// </summary>
    private Dictionary<string, Transform> rootJointBones = null;
    private void Start()
    {
        appBinding = gameObject.FindApplicationBinding(true);

        // registerDataViewers is read here. Setup must therefore run before Start for
        // setRegisterDataViewers = false to take effect.
        if (appBinding != null && registerDataViewers)
        {
            appBinding.NotifyWhenAppBound(delegate
            {
                appBinding.RegisterViewer<IDataViewerEntityEquipment>(this);
            });
        }
    }
    /// <summary>
    /// RendererMaterial instances belong to this component and are destroyed with it.
    /// </summary>
    private void OnDestroy()
    {
        foreach (RendererMaterial materialInstance in activeEquipmentMaterialInstance.Values)
        {
            materialInstance.Destroy();
        }
        activeEquipmentMaterialInstance.Clear();
        UnregisterDataViewers();
    }
    public void UnregisterDataViewers()
    {
        if (appBinding != null)
        {
            appBinding.UnRegisterViewer<IDataViewerEntityEquipment>(this);
        }
    }
    private bool TryGetVfxSystem(out IFxRequest vfxSystem)
    {
        vfxSystem = null;
        if (appBinding != null)
        {
            vfxSystem = appBinding.VfxRequest();
        }
        return vfxSystem != null;
    }
    #region AttachingEquipment       
    /// <summary>
    /// Must run before UpdateEquipment. Without a ClientAssetDB, UpdateEquipment returns false and
    /// changes nothing.
    /// </summary>
    public void Setup(EntityHandle setEntityHandle, IClientAssetOwnerId setClientAssetOwnerId, ClientAssetDB setClientAssetDB, bool setRegisterDataViewers = true)
    {
        EntityHandle = setEntityHandle;
        clientAssetDb = setClientAssetDB;
        registerDataViewers = setRegisterDataViewers;

        clientAssetOwnerId = setClientAssetOwnerId;
    }
    /// <summary>
    /// Returns true only when every wanted item, including innate backups, was instantiated. On a
    /// missing rootJoint or database it returns false early, without marking the equipment dirty.
    /// </summary>
    public bool UpdateEquipment(IEnumerable<IEquipmentVisual> activeEquipmentVisuals, IEnumerable<EquipmentData> innateEquipmentItems)
    {
        if (rootJoint == null)
        {
            return false;
        }
        if (clientAssetDb == null)
        {
            return false;
        }
        bool bAllAssetsLoaded = true;
        bool isActiveAtStart = gameObject.activeSelf;
        // Attachment runs with the object active. The caller's active state is restored before
        // returning.
        if (!isActiveAtStart)
        {
            gameObject.SetActive(true);
        }

        using (GenericPools.GetDictionary<EquipmentType, IEquipmentVisual>(out var newEquipment))
        {
            foreach (IEquipmentVisual activeEquipmentVisual in activeEquipmentVisuals)
            {
                EquipmentType equipmentType = activeEquipmentVisual.EquipmentType;
                if (equipmentType != EquipmentType.NONE)
                {
                    // One visual per slot. The first one wins, except that CosmeticData always
                    // overrides, so a weapon followed by a cosmetic weapon shows the cosmetic.
                    if (!newEquipment.ContainsKey(equipmentType) || activeEquipmentVisual is CosmeticData)
                    {
                        newEquipment[equipmentType] = activeEquipmentVisual;
                    }
                }
            }
            ListPool<EquipmentType>.Get(out var updatedEquipment);
            ListPool<EquipmentType>.Get(out var equipmentToRemove);

            foreach (IEquipmentVisual newEquipmentData in newEquipment.Values)
            {
                EquipmentType newEquipmentType = newEquipmentData.EquipmentType;
                updatedEquipment.Add(newEquipmentType);
                if (!activeEquipment.ContainsKey(newEquipmentType))
                {
                    // Empty slot: try the full asset, then fall back to the preview asset.
                    if (clientAssetDb.TryInstantiate(clientAssetOwnerId, newEquipmentData.GetAssetIdentifier(), out GameObject equipmentObject) || clientAssetDb.TryInstantiate(clientAssetOwnerId, newEquipmentData.GetAssetPreviewIdentifier(), out equipmentObject))
                    {
                        AttachEquipment(newEquipmentData, newEquipmentType, equipmentObject);
                    }
                    else
                    {
                        bAllAssetsLoaded = false;
                    }

                    continue;
                }
                IEquipmentVisual oldEquipmentData = activeEquipment[newEquipmentType];
                
                // Reference comparison; the same data object already shown needs no work.
                if (oldEquipmentData == newEquipmentData)
                {
                    continue;
                }
                // The replacement is instantiated before the old item is detached, so a failed
                // load leaves the old item visible.
                if (clientAssetDb.TryInstantiate(clientAssetOwnerId, newEquipmentData.GetAssetIdentifier(), out GameObject equipment) || clientAssetDb.TryInstantiate(clientAssetOwnerId, newEquipmentData.GetAssetPreviewIdentifier(), out equipment))
                {
                    DetachEquipment(newEquipmentType, activeEquipmentGameObjects[newEquipmentType]);
                    AttachEquipment(newEquipmentData, newEquipmentType, equipment);
                }
                else
                {
                    bAllAssetsLoaded = false;
                }
            }
            // Removals are collected first because DetachEquipment removes entries from
            // activeEquipment, which cannot change while it is being enumerated.
            foreach (KeyValuePair<EquipmentType, IEquipmentVisual> item in activeEquipment)
            {
                EquipmentType activeEquipmentType = item.Key;
                string activeEquipmentDataId = item.Value.Guid;
                // Innate items stay attached even when absent from the new set.
                if (!updatedEquipment.Contains(activeEquipmentType) && !IsEquipmentInnate(activeEquipmentDataId, innateEquipmentItems))
                {
                    equipmentToRemove.Add(item.Key);
                }
            }
            foreach (EquipmentType equipmentType in equipmentToRemove)
            {
                DetachEquipment(equipmentType, activeEquipmentGameObjects[equipmentType]);
            }
            // Runs after removals so the backups see the final slot contents. &= does not
            // short-circuit, so all three slots are processed even after a failure.
            bAllAssetsLoaded &= ToggleInnateClassBackupEquipmentIfNecessary(EquipmentType.Hair, innateEquipmentItems, ref backupHair, ref backupHairDataId);
            bAllAssetsLoaded &= ToggleInnateClassBackupEquipmentIfNecessary(EquipmentType.Body, innateEquipmentItems, ref backupBodyArmor, ref backupBodyArmorDataId);
            bAllAssetsLoaded &= ToggleInnateClassBackupEquipmentIfNecessary(EquipmentType.Weapon, innateEquipmentItems, ref backupWeapon, ref backupWeaponDataId);
            ListPool<EquipmentType>.Release(updatedEquipment);
            ListPool<EquipmentType>.Release(equipmentToRemove);
        }

        if (!isActiveAtStart)
        {
            gameObject.SetActive(false);
        }

        if (!bAllAssetsLoaded)
        {
            IsLoadedEquipmentDirty = true;
        }

        return bAllAssetsLoaded;
    }
    /// <summary>
    /// Matches by Guid. An empty list means nothing is innate.
    /// </summary>
    private static bool IsEquipmentInnate(string equipmentDataId, IEnumerable<EquipmentData> innateEquipmentDatas)
    {
        bool isInnate = false;
        foreach (EquipmentData innateEquipmentData in innateEquipmentDatas)
        {
            if (innateEquipmentData.Guid == equipmentDataId)
            {
                isInnate = true;
                break;
            }
        }
        return isInnate;
    }

    /// <summary>
    /// When the slot is empty or holds an innate item, makes sure the innate item of that type is
    /// shown and cached. When a non-innate item fills the slot, the cached backup is destroyed.
    /// Attaching the backup also writes it into activeEquipment, so later calls see an innate slot
    /// and keep the cache while the Guid matches.
    /// </summary>
    private bool ToggleInnateClassBackupEquipmentIfNecessary(EquipmentType equipmentType, IEnumerable<EquipmentData> innateEquipmentDatas, ref GameObject gameObjectCache, ref string gameObjectCacheDataId)
    {
        if (clientAssetDb == null)
        {
            return false;
        }

        bool hasBackupAssetLoaded = true;
        if (!(activeEquipment.TryGetValue(equipmentType, out var equipmentInSlot) && !IsEquipmentInnate(equipmentInSlot.Guid, innateEquipmentDatas)))
        {
            if (TryFindEquipmentOfType(equipmentType, innateEquipmentDatas, out var equipmentData))
            {
                // Assume a load is needed until the cache is shown to hold this exact item.
                hasBackupAssetLoaded = false;
                if (gameObjectCache != null)
                {
                    // this EquipmentData has changed from the currently-cached, so destroy
                    if (gameObjectCacheDataId == equipmentData.Guid)
                    {
                        hasBackupAssetLoaded = true;
                    }
                    else
                    {
                        UnityEngine.Object.Destroy(gameObjectCache);
                        gameObjectCache = null;
                        gameObjectCacheDataId = string.Empty;
                        onVisualEquipmentChanged?.Invoke();
                    }
                }

                if (!hasBackupAssetLoaded)
                {

                    if (clientAssetDb.TryInstantiate(clientAssetOwnerId, equipmentData.GetAssetIdentifier(), out GameObject equipmentObject) ||
                        clientAssetDb.TryInstantiate(clientAssetOwnerId, equipmentData.GetAssetPreviewIdentifier(), out equipmentObject))
                    {
                        AttachEquipment(equipmentData, equipmentType, equipmentObject);
                        gameObjectCache = equipmentObject;
                        gameObjectCacheDataId = equipmentData.Guid;
                        onVisualEquipmentChanged?.Invoke();
                        hasBackupAssetLoaded = true;
                    }
                }
            }
        }
        else
        {
            if (gameObjectCache != null)
            {
                UnityEngine.Object.Destroy(gameObjectCache);
                gameObjectCache = null;
                gameObjectCacheDataId = string.Empty;
                onVisualEquipmentChanged?.Invoke();
            }
        }
        return hasBackupAssetLoaded;
    }
    /// <summary>
    /// No early exit, so the last item of the matching type wins. Example: two innate Hair entries
    /// select the second.
    /// </summary>
    private static bool TryFindEquipmentOfType(EquipmentType slot, IEnumerable<EquipmentData> datas, out EquipmentData result)
    {
        bool foundEquipment = false;
        result = null;
        foreach (EquipmentData equipmentItem in datas)
        {
            if (equipmentItem.EquipmentType == slot)
            {
                result = equipmentItem;
                foundEquipment = true;
            }
        }
        return foundEquipment;
    }
    /// <summary>
    /// Fx helpers are unbound before destruction. SetActive(false) hides the item at once, because
    /// Destroy only takes effect at the end of the frame. A null object still clears the slot.
    /// </summary>
    private void DetachEquipment(EquipmentType type, GameObject equipment)
    {
        if (equipment != null)
        {
            if (TryGetVfxSystem(out IFxRequest vfxSystem))
            {
                vfxSystem.UnbindFxConstraintHelpers(equipment);
            }

            equipment.SetActive(false);
            UnityEngine.Object.Destroy(equipment);
        }
        activeEquipmentGameObjects.Remove(type);
        
        activeEquipment.Remove(type);

        IsLoadedEquipmentDirty = true;
        onVisualEquipmentChanged?.Invoke();
    }
    private void AttachEquipment(IEquipmentVisual equipmentData, EquipmentType type, GameObject equipment)
    {
        // Items carrying ComplexEquipmentComponent follow the character through constraints. All
        // others have their skinned bones remapped onto the character's skeleton.
        if (equipment.GetComponent<ComplexEquipmentComponent>() != null)
        {
            AttachEquipmentRig(equipment);
        }
        else
        {
            AdjustEquipmentBones(equipment);
        }
        // Captured before parenting. Later searches from this object would also find the
        // character's own meshes.
        SkinnedMeshRenderer skinnedMeshRenderer = equipment.GetComponentInChildren<SkinnedMeshRenderer>();

        activeEquipment[type] = equipmentData;
        activeEquipmentGameObjects[type] = equipment;
        equipment.transform.SetParent(gameObject.transform);
        equipment.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        // Body colors go onto the character's existing mesh that uses expectedPlayerBodyMaterial,
        // not onto the new item. If no such active mesh exists, the item's first renderer is used.
        if (type == EquipmentType.Body)
        {
            using (GenericPools.GetList<SkinnedMeshRenderer>(out var existingSkinnedMeshes))
            {
                GetComponentsInChildren<SkinnedMeshRenderer>(existingSkinnedMeshes);
                foreach (SkinnedMeshRenderer existingSkinnedMesh in existingSkinnedMeshes)
                {
                    if (existingSkinnedMesh.sharedMaterial == expectedPlayerBodyMaterial)
                    {
                        skinnedMeshRenderer = existingSkinnedMesh;
                        break;
                    }
                }
            }
        }
        
        // A null renderer removes the slot's material instance, and no color set is applied.
        SetActiveEquipmentMaterialInstance(type, skinnedMeshRenderer);

        EquipmentColorSetData colorSet = equipmentData.GetColorSet();

        if (colorSet != null && TryGetActiveEquipmentMaterialInstance(type, out Material value))
        {
            EquipmentVisualHelper.ApplyColorSet(value, colorSet);
        }

        if (TryGetVfxSystem(out IFxRequest vfxSystem))
        {
            // Bound after parenting so the helpers see the item under this character.
            vfxSystem.BindFxConstraintHelpers(gameObject, equipment);
        }

        onVisualEquipmentChanged?.Invoke();
    }
    private void AttachEquipmentRig(GameObject equipment)
    {
        var complexEquipmentComponent = equipment.GetComponent<ComplexEquipmentComponent>();

        // get all bone transforms, so we have nice pretty references set, BUT ONLY ONCE
        if (rootJointBones == null)
        {
            SetRootJointBones();
        }

        // Joints whose name has no match under rootJoint are left without a constraint target.
        foreach (var bone in complexEquipmentComponent.EquipmentAttachmentJoints)
        {
            if (rootJointBones.TryGetValue(bone.name, out Transform sourceBoneTransform))
            {
                complexEquipmentComponent.SetConstraintTarget(sourceBoneTransform, bone);
            }
        }
    }
    /// <summary>
    /// Bones are matched by name and written at the same index, because bone weights refer to bone
    /// indices. Unmatched bones become null in the new array.
    /// </summary>
    private void AdjustEquipmentBones(GameObject equipment)
    {
        using (new ProfilingUtils.Sample("AdjustEquipmentBones"))
        {
            SkinnedMeshRenderer[] skinnedMeshRenderers = equipment.GetComponentsInChildren<SkinnedMeshRenderer>();
            // The prefab's own joint group is deactivated rather than deleted, since the mesh now
            // follows the character's bones.
            Transform transform = equipment.transform.Find("joints_grp");
            if (transform != null)
            {
                transform.gameObject.SetActive(false);
            }

            // get all bone transforms, so we have nice pretty references set, BUT ONLY ONCE
            if (rootJointBones == null)
            {
                SetRootJointBones();
            }

            // remap bones to the main playe bone scheme, this is a given thing
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
            {
                Transform[] bones = skinnedMeshRenderer.bones;
                Transform[] adjustedBones = new Transform[bones.Length];
                for (int i = 0; i < bones.Length; i++)
                {
                    if (bones[i] == null)
                    {
                        continue;
                    }
                    if (rootJointBones.TryGetValue(bones[i].name, out Transform sourceBoneTransform))
                    {
                        adjustedBones[i] = sourceBoneTransform;
                    }
                }
                skinnedMeshRenderer.bones = adjustedBones;
                skinnedMeshRenderer.rootBone = rootJoint;
            }
            // A prefab without joints_grp is still remapped; only an error is logged.
            if (transform == null)
            {
                Log.Error(LogGroups.Animation, "Equipment prefab's bones not found after remap, extra transforms were not deleted");
            }
        }
    }
    /// <summary>
    /// Blend shape indices 0 to 7 follow the order of final_list. A shape gets weight 100 when any
    /// enabled EquipmentBlendshapes under the mesh's parent covers that part. Example: only the
    /// left hand covered sets index 2 to 100 and the rest to 0.
    /// </summary>
    private void UpdateBlendShapes(SkinnedMeshRenderer inputMesh)
    {
        if (inputMesh.sharedMesh.blendShapeCount != 0)
        {
            bool left_arm = false;
            bool right_arm = false;
            bool left_hand = false;
            bool right_hand = false;
            bool left_leg = false;
            bool right_leg = false;
            bool left_foot = false;
            bool right_foot = false;
            foreach (EquipmentBlendshapes blendies in inputMesh.transform.parent.GetComponentsInChildren<EquipmentBlendshapes>())
            {
                if (blendies.enabled)
                {
                    if (blendies.leftArmCovered)
                        left_arm = true;
                    if (blendies.leftHandCovered)
                        left_hand = true;
                    if (blendies.rightArmCovered)
                        right_arm = true;
                    if (blendies.rightHandCovered)
                        right_hand = true;
                    if (blendies.leftLegCovered)
                        left_leg = true;
                    if (blendies.leftFootCovered)
                        left_foot = true;
                    if (blendies.rightLegCovered)
                        right_leg = true;
                    if (blendies.rightFootCovered)
                        right_foot = true;
                }
            }
            // blendie list order
            bool[] final_list = new bool[] { left_arm, right_arm, left_hand, right_hand, left_leg, right_leg, left_foot, right_foot };
            for (int i = 0; i < final_list.Length; i++)
            {
                int blendweight = 0;
                if (final_list[i]) blendweight = 100;
                inputMesh.SetBlendShapeWeight(i, (float)blendweight);
            }
        }
    }
    #endregion
    /// <summary>
    /// Keeps the current instance while the renderer is unchanged. Otherwise the old instance is
    /// destroyed before a new one is made.
    /// </summary>
    private void SetActiveEquipmentMaterialInstance(EquipmentType equipmentType, Renderer renderer)
    {
        RendererMaterial existing = activeEquipmentMaterialInstance.GetValueOrDefault(equipmentType);

        if (existing != null && existing.Renderer == renderer)
        {
            return;
        }

        existing?.Destroy();

        activeEquipmentMaterialInstance.Remove(equipmentType);

        if (renderer != null)
        {
            activeEquipmentMaterialInstance[equipmentType] = new RendererMaterial(renderer);
        }
    }
    /// <summary>
    /// Returns false when the slot has no instance or its material is null.
    /// </summary>
    public bool TryGetActiveEquipmentMaterialInstance(EquipmentType equipmentType, out Material value)
    {
        value = null;
        if (activeEquipmentMaterialInstance.TryGetValue(equipmentType, out RendererMaterial rendererMaterial))
        {
            value = rendererMaterial.Material;
        }
        return value != null;
    }
    public void SetEntityEquipmentInfo(IEnumerable<IEquipmentVisual> activeEquipmentVisuals, IEnumerable<EquipmentData> innateEquipmentItems)
    {
        UpdateEquipment(activeEquipmentVisuals, innateEquipmentItems);
    }
    /// <summary>
    /// Only toggles the active state. An empty slot is ignored.
    /// </summary>
    public void SetEquipmentVisible(EquipmentType typeEquipment, bool isVisible = true, bool allowInterpolation = false)
    {
        if (activeEquipmentGameObjects.TryGetValue(typeEquipment, out GameObject value))
        {
            value.SetActive(isVisible);
        }
    }

    public bool IsEquipmentVisible(EquipmentType typeEquipment)
    {
        if (!activeEquipmentGameObjects.TryGetValue(typeEquipment, out GameObject value))
        {
            return false;
        }
        return value.activeSelf;
    }

    /// <summary>
    /// Collects only renderers on active objects under the slot's item.
    /// </summary>
    public bool TryGetEquipmentRenderers(EquipmentType typeEquipment, List<Renderer> results)
    {
        if (activeEquipmentGameObjects.TryGetValue(typeEquipment, out GameObject value))
        {
            value.GetComponentsInChildren(includeInactive: false, results);
            return results.Count > 0;
        }
        return false;
    }

    public void GetActiveEquipment(List<IEquipmentVisual> activeEquipmentResult)
    {
        activeEquipmentResult.Clear();
        activeEquipmentResult.AddRange(activeEquipment.Values);
    }
    /// <summary>
    /// Includes rootJoint itself but skips inactive children. For duplicate names the first
    /// transform found is kept.
    /// </summary>
    private void SetRootJointBones()
    {
        rootJointBones = rootJointBones ?? new Dictionary<string, Transform>();
        rootJointBones.Clear();
        if (rootJoint != null)
        {
            foreach (Transform rootJointBone in rootJoint.gameObject.transform.GetComponentsInChildren<Transform>())
            {
                if (!rootJointBones.ContainsKey(rootJointBone.name))
                {
                    rootJointBones.Add(rootJointBone.name, rootJointBone);
                }
                else
                {
                    Log.Warning(LogGroups.Gameplay, "More than one bone with name " + rootJointBone.name + " in " + DebugName + ".  Will use the first one.");
                }
            }
        }
    }
}
public static class EquipmentVisualHelper
{
    private const uint standardRenderLayer = 1u;
    private const uint combatOutlineRenderLayer = 2u;
    private const uint interactableOutlineRenderLayer = 4u;
    private static int PrimaryColorPropertyID = Shader.PropertyToID("_PrimaryColor");
    private static int SecondaryColorPropertyID = Shader.PropertyToID("_SecondaryColor");
    private static int TertiaryColorPropertyID = Shader.PropertyToID("_TertiaryColor");
    private static int QuaternyColorPropertyID = Shader.PropertyToID("_QuaternaryColor");
    /// <summary>
    /// _PrimaryColor decides support. A material without it is left entirely uncolored, even if it
    /// has the other three properties.
    /// </summary>
    public static bool DoesMaterialSupportsColorSet(Material material)
    {
        return material.HasColor(PrimaryColorPropertyID);
    }
    public static void ApplyColorSet(Material material, EquipmentColorSetData colorSetData)
    {
        if (!DoesMaterialSupportsColorSet(material))
        {
            return;
        }
        SetMaterialColor(material, PrimaryColorPropertyID, colorSetData.PrimaryColor);
        SetMaterialColor(material, SecondaryColorPropertyID, colorSetData.SecondaryColor);
        SetMaterialColor(material, TertiaryColorPropertyID, colorSetData.TertiaryColor);
        SetMaterialColor(material, QuaternyColorPropertyID, colorSetData.QuaternaryColor);
    }

    public static void SetMaterialColor(Material material, int propertyID, ColorData color)
    {
        // Only RGB is copied, so the stored alpha is always 1.
        Color opaqueColor = new Color(color.r, color.g, color.b);
        material.SetColor(propertyID, opaqueColor);
    }
    /// <summary>
    /// Includes inactive renderers. Only the renderer's own object is checked for the NoHighlight
    /// tag; children are not excluded by a tagged parent.
    /// </summary>
    public static List<Renderer> GatherRenderersForOutline(GameObject rootObject)
    {
        List<Renderer> renderers = new List<Renderer>();
        MeshRenderer[] meshRenderers = rootObject.GetComponentsInChildren<MeshRenderer>(true);
        SkinnedMeshRenderer[] skinnedMeshRenderers = rootObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (MeshRenderer meshRenderer in meshRenderers)
        {
            if (!meshRenderer.gameObject.CompareTag("NoHighlight"))
            {
                renderers.Add(meshRenderer);
            }
        }
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in skinnedMeshRenderers)
        {
            if (!skinnedMeshRenderer.gameObject.CompareTag("NoHighlight"))
            {
                renderers.Add(skinnedMeshRenderer);
            }
        }
        return renderers;
    }
}
