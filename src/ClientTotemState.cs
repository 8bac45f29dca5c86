/*
 * Keeps the client's record of which totem entities are active and which aura data each totem
 * carries. Two lists run side by side: activeTotemHandles holds the handles in add order, and
 * totemAuraStates holds one ClientTotemAuraStateData per handle. AddTotem, RemoveTotem, Clear and
 * HandleInitialWorldSync change both lists together. Aura entries are added and removed per totem
 * through TryAddUnitTotemAura and TryRemoveUnitTotemAura, and readers reach them through the
 * IReadOnly view. Lookups take an expectToFind flag that turns a miss into a logged assert without
 * changing the result.
 */
using System;
using System.Collections.Generic;

namespace LansaLix
{
    public sealed class ClientTotemState : ClientTotemState.IReadOnly
    {
        /// <summary>
        /// Query-only view that ClientTotemState implements; it exposes no add, remove or clear
        /// calls.
        /// </summary>
        public interface IReadOnly
        {
            bool HasTotem(LansaLix.Ares.EntityHandle totemHandle, bool expectToFind = false);
            IReadOnlyList<LansaLix.Ares.EntityHandle> ActiveTotemHandlesRo { get; }
            bool TryGetTotemInnerAuras(LansaLix.Ares.EntityHandle setUnitHandle, out IReadOnlyList<ClientTotemInnerAuraStateData> totemAuraDatas, bool expectToFind = true);
        }

        /// <summary>
        /// One aura applied through a totem: the entity that set it and its TotemAuraData.
        /// GetVerifyHash feeds the handle, then the data's Guid, into the given hash and returns
        /// its running value. A null TotemAuraData is hashed as an empty string.
        /// </summary>
        public sealed class ClientTotemInnerAuraStateData : IVerifyHash
        {
            public LansaLix.Ares.EntityHandle sourceEntHandle = LansaLix.Ares.EntityHandle.InvalidEntity;
            public LansaLix.Ares.SharedSOs.TotemAuraData totemAuraData;

            public int GetVerifyHash(VerifyHash hash)
            {
                hash.Advance(sourceEntHandle);
                hash.Advance(totemAuraData?.Guid ?? string.Empty);
                return hash.hash;
            }
        }

        /// <summary>
        /// Per-totem bucket of inner aura entries. Its hash covers the totem handle followed by
        /// every inner entry through AdvanceList, so the order of entries in the list affects the
        /// result.
        /// </summary>
        public sealed class ClientTotemAuraStateData : IVerifyHash
        {
            public LansaLix.Ares.EntityHandle totemHandle;
            public List<ClientTotemState.ClientTotemInnerAuraStateData> totemInnerAuraStateDatas = new List<ClientTotemState.ClientTotemInnerAuraStateData>();

            public int GetVerifyHash(VerifyHash hash)
            {
                hash.Advance(totemHandle);
                hash.AdvanceList(totemInnerAuraStateDatas);
                return hash.hash;
            }
        }

        /// <summary>
        /// Every method that adds or removes a handle in activeTotemHandles also adds or removes
        /// the matching entry here, keeping one entry per handle.
        /// </summary>
        readonly System.Collections.Generic.List<ClientTotemState.ClientTotemAuraStateData> totemAuraStates = new System.Collections.Generic.List<ClientTotemState.ClientTotemAuraStateData>();
        readonly System.Collections.Generic.List<LansaLix.Ares.EntityHandle> activeTotemHandles = new System.Collections.Generic.List<LansaLix.Ares.EntityHandle>();


        /// <summary>
        /// Defaults expectToFind to false, so a miss simply returns false without asserting.
        /// </summary>
        public bool HasTotem(LansaLix.Ares.EntityHandle totemHandle, bool expectToFind = false) => TryGetActiveTotemIndex(totemHandle, out var index, expectToFind);
        public IReadOnlyList<LansaLix.Ares.EntityHandle> ActiveTotemHandlesRo => activeTotemHandles;

        /// <summary>
        /// Duplicates are refused: a handle already in the list logs an error and nothing is added,
        /// so each handle appears once. A new totem starts with an empty aura list.
        /// </summary>
        public void AddTotem(LansaLix.Ares.EntityHandle setTotemHandle)
        {
            if (TryGetActiveTotemIndex(setTotemHandle, out var index, false))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to add totem to client that already existed: {setTotemHandle}");
                return;
            }

            activeTotemHandles.Add(setTotemHandle);
            totemAuraStates.Add(new ClientTotemState.ClientTotemAuraStateData() {totemHandle = setTotemHandle });
        }

