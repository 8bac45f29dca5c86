/*
 * Tracks which entities are decorations as part of the world state. DecorationDB keeps an ordered
 * list of per-entity DecorationState records alongside a cache keyed by entity handle for lookups.
 * Registering and unregistering update the list and the cache together. CopyTo clears the target's
 * cache rather than copying it, and the cache is given InitCache to fill itself from the list.
 * Both types feed their contents into a VerifyHash, and each exposes a read-only interface.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace LansaLix.Ares
{
    public partial class DecorationState : IVerifyHash, ICopyTo<DecorationState>, DecorationState.IReadonly
    {
        /// <summary>
        /// Stays InvalidEntity when the parameterless constructor is used, until CopyTo or direct
        /// assignment sets it.
        /// </summary>
        public EntityHandle entityHandle = EntityHandle.InvalidEntity;

        //--------------------------------

        public DecorationState()
        {
        }
        
        public DecorationState(EntityHandle setEntHandle)
        {
            entityHandle = setEntHandle;
        }

        //--------------------------------

        public EntityHandle GetEntHandle()
        {
            return entityHandle;
        }

        //--------------------------------

        public DecorationState CopyTo(DecorationState copyTo)
        {
            // The handle is the only state, so this fills an existing instance completely without
            // allocating.
            copyTo.entityHandle = this.entityHandle;
            return copyTo;
        }

        //--------------------------------

        public int GetVerifyHash(VerifyHash hash)
        {
            // The hash covers only the handle, so two states with equal handles hash the same.
            hash.Advance(entityHandle);
            return hash.hash;
        }

        public interface IReadonly
        {
            EntityHandle GetEntHandle();
        }
    }


    public partial class DecorationDB : IWorldStateSystem, IWorldStateSystemReadonly, IVerifyHash, DecorationDB.IReadonly
    {
        private List<DecorationState>       decorationStates  = new List<DecorationState>();
        /// <summary>
        /// Excluded from world-state copying because it is derived entirely from decorationStates.
        /// </summary>
        [WsNotCopied]
        private EntityHandleCache<DecorationState> decorationStatesCache;

        //--------------------------------

        public DecorationDB()
        {
            decorationStatesCache = new EntityHandleCache<DecorationState>(InitCache);
        }
        
        //--------------------------------

        public DecorationDB CopyTo(DecorationDB copyTo)
        {
            // Drops entries that point at the target's old DecorationState objects, which would
            // otherwise outlive the copied list.
            copyTo.decorationStatesCache.Clear();
            decorationStates.CopyTo(copyTo.decorationStates);
            return copyTo;
        }

        //--------------------------------

        public int GetVerifyHash(VerifyHash hash)
        {
            // Hashed as a list, so the result depends on registration order as well as membership.
            hash.AdvanceList(decorationStates);
            return hash.hash;
        }

        //--------------------------------

        private void InitCache()
        {
            foreach (var decoration in decorationStates)
            {
                decorationStatesCache.Add(decoration.entityHandle, decoration);
            }
        }

        //--------------------------------

        public void RegisterEntity(EntityHandle entHandle)
        {
            // Registering the same handle twice is treated as a caller error.
            Log.Assert(LogGroups.Gameplay, !GetHasEntity(entHandle));

            var decoration = new DecorationState(entHandle);
            
            decorationStates.Add(decoration);
            decorationStatesCache.Add(decoration.entityHandle, decoration);
        }
        
        //--------------------------------

        public void UnregisterEntity(EntityHandle entHandle)
        {
            foreach (var decoration in decorationStates)
            {
                if (decoration.entityHandle == entHandle)
                {
                    // Removing inside the foreach works only because of the immediate return;
                    // continuing the loop would make the List enumerator throw.
                    decorationStates.Remove(decoration);
                    decorationStatesCache.Remove(decoration.entityHandle);
                    return;
                }
            }
        }

        //--------------------------------

        public bool GetHasEntity(EntityHandle entHandle)
        {
            // Answers from the cache, so it relies on the cache matching the list.
            return GetDecoration(entHandle) != null;
        }

        //--------------------------------
        private DecorationState GetDecoration(EntityHandle entHandle)
        {
            return decorationStatesCache.Get(entHandle);
        }

        //--------------------------------

        public IEnumerable<EntityHandle> GetDecorations()
        {
            // Yields newest first: registering A then B gives B, A.
            foreach (var decoration in CoreUtilShared.IterateInReverseOrder<DecorationState, DecorationState.IReadonly>(decorationStates))
            {
                yield return decoration.GetEntHandle();
            }
        }

        public interface IReadonly
        {
            bool GetHasEntity(EntityHandle entHandle);
            IEnumerable<EntityHandle> GetDecorations();
            
        }
    }
}
