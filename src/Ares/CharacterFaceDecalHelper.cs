/*
 * Loads, checks, unloads and repositions the face decals of one player's character.
 * LoadCharacterFaceDecalSet asks ClientAssetDB to load each decal's resources and records them as
 * LoadedFaceDecal entries. If any requested decal cannot be resolved, it unloads what it had
 * started and loads the defaults from GlobalGameData instead. Callers then poll
 * IsCharacterFaceDecalSetCompletelyLoaded and later release the same entries through
 * UnloadCharacterFaceDecalSet, which rebuilds nothing and relies on the names stored at load time.
 * The position helpers clamp stored positions to per-type ranges from GlobalGameData and convert
 * between stored positions and 0..1 UI slider values, linearly for X and through a quadratic curve
 * for Y.
 */
using LansaLix.Ares.SharedSOs;
using FixedPointy;
using LansaLix.EcsEventSystem;
using LansaLix.Logging;
using LansaLix.SharedDataLoader;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    /// <summary>
    /// Stateless helpers: all state lives in the caller-owned collections and the ClientAssetDB
    /// passed in.
    /// </summary>
    public static class CharacterFaceDecalHelper
    {
        #region Load Helper Functions
        /// <summary>
        /// The caller owns loadingFaceDecalSet and must keep it to poll load status and to unload
        /// later, since it holds the only copy of the generated asset names.
        /// </summary>
        public static void LoadCharacterFaceDecalSet(IClientAssetOwnerId playerAssetOwnerId,
            string decalSetScopeName,
            IEnumerable<CharacterFaceDecalPlacement> faceDecalsToLoad,
            ICollection<LoadedFaceDecal> loadingFaceDecalSet,
            ClientAssetDB clientAssetDb,
            EventDB eventDb,
            AssetLibrary assetLibrary)
        {
            // Running index shared with LoadCharacterFaceDecal by ref; it becomes part of each
            // asset name, so two decals with the same address still get distinct names.
            int decalToLoadCount = 0;
            // Entries left from an earlier call are dropped without being unloaded, so callers
            // must unload the previous set before reusing the collection.
            loadingFaceDecalSet.Clear();

            // Turns false when a decal cannot be resolved, and false is what triggers the
            // default-decal branch below. With an empty faceDecalsToLoad it stays true and the set
            // stays empty, so no defaults are loaded.
            bool useDefaultDecals = true;
            foreach (CharacterFaceDecalPlacement decalToLoad in faceDecalsToLoad)
            {
                // A decal fails if its DataId is null or empty, or if the asset library has no
                // CharacterFaceDecalData for it.
                if (!string.IsNullOrEmpty(decalToLoad.DataId)
                    && assetLibrary.TryGetData(decalToLoad.DataId, out CharacterFaceDecalData decalData))
                {
                    LoadCharacterFaceDecal(playerAssetOwnerId, decalToLoad, decalData, loadingFaceDecalSet, decalSetScopeName, ref decalToLoadCount, clientAssetDb, eventDb);
                }
                else
                {
                    // One failure abandons the whole requested set instead of skipping that decal,
                    // so a character never shows a partial custom set.
                    Log.Warning(LogGroups.AssetLoading, $"Failed to load character decal '{decalToLoad.DataId}' for player: {playerAssetOwnerId}. Reverting to default decals");
                    useDefaultDecals = false;
                    break;
                }
            }

            if (!useDefaultDecals)
            {
                GlobalGameData ggd = assetLibrary.GetOrLoadGlobalGameData();
                // Releases only the resources already requested for earlier decals in this call;
                // the list holds exactly those entries.
                UnloadCharacterFaceDecalSet(playerAssetOwnerId, decalSetScopeName, loadingFaceDecalSet, clientAssetDb);

                // The counter restarts, so the default decals reuse indices 0, 1, 2…; this is safe
                // only because the earlier names were just unloaded.
                decalToLoadCount = 0;
                loadingFaceDecalSet.Clear();

                // Default decals come straight from data, so there is no DataId lookup and no
                // fallback on this path.
                foreach (CharacterFaceDecalData decalData in ggd.GetDefaultCharacterFaceDecals())
                {
                    // Builds a placement from the data's own default values so defaults go through
                    // the same load path as custom decals.
                    CharacterFaceDecalPlacement decalToLoad = CharacterFaceDecalPlacement.FromCharacterFaceDecalData(decalData);
                    LoadCharacterFaceDecal(playerAssetOwnerId, decalToLoad, decalData, loadingFaceDecalSet, decalSetScopeName, ref decalToLoadCount, clientAssetDb, eventDb);
                }
            }
        }

        /// <summary>
        /// Requests the primary resource and, for eyes decals only, a secondary one. It appends one
        /// LoadedFaceDecal and advances the shared index. Loading is only requested here;
        /// completion is checked later with IsCharacterFaceDecalSetCompletelyLoaded.
        /// </summary>
        internal static void LoadCharacterFaceDecal(IClientAssetOwnerId playerAssetOwnerId,
            CharacterFaceDecalPlacement decalToLoad,
            CharacterFaceDecalData decalData,
            ICollection<LoadedFaceDecal> loadingFaceDecalSet,
            string decalSetScopeName,
            ref int decalToLoadCount,
            ClientAssetDB clientAssetDb,
            EventDB eventDb)
        {
            // Primary and secondary names share scope, owner and index and differ only by address,
            // so they stay unique as long as the two addresses differ.
            string assetName = GetCharacterFaceDecalAssetName(playerAssetOwnerId, decalSetScopeName, decalData.AssetAddress, decalToLoadCount);
            clientAssetDb.LoadResource(playerAssetOwnerId, eventDb, decalData.AssetAddress, assetName);

            // An empty secondary name is the marker that the unload and loaded-check code use to
            // skip a second resource.
            string secondaryAssetName = string.Empty;
            // A secondary address on any decal type other than Eyes is ignored.
            if (!string.IsNullOrEmpty(decalData.SecondaryAssetAddress)
                && (decalData.DecalType == CharacterFaceDecalType.Eyes))
            {
                secondaryAssetName = GetCharacterFaceDecalAssetName(playerAssetOwnerId, decalSetScopeName, decalData.SecondaryAssetAddress, decalToLoadCount);
                clientAssetDb.LoadResource(playerAssetOwnerId, eventDb, decalData.SecondaryAssetAddress, secondaryAssetName);
            }

            // The placement is stored as given, unclamped; CorrectLoadedDecalPositions can adjust
            // it afterwards.
            loadingFaceDecalSet.Add(new LoadedFaceDecal()
            {
                AssetName = assetName,
                SecondaryAssetName = secondaryAssetName,
                DecalType = decalData.DecalType,
                DecalPlacement = decalToLoad
            });

            // Incremented after the add, so each entry's name carries its own position in
            // loadingFaceDecalSet.
            decalToLoadCount++;
        }

        /// <summary>
        /// Unloads by the names stored in each entry, so it must receive the same owner id the set
        /// was loaded with. The scope parameter is not used in the body.
        /// </summary>
        public static void UnloadCharacterFaceDecalSet(IClientAssetOwnerId playerAssetOwnerId,
            string decalSetScopeName,
            IEnumerable<LoadedFaceDecal> faceDecalsToUnload,
            ClientAssetDB clientAssetDb)
        {
            // An empty collection unloads nothing.
            foreach (LoadedFaceDecal loadedFaceDecal in faceDecalsToUnload)
            {
                clientAssetDb.UnloadResource(playerAssetOwnerId, loadedFaceDecal.AssetName);

                if (!string.IsNullOrEmpty(loadedFaceDecal.SecondaryAssetName))
                {
                    clientAssetDb.UnloadResource(playerAssetOwnerId, loadedFaceDecal.SecondaryAssetName);
                }
            }
        }

        /// <summary>
        /// Returns false at the first entry whose primary resource, or whose non-empty secondary
        /// resource, is not loaded yet. An empty set counts as fully loaded.
        /// </summary>
        public static bool IsCharacterFaceDecalSetCompletelyLoaded(IClientAssetOwnerId playerAssetOwnerId,
            IEnumerable<LoadedFaceDecal> loadingFaceDecalSet,
            ClientAssetDB.IReadonly clientAssetDbRo)
        {
            bool isSetFullyLoaded = true;
            foreach (LoadedFaceDecal loadedFaceDecal in loadingFaceDecalSet)
            {
                // The secondary check is evaluated only when a secondary name was recorded at load
                // time.
                if (!clientAssetDbRo.IsResourceLoaded(playerAssetOwnerId, loadedFaceDecal.AssetName)
                    || (!string.IsNullOrEmpty(loadedFaceDecal.SecondaryAssetName) && !clientAssetDbRo.IsResourceLoaded(playerAssetOwnerId, loadedFaceDecal.SecondaryAssetName)))
                {
                    isSetFullyLoaded = false;
                    break;
                }
            }

            return isSetFullyLoaded;
        }

        /// <summary>
        /// The name encodes scope, owner, address and index, e.g. scope "lobby", index 2 →
        /// "characterFaceDecal-lobby-&lt;owner&gt;-&lt;address&gt;-2", so the same decal loaded in
        /// two scopes or by two owners does not collide.
        /// </summary>
        private static string GetCharacterFaceDecalAssetName(IClientAssetOwnerId playerAssetOwnerId, string decalSetScopeName, string decalAssetAddress, int decalIndex)
        {
            return $"characterFaceDecal-{decalSetScopeName}-{playerAssetOwnerId}-{decalAssetAddress}-{decalIndex}";
        }
        #endregion Load Helper Functions

        #region Position Normal Helper Functions
        /// <summary>
        /// Rewrites each entry in place, so the list must support indexed assignment. All limits
        /// are read from GlobalGameData once before the loop.
        /// </summary>
        public static void CorrectLoadedDecalPositions(IList<LoadedFaceDecal> loadedFaceDecalSet, GlobalGameData globalGameData)
        {
            FixVec2 minStandardExtents = globalGameData.GetMinCharacterStandardFaceDecalExtents();
            FixVec2 maxStandardExtents = globalGameData.GetMaxCharacterStandardFaceDecalExtents();
            Fix minEyesSeparation = globalGameData.GetMinCharacterEyesDecalSeparation();
            Fix maxEyesSeparation = globalGameData.GetMaxCharacterEyesDecalSeparation();
            Fix minEyesY = globalGameData.GetMinCharacterEyesDecalY();
            Fix maxEyesY = globalGameData.GetMaxCharacterEyesDecalY();

            // Each entry is rebuilt with only NormalizedPosition replaced; every other field is
            // copied unchanged.
            for (int i = 0, iLen = loadedFaceDecalSet.Count; i < iLen; i++)
            {
                LoadedFaceDecal loadedFaceDecal = loadedFaceDecalSet[i];
                CharacterFaceDecalPlacement decalPlacement = loadedFaceDecal.DecalPlacement;

                Fix positionX;
                // Standard decals clamp X to the standard extents. Eyes decals treat X as the
                // separation between the eyes and clamp it to the separation range. For example, a
                // range of 0.1..0.3 turns X = 0.45 into 0.3.
                switch (loadedFaceDecal.DecalType)
                {
                    case CharacterFaceDecalType.Standard:
                        positionX = FixMath.Clamp(decalPlacement.NormalizedPosition.X, minStandardExtents.X, maxStandardExtents.X);
                        break;
                    case CharacterFaceDecalType.Eyes:
                        positionX = FixMath.Clamp(decalPlacement.NormalizedPosition.X, minEyesSeparation, maxEyesSeparation);
                        break;
                    default:
                        // Unknown types log a warning and fall back to the standard extents, so
                        // they are still clamped.
                        positionX = LogWarningAndOutputValue(LogGroups.PlayerStatCache, $"Unimplemented decal type when correcting loaded decal position X value: {loadedFaceDecal.DecalType}", FixMath.Clamp(decalPlacement.NormalizedPosition.X, minStandardExtents.X, maxStandardExtents.X));
                        break;
                }

                Fix positionY;
                switch (loadedFaceDecal.DecalType)
                {
                    case CharacterFaceDecalType.Standard:
                        positionY = FixMath.Clamp(decalPlacement.NormalizedPosition.Y, minStandardExtents.Y, maxStandardExtents.Y);
                        break;
                    case CharacterFaceDecalType.Eyes:
                        positionY = FixMath.Clamp(decalPlacement.NormalizedPosition.Y, minEyesY, maxEyesY);
                        break;
                    default:
                        positionY = LogWarningAndOutputValue(LogGroups.PlayerStatCache, $"Unimplemented decal type when correcting loaded decal position Y value: {loadedFaceDecal.DecalType}", FixMath.Clamp(decalPlacement.NormalizedPosition.Y, minStandardExtents.Y, maxStandardExtents.Y));
                        break;
                }

                // Y is clamped separately from X: standard decals use the standard extents, eyes
                // decals the eyes Y range.
                FixVec2 clampedPositionNormal = new FixVec2(positionX, positionY);

                loadedFaceDecalSet[i] = new LoadedFaceDecal()
                {
                    AssetName = loadedFaceDecal.AssetName,
                    SecondaryAssetName = loadedFaceDecal.SecondaryAssetName,
                    DecalType = loadedFaceDecal.DecalType,
                    DecalPlacement = new CharacterFaceDecalPlacement(
                        decalPlacement.DataId,
                        clampedPositionNormal,
                        decalPlacement.RotationInDegrees,
                        decalPlacement.NormalizedScale,
                        decalPlacement.DecalTint,
                        decalPlacement.IsMirrored,
                        decalPlacement.SortIndex)
                };
            }
        }

        /// <summary>
        /// Maps every placement whose DataId resolves from stored position space to 0..1 UI slider
        /// space. Entries whose DataId does not resolve are left as they are.
        /// ConvertDecalUIToPlacements is the inverse.
        /// </summary>
        public static void ConvertDecalPlacementsToUI(IList<CharacterFaceDecalPlacement> decalPlacements, AssetLibrary assetLibrary)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            for (int i = 0, iLen = decalPlacements.Count; i < iLen; i++)
            {
                CharacterFaceDecalPlacement decalPlacement = decalPlacements[i];
                // The decal type needed to pick the ranges comes from the data, not from the
                // placement.
                if (assetLibrary.TryGetData(decalPlacement.DataId, out CharacterFaceDecalData faceDecalData))
                {
                    decalPlacements[i] = ConvertDecalPlacementToUI(faceDecalData, decalPlacements[i], globalGameData);
                }
            }
        }

        /// <summary>
        /// X uses InverseLerp over the type's range, e.g. eyes separation 0.1..0.3 and X = 0.2 →
        /// 0.5. Y goes through the quadratic curve in ConvertVerticalUVToUI.
        /// </summary>
        private static CharacterFaceDecalPlacement ConvertDecalPlacementToUI(CharacterFaceDecalData decalData, CharacterFaceDecalPlacement decalPlacement, GlobalGameData globalGameData)
        {
            FixVec2 minStandardExtents = globalGameData.GetMinCharacterStandardFaceDecalExtents();
            FixVec2 maxStandardExtents = globalGameData.GetMaxCharacterStandardFaceDecalExtents();
            Fix minEyesSeparation = globalGameData.GetMinCharacterEyesDecalSeparation();
            Fix maxEyesSeparation = globalGameData.GetMaxCharacterEyesDecalSeparation();
            Fix minEyesY = globalGameData.GetMinCharacterEyesDecalY();
            Fix maxEyesY = globalGameData.GetMaxCharacterEyesDecalY();

            Fix horizontalUIValue;
            switch (decalData.DecalType)
            {
                case CharacterFaceDecalType.Standard:
                    horizontalUIValue = FixMath.InverseLerp(minStandardExtents.X, maxStandardExtents.X, decalPlacement.NormalizedPosition.X);
                    break;
                case CharacterFaceDecalType.Eyes:
                    horizontalUIValue = FixMath.InverseLerp(minEyesSeparation, maxEyesSeparation, decalPlacement.NormalizedPosition.X);
                    break;
                default:
                    horizontalUIValue = LogWarningAndOutputValue(LogGroups.GameData, $"Unimplemented decal type when normalizing decal position X value for UI: {decalData.DecalType}", FixMath.InverseLerp(minStandardExtents.X, maxStandardExtents.X, decalPlacement.NormalizedPosition.X));
                    break;
            }

            Fix verticalUIValue;
            switch (decalData.DecalType)
            {
                case CharacterFaceDecalType.Standard:
                    // The same curve function serves both types; only the Y range passed in
                    // differs.
                    verticalUIValue = ConvertVerticalUVToUI(minStandardExtents.Y, maxStandardExtents.Y, decalPlacement.NormalizedPosition.Y);
                    break;
                case CharacterFaceDecalType.Eyes:
                    verticalUIValue = ConvertVerticalUVToUI(minEyesY, maxEyesY, decalPlacement.NormalizedPosition.Y);
                    break;
                default:
                    verticalUIValue = LogWarningAndOutputValue(LogGroups.GameData, $"Unimplemented decal type when normalizing decal position Y value for UI: {decalData.DecalType}", ConvertVerticalUVToUI(minStandardExtents.Y, maxStandardExtents.Y, decalPlacement.NormalizedPosition.Y));
                    break;
            }

            FixVec2 uiPosition = new FixVec2(horizontalUIValue, verticalUIValue);
            return new CharacterFaceDecalPlacement(
                decalPlacement.DataId,
                uiPosition,
                decalPlacement.RotationInDegrees,
                decalPlacement.NormalizedScale,
                decalPlacement.DecalTint,
                decalPlacement.IsMirrored,
                decalPlacement.SortIndex);
        }

        /// <summary>
        /// Inverse of ConvertDecalPlacementsToUI, applied in place. Unresolvable entries are again
        /// left unchanged.
        /// </summary>
        public static void ConvertDecalUIToPlacements(IList<CharacterFaceDecalPlacement> decalPlacements, AssetLibrary assetLibrary)
        {
            GlobalGameData globalGameData = assetLibrary.GetOrLoadGlobalGameData();
            for (int i = 0, iLen = decalPlacements.Count; i < iLen; i++)
            {
                CharacterFaceDecalPlacement decalPlacement = decalPlacements[i];
                if (assetLibrary.TryGetData(decalPlacement.DataId, out CharacterFaceDecalData faceDecalData))
                {
                    decalPlacements[i] = ConvertDecalUIToPlacement(faceDecalData, decalPlacements[i], globalGameData);
                }
            }
        }

        /// <summary>
        /// X uses Lerp back over the type's range, e.g. UI 0.5 over 0.1..0.3 → 0.2. Y uses the
        /// quadratic in ConvertVerticalUIToUV.
        /// </summary>
        private static CharacterFaceDecalPlacement ConvertDecalUIToPlacement(CharacterFaceDecalData decalData, CharacterFaceDecalPlacement decalPlacementUI, GlobalGameData globalGameData)
        {
            FixVec2 minStandardExtents = globalGameData.GetMinCharacterStandardFaceDecalExtents();
            FixVec2 maxStandardExtents = globalGameData.GetMaxCharacterStandardFaceDecalExtents();
            Fix minEyesSeparation = globalGameData.GetMinCharacterEyesDecalSeparation();
            Fix maxEyesSeparation = globalGameData.GetMaxCharacterEyesDecalSeparation();
            Fix minEyesY = globalGameData.GetMinCharacterEyesDecalY();
            Fix maxEyesY = globalGameData.GetMaxCharacterEyesDecalY();

            Fix positionNormalX;
            switch (decalData.DecalType)
            {
                case CharacterFaceDecalType.Standard:
                    positionNormalX = FixMath.Lerp(minStandardExtents.X, maxStandardExtents.X, decalPlacementUI.NormalizedPosition.X);
                    break;
                case CharacterFaceDecalType.Eyes:
                    positionNormalX = FixMath.Lerp(minEyesSeparation, maxEyesSeparation, decalPlacementUI.NormalizedPosition.X);
                    break;
                default:
                    positionNormalX = LogWarningAndOutputValue(LogGroups.GameData, $"Unimplemented decal type when normalizing decal position X value from UI: {decalData.DecalType}", FixMath.Lerp(minStandardExtents.X, maxStandardExtents.X, decalPlacementUI.NormalizedPosition.X));
                    break;
            }

            Fix positionNormalY;
            switch (decalData.DecalType)
            {
                case CharacterFaceDecalType.Standard:
                    // Shares its coefficients with ConvertVerticalUVToUI, so a UI value converted
                    // down and back returns to itself within fixed-point error.
                    positionNormalY = ConvertVerticalUIToUV(minStandardExtents.Y, maxStandardExtents.Y, decalPlacementUI.NormalizedPosition.Y);
                    break;
                case CharacterFaceDecalType.Eyes:
                    positionNormalY = ConvertVerticalUIToUV(minEyesY, maxEyesY, decalPlacementUI.NormalizedPosition.Y);
                    break;
                default:
                    positionNormalY = LogWarningAndOutputValue(LogGroups.GameData, $"Unimplemented decal type when normalizing decal position Y value from UI: {decalData.DecalType}", ConvertVerticalUIToUV(minStandardExtents.Y, maxStandardExtents.Y, decalPlacementUI.NormalizedPosition.Y));
                    break;
            }

            FixVec2 uvPosition = new FixVec2(positionNormalX, positionNormalY);
            return new CharacterFaceDecalPlacement(
                decalPlacementUI.DataId,
                uvPosition,
                decalPlacementUI.RotationInDegrees,
                decalPlacementUI.NormalizedScale,
                decalPlacementUI.DecalTint,
                decalPlacementUI.IsMirrored,
                decalPlacementUI.SortIndex);
        }

        /// <summary>
        /// The three coefficients define f(u) = a·u² + b·u + c with f(0) = uvMin, f(0.5) = 0.5 and
        /// f(1) = uvMax. So the middle of the slider always lands on 0.5 whatever the range. Check:
        /// a + b + c = uvMax, and a/4 + b/2 + c = 0.5.
        /// </summary>
        private static Fix CalculateVerticalUIToUVMapQuadraticTermA(Fix uvMin, Fix uvMax)
        {
            Fix two = new Fix(2f);
            return two * uvMin + two * uvMax - (two);
        }

        /// <summary>
        /// Example with uvMin = 0.2 and uvMax = 0.6: a = −0.4, b = 0.8, c = 0.2.
        /// </summary>
        private static Fix CalculateVerticalUIToUVMapQuadraticTermB(Fix uvMin, Fix uvMax)
        {
            Fix two = new Fix(2f);
            Fix three = new Fix(3f);
            return two - uvMax - three * uvMin;
        }

        /// <summary>
        /// The constant term equals uvMin, so UI value 0 maps exactly to the bottom of the range.
        /// </summary>
        private static Fix CalculateVerticalUIToUVMapQuadraticTermC(Fix uvMin, Fix uvMax)
        {
            return uvMin;
        }

        /// <summary>
        /// Example with range 0.2..0.6 and uiValue 0.5: −0.4·0.25 + 0.8·0.5 + 0.2 = 0.5.
        /// </summary>
        private static Fix ConvertVerticalUIToUV(Fix uvMin, Fix uvMax, Fix uiValue)
        {
            Fix terma = CalculateVerticalUIToUVMapQuadraticTermA(uvMin, uvMax);
            Fix termb = CalculateVerticalUIToUVMapQuadraticTermB(uvMin, uvMax);
            Fix termc = CalculateVerticalUIToUVMapQuadraticTermC(uvMin, uvMax);
            return terma * FixMath.Square(uiValue) + termb * uiValue + termc;
        }

        /// <summary>
        /// Inverts the curve by solving a·u² + b·u + (c − uvValue) = 0 for u.
        /// </summary>
        private static Fix ConvertVerticalUVToUI(Fix uvMin, Fix uvMax, Fix uvValue)
        {
            Fix terma = CalculateVerticalUIToUVMapQuadraticTermA(uvMin, uvMax); // relation squared to first order
            // a is zero when uvMin + uvMax = 1. The curve is then the straight line uvMin + (uvMax
            // − uvMin)·u, so InverseLerp inverts it exactly and avoids dividing by 2a.
            if (terma == Fix.Zero) // can't use quad equation
            {
                return FixMath.InverseLerp(uvMin, uvMax, uvValue);
            }
            Fix termb = CalculateVerticalUIToUVMapQuadraticTermB(uvMin, uvMax); // relation to first order
            Fix termc = CalculateVerticalUIToUVMapQuadraticTermC(uvMin, uvMax); // constant term

            // Example with range 0.2..0.6 and uvValue 0.5: b² − 4a(c − v) = 0.64 − 4·(−0.4)·(−0.3)
            // = 0.16, so the square root is 0.4.
            Fix sqrt = FixMath.Sqrt(FixMath.Square(termb) - (new Fix(4f) * terma) * (termc - uvValue));
            Fix minus_b = -termb;
            Fix two_a = new Fix(2f) * terma;
            // Continuing the example, 2a = −0.8, root1 = (−0.8 + 0.4)/−0.8 = 0.5 and root2 = (−0.8
            // − 0.4)/−0.8 = 1.5.
            Fix root1 = (minus_b + sqrt) / two_a;
            Fix root2 = (minus_b - sqrt) / two_a;

            // the true root should be between 0-1, we favor this one over any possible outside root, should only be instances where there are slight numerical difference causing wavelength issues
            if (root1 >= Fix.Zero && root1 <= Fix.One) return root1;
            // When root1 is outside 0..1, root2 is returned unchecked; in the example root1 = 0.5
            // is chosen instead.
            return root2;
        }

        /// <summary>
        /// Lets a switch's default branch log a warning and still assign its fallback value in one
        /// expression.
        /// </summary>
        private static T LogWarningAndOutputValue<T>(LogGroups logGroup, string message, T value)
        {
            Log.Warning(logGroup, message);
            return value;
        }
        #endregion Position Normal Helper Functions
    }
}