        /// <summary>
        /// The handle is dropped from activeTotemHandles by its index, while the aura entry is
        /// found by handle, searching from the end and removing only the first match. An unknown
        /// handle changes nothing and, with expectToFind true, logs an assert.
        /// </summary>
        public void RemoveTotem(LansaLix.Ares.EntityHandle totemHandle, bool expectToFind = true)
        {
            if (TryGetActiveTotemIndex(totemHandle, out var index, expectToFind))
            {
                activeTotemHandles.RemoveAt(index);
                //Remove with index and handle in case they don't align
                for (int i = totemAuraStates.Count - 1; i >= 0; i--)
                {
                    if (totemAuraStates[i].totemHandle == totemHandle)
                    {
                        totemAuraStates.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        public void Clear()
        {
            activeTotemHandles.Clear();
            totemAuraStates.Clear();
        }

        /// <summary>
        /// Scans every entry without stopping early, so if two entries shared a handle the last one
        /// would be returned. A miss yields null and false, asserting only when expectToFind is
        /// true.
        /// </summary>
        bool TryGetTotemAuraState(LansaLix.Ares.EntityHandle totemHandle, out ClientTotemState.ClientTotemAuraStateData auraStateData, bool expectToFind = true)
        {
            auraStateData = null;
            foreach (var totemAuraState in totemAuraStates)
            {
                if (totemAuraState.totemHandle == totemHandle)
                {
                    auraStateData = totemAuraState;
                }
            }

            if (expectToFind)
            {
                Log.Assert(LogGroups.Gameplay, auraStateData != null, $"Expected to find totem aura state with handle: {totemHandle}");
            }
            return auraStateData != null;
        }
        
        /// <summary>
        /// Hands out the stored inner list itself rather than a copy, so the caller sees later adds
        /// and removes. The list is null and the result false when the totem has no aura state.
        /// </summary>
        public bool TryGetTotemInnerAuras(LansaLix.Ares.EntityHandle totemHandle, out IReadOnlyList<ClientTotemState.ClientTotemInnerAuraStateData> totemAuraDatas, bool expectToFind = true)
        {
            totemAuraDatas = null;
            if (TryGetTotemAuraState(totemHandle, out var auraStateData, expectToFind))
            {
                totemAuraDatas = auraStateData.totemInnerAuraStateDatas;
            }
            return totemAuraDatas != null;
        }

        /// <summary>
        /// Aura entries are kept unique per totem by comparing totemAuraData with ==. Adding one
        /// that is already present changes nothing yet still returns true; false means only that
        /// the totem was not found.
        /// </summary>
        public bool TryAddUnitTotemAura(LansaLix.Ares.EntityHandle totemHandle, LansaLix.Ares.EntityHandle setOwnerHandle, LansaLix.Ares.SharedSOs.TotemAuraData totemAuraData, bool expectToFind = true)
        {
            if (TryGetTotemAuraState(totemHandle, out var auraStateData, expectToFind))
            {
                bool foundAura = auraStateData.totemInnerAuraStateDatas.Exists((e) => e.totemAuraData == totemAuraData);
                if (!foundAura)
                {
                    var newInnerTotemAuraData = new ClientTotemState.ClientTotemInnerAuraStateData()
                    {
                        sourceEntHandle = setOwnerHandle,
                        totemAuraData = totemAuraData
                    };
                    auraStateData.totemInnerAuraStateDatas.Add(newInnerTotemAuraData);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes at most one entry, the last whose totemAuraData matches. Returns true whenever
        /// the totem exists, even if no entry matched.
        /// </summary>
        public bool TryRemoveUnitTotemAura(LansaLix.Ares.EntityHandle totemHandle, LansaLix.Ares.SharedSOs.TotemAuraData totemAuraData, bool expectToFind = true)
        {
            if (TryGetTotemAuraState(totemHandle, out var auraStateData, expectToFind))
            {
                for (int i = auraStateData.totemInnerAuraStateDatas.Count - 1; i >= 0; --i)
                {
                    if (auraStateData.totemInnerAuraStateDatas[i].totemAuraData == totemAuraData)
                    {
                        auraStateData.totemInnerAuraStateDatas.RemoveAt(i);
                        break;
                    }
                }
                return true;
            }
            return false;
        }
        

        
        /// <summary>
        /// The aura list is cleared and rebuilt with an empty aura state for each synced handle.
        /// </summary>
        public void HandleInitialWorldSync(LansaLix.Ares.WorldState.IReadonly worldStateRo)
        {
            // Inner auras recorded before the sync are dropped and not rebuilt from the world
            // state. Handles are stored in the order GetTotems returns them.
            var totemDbRo = worldStateRo.GetTotemDBRo();
            Clear();

            foreach (var totemHandle in totemDbRo.GetTotems())
            {
                activeTotemHandles.Add(totemHandle);
                totemAuraStates.Add(new ClientTotemState.ClientTotemAuraStateData() {totemHandle = totemHandle });
            }
        }



        /// <summary>
        /// IndexOf returns -1 on a miss, which becomes a false result; the index is meaningful only
        /// when the result is true.
        /// </summary>
        bool TryGetActiveTotemIndex(LansaLix.Ares.EntityHandle totemHandle, out int index, bool expectToFind = true)
        {
            index = activeTotemHandles.IndexOf(totemHandle);
            bool success = index != -1;
            if (!success && expectToFind)
            {
                Log.Assert(LogGroups.Gameplay, false, $"Expected to find totem in client state with handle: {totemHandle}");
            }
            return success;
        }
    }
}
