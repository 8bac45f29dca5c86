/*
 * Finds decoration entities by tag, optionally only on one chunk, or by scriptable-object guid. A
 * tag is read by turning the entity's guid into DecorationData through the asset library. Each
 * search walks the whole decoration list. The tag searches append matches to a list the caller
 * owns and never clear it, so repeated calls accumulate results.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;
using System.Collections.Generic;

namespace LansaLix.Ares
{
    public static class DecorationHelper
    {
        public static void FindDecorationsWithTag(DecorationTag decorationTag, DecorationDB.IReadonly decorationDbRo, 
            ScriptableObjectDB.IReadonly scriptableObjectDbRo, AssetLibrary assetLibrary, List<EntityHandle> results)
        {
            foreach (EntityHandle entity in decorationDbRo.GetDecorations())
            {
                DecorationData decorationData;
                // An entity is skipped if it has no guid or its guid has no DecorationData; &&
                // short-circuits, so the tag is only read after both lookups succeed.
                if (scriptableObjectDbRo.TryGetGuid(entity, out string guid, false) && 
                    assetLibrary.TryGetData<DecorationData>(guid, out decorationData, true) &&
                    decorationData.DecorationTag == decorationTag)
                {
                    results.Add(entity);
                }
            }
        }
        
        public static void FindDecorationsWithTagOnChunk(DecorationTag decorationTag, EntityHandle chunkHandle, 
            DecorationDB.IReadonly decorationDbRo, WorldBoardDB.IReadonly worldBoardDbRo, WorldGenerationDB.IReadonly worldGenerationDbRo,
            ScriptableObjectDB.IReadonly scriptableObjectDbRo, AssetLibrary assetLibrary, List<EntityHandle> results)
        {
            foreach (EntityHandle entity in decorationDbRo.GetDecorations())
            {
                DecorationData decorationData;
                // The chunk test comes last, so the entity's position is mapped to a chunk only
                // for entities whose tag already matches.
                if (scriptableObjectDbRo.TryGetGuid(entity, out string guid, false) && 
                    assetLibrary.TryGetData<DecorationData>(guid, out decorationData, true) &&
                    decorationData.DecorationTag == decorationTag &&
                    ChunkHelper.ChunkContainingPosition(worldBoardDbRo.GetEntityPosition(entity), worldGenerationDbRo, worldBoardDbRo, scriptableObjectDbRo, assetLibrary) == chunkHandle)
                {
                    results.Add(entity);
                }
            }
        }
        
        public static EntityHandle FindDecorationWithSOGuid(string guid, DecorationDB.IReadonly decorationDbRo, ScriptableObjectDB.IReadonly scriptableObjectDbRo)
        {
            foreach (EntityHandle entity in decorationDbRo.GetDecorations())
            {
                // The first match in enumeration order is returned, and any later entity with the
                // same guid is ignored.
                if (scriptableObjectDbRo.TryGetGuid(entity, out string cguid, false) && cguid == guid)
                {
                    return entity;
                }
            }
            
            // No decoration carries this guid, so callers must check for InvalidEntity.
            return EntityHandle.InvalidEntity;
        }
    }
}
