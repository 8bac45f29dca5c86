/*
 * Holds per-player record state for world-state snapshots: one PlayerRecordContext per registered
 * entity handle carries bool, byte and integer variable sets, hub dialogue-event rolls, an
 * intro-run flag and a patch version, and the public methods look the handle up and forward to
 * that context. playerRecordContexts is what gets hashed, copied and serialized, while
 * playerRecordContextsCache maps handles to the same context objects and is left out of copies. A
 * handle must be registered before Load, Set or Increment calls reach it, because every method
 * treats an unknown handle as absent. FbPlayerRecordDBV2 stores the list as a FlatBuffers vector
 * of tables.
 */
using FlatBuffers;
using LansaLix.Ares.SharedSOs;
using System;
using System.Collections.Generic;


namespace LansaLix.Ares
{
    /// <summary>
    /// Implements the mutable world-state interfaces and IReadonly together, so one instance can
    /// also be handed out through the read-only view.
    /// </summary>
    public class PlayerRecordDBV2 : IVerifyHash, ICopyTo<PlayerRecordDBV2>, PlayerRecordDBV2.IReadonly, IWorldStateSystem, IWorldStateSystemReadonly
    {
        /// <summary>
        /// Lookup index from handle to context. The WsNotCopied attribute keeps it out of copies,
        /// and CopyTo and UnPackTo clear it instead of filling it, with InitCache supplied as the
        /// callback that repopulates it from the list.
        /// </summary>
        [WsNotCopied]
        EntityHandleCache<PlayerRecordContext> playerRecordContextsCache;
        /// <summary>
        /// The list of contexts in registration order; GetVerifyHash, CopyTo and Pack read only
        /// this list, never the cache.
        /// </summary>
        List<PlayerRecordContext> playerRecordContexts = new List<PlayerRecordContext>();

        public PlayerRecordDBV2()
        {
            // The cache is given InitCache so it can be refilled from playerRecordContexts; when
            // it calls back is decided inside EntityHandleCache.
            playerRecordContextsCache = new EntityHandleCache<PlayerRecordContext>(InitCache);
        }

        /// <summary>
        /// Adds each listed context to the cache under its own EntityHandle, so every context in
        /// the list becomes reachable by handle.
        /// </summary>
        void InitCache()
        {
            foreach (var context in playerRecordContexts)
            {
                playerRecordContextsCache.Add(context.EntityHandle, context);
            }
        }

        /// <summary>
        /// Sets the slot back to false or 0 without creating a missing set: the false argument
        /// leaves an absent set absent, and an absent set already reads as the default in
        /// GetPlayerRecordValue.
        /// </summary>
        public void ResetPlayerRecordValue(EntityHandle entityHandle, PlayerRecordVariableData variable)
        {
            if (!TryFindPlayerRecordContext(entityHandle, out var context))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to query the player record for an entity that doesn't exist. Entity:{entityHandle}-Record:{variable.Guid}");
                return;
            }

            // Queried and QuestObjectiveOnly variables are refused with a warning and no write,
            // the same filter IncrementPlayerRecordValue applies.
            if(variable.Lifetime == PlayerRecordVariableLifetime.Queried || variable.Lifetime == PlayerRecordVariableLifetime.QuestObjectiveOnly)
            {
                //This is most likely a bug. 
                Log.Warning(LogGroups.Gameplay, $"Trying to save a queried or quest-only variable to the PlayerRecordDB. Ignoring this. {variable.name}");
                return;
            }

            // A DataType outside these three cases matches no branch and nothing is reset.
            switch (variable.DataType)
            {
                case PlayerRecordVariableDataType.Bool:
                    {
                        if (context.TryGetBoolVariableSetWithId(variable.SetId, out var variableSet, false))
                        {
                            variableSet.SetValue(variable.SetPosition, false);
                        }
                        break;
                    }
                case PlayerRecordVariableDataType.Byte:
                    {
                        if (context.TryGetByteVariableSetWithId(variable.SetId, out var variableSet, false))
                        {
                            variableSet.SetValue(variable.SetPosition, 0);
                        }
                        break;
                    }
                case PlayerRecordVariableDataType.Integer:
                    {
                        if (context.TryGetIntegerVariableSetWithId(variable.SetId, out var variableSet, false))
                        {
                            variableSet.SetValue(variable.SetPosition, 0);
                        }
                        break;
                    }
            }
        }


        /// <summary>
        /// Writes value into the variable's slot and creates the variable set if it is missing.
        /// </summary>
        public void SetPlayerRecordValue(EntityHandle entityHandle, PlayerRecordVariableData variable, bool value)
        {
            if (!TryFindPlayerRecordContext(entityHandle, out var context))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to query the player record for an entity that doesn't exist. Entity:{entityHandle}-Record:{variable.Guid}");
                return;
            }

            // Where the reset and read paths pass false, this passes true and does not test the
            // returned flag, so the write relies on the call handing back a usable set. No
            // Lifetime filter is applied in these three Set overloads.
            context.TryGetBoolVariableSetWithId(variable.SetId, out var variableSet, true);
            variableSet.SetValue(variable.SetPosition, value);
        }

        public void SetPlayerRecordValue(EntityHandle entityHandle, PlayerRecordVariableData variable, byte value)
        {
            if (!TryFindPlayerRecordContext(entityHandle, out var context))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to query the player record for an entity that doesn't exist. Entity:{entityHandle}-Record:{variable.Guid}");
                return;
            }

            // Same flow as the bool overload, writing into the byte set at SetPosition.
            context.TryGetByteVariableSetWithId(variable.SetId, out var variableSet, true);
            variableSet.SetValue(variable.SetPosition, value);
        }

        public void SetPlayerRecordValue(EntityHandle entityHandle, PlayerRecordVariableData variable, int value)
        {
            if (!TryFindPlayerRecordContext(entityHandle, out var context))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to query the player record for an entity that doesn't exist. Entity:{entityHandle}-Record:{variable.Guid}");
                return;
            }

            context.TryGetIntegerVariableSetWithId(variable.SetId, out var variableSet, true);
            variableSet.SetValue(variable.SetPosition, value);
        }


        /// <summary>
        /// Adds amount to a byte or integer slot, creating the set when needed, and saturates at
        /// the type's limits instead of wrapping.
        /// </summary>
        public void IncrementPlayerRecordValue(EntityHandle entityHandle, PlayerRecordVariableData variable, int amount)
        {
            if (!TryFindPlayerRecordContext(entityHandle, out var context))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to query the player record for an entity that doesn't exist. Entity:{entityHandle}-Record:{variable.Guid}");
                return;
            }

            if (variable.Lifetime == PlayerRecordVariableLifetime.Queried || variable.Lifetime == PlayerRecordVariableLifetime.QuestObjectiveOnly)
            {
                //This is most likely a bug. 
                Log.Warning(LogGroups.Gameplay, $"Trying to save a queried or quest-only variable to the PlayerRecordDB. Ignoring this. {variable.name}");
                return;
            }

            switch (variable.DataType)
            {
                // Bool variables cannot be incremented; the error is logged, no set is requested
                // and the slot is untouched.
                case PlayerRecordVariableDataType.Bool:
                    {
                        Log.Error(LogGroups.Gameplay, "Trying to increment a Bool player record $" + variable.Guid);
                        break;
                    }
                case PlayerRecordVariableDataType.Byte:
                    {
                        context.TryGetByteVariableSetWithId(variable.SetId, out var variableSet, true);
                        // The byte is widened to int before adding; inside checked, either that
                        // addition or the narrowing back to byte throws when out of range, and the
                        // catch then picks the limit from the sign of amount alone.
                        var originalValue = variableSet.GetValue(variable.SetPosition);
                        try
                        {
                            // An out-of-range result clamps to the nearer end. For example,
                            // 250 + 10 gives 255, and 3 - 5 gives 0.
                            originalValue = checked((byte)(originalValue + amount));
                        }
                        catch (Exception)
                        {
                            originalValue = amount < 0 ? byte.MinValue : byte.MaxValue;
                        }
                        variableSet.SetValue(variable.SetPosition, originalValue);

                        break;
                    }
                case PlayerRecordVariableDataType.Integer:
                    {
                        // As in the byte case, the set is requested with creation allowed, so
                        // incrementing a never-written variable starts from whatever a new set
                        // holds at SetPosition.
                        context.TryGetIntegerVariableSetWithId(variable.SetId, out var variableSet, true);
                        var originalValue = variableSet.GetValue(variable.SetPosition);
                        try
                        {
                            // On overflow the value clamps to the nearer end. For example,
                            // int.MaxValue + 1 gives int.MaxValue.
                            originalValue = checked(originalValue + amount);
                        }
                        catch (Exception)
                        {
                            // For example, int.MinValue + (-1) overflows and lands on int.MinValue
                            // because amount is negative.
                            originalValue = amount < 0 ? int.MinValue : int.MaxValue;
                        }
                        variableSet.SetValue(variable.SetPosition, originalValue);
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns a PlayerRecordFlexVariable holding the slot's value, or false or 0 when the
        /// entity or its variable set is missing; reads pass false so a missing set is not
        /// requested for creation.
        /// </summary>
        public PlayerRecordFlexVariable GetPlayerRecordValue(EntityHandle entityHandle, PlayerRecordVariableData variable)
        {
            // A using declaration, so the profiling sample is disposed when the method returns, on
            // the early return as well.
            using var sample = new ProfilingUtils.Sample("PlayerRecordDBV2.GetPlayerRecordValue");

            PlayerRecordFlexVariable output;

            if (!TryFindPlayerRecordContext(entityHandle, out var context))
            {
                Log.Error(LogGroups.Gameplay, $"Trying to query the player record for an entity that doesn't exist. {entityHandle}");
                output = new PlayerRecordFlexVariable();
                // Even for an unknown entity the output is typed to match DataType, so callers get
                // a bool, int or byte default; any other DataType returns the flex variable as
                // constructed.
                switch (variable.DataType)
                {
                    case PlayerRecordVariableDataType.Bool: output.Set(false);break;
                    case PlayerRecordVariableDataType.Integer: output.Set(0); break;
                    case PlayerRecordVariableDataType.Byte: output.Set(byte.MinValue); break;
                }
                return output;
            }
         
            
            // Unlike reset and increment, these lifetime checks only log an error; the lookup
            // below still runs and returns whatever the set holds or the default.
            if (variable.Lifetime == PlayerRecordVariableLifetime.QuestObjectiveOnly )
            {
                Log.Error(LogGroups.Gameplay, "Quest-Only player records are not inherently stored as part of the player record, they only get written to quest data. Querying variable " + variable.Guid + " will produce unexpected results.");
            }
            if(variable.Lifetime == PlayerRecordVariableLifetime.Queried)
            {
                Log.Error(LogGroups.Gameplay, "Queried player records are not exposed through the PlayerRecordDB, they are handled via the PlayerRecordQuerySystem. Record:" + variable.Guid);
            }

            output = new PlayerRecordFlexVariable();
            switch (variable.DataType)
            {
                case PlayerRecordVariableDataType.Bool:
                    {
                        // An absent set yields the type's default in the else branch rather than
                        // an error, so a never-written variable reads as false or 0.
                        if (context.TryGetBoolVariableSetWithId(variable.SetId, out var variableSet, false))
                        {
                            var data = variableSet.GetValue(variable.SetPosition);
                            output.Set(data);
                        }
                        else
                        {
                            output.Set(false);
                        }
                        break;
                    }
                case PlayerRecordVariableDataType.Byte:
                    {
                        if (context.TryGetByteVariableSetWithId(variable.SetId, out var variableSet, false))
                        {
                            var data = variableSet.GetValue(variable.SetPosition);
                            output.Set(data);
                        }
                        else
                        {
                            output.Set(byte.MinValue);
                        }
                        break;
                    }
                case PlayerRecordVariableDataType.Integer:
                    {
                        if (context.TryGetIntegerVariableSetWithId(variable.SetId, out var variableSet, false))
                        {
                            var data = variableSet.GetValue(variable.SetPosition);
                            output.Set(data);
                        }
                        else
                        {
                            output.Set(0);
                        }
                        break;
                    }
            }
            return output;
        }

        /// <summary>
        /// Existence is decided by the cache lookup alone, not by scanning the list.
        /// </summary>
        public bool GetHasEntity(EntityHandle entityHandle)
        {
            return TryFindPlayerRecordContext(entityHandle, out _);
        }

        public void RegisterEntity(EntityHandle entityHandle)
        {
            // A handle must not already be registered; duplicates are caught only by this assert,
            // whose message is empty.
            Log.Assert(LogGroups.Gameplay, !GetHasEntity(entityHandle), "");
            var context = new PlayerRecordContext(entityHandle);
            // The context goes into both the list and the cache, so lookups find it at once
            // without waiting for InitCache.
            playerRecordContexts.Add(context);
            playerRecordContextsCache.Add(entityHandle, context);
        }

        public void UnregisterEntity(EntityHandle entityHandle)
        {
            // Unknown handles are ignored; a found context is removed from both the list and the
            // cache so the two stay consistent.
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                playerRecordContexts.Remove(context);
                playerRecordContextsCache.Remove(entityHandle);
            }
        }


        public void GetAllVariableSets(EntityHandle entityHandle, List<IPlayerRecordVariableSet> results)
        {
            // results is cleared first, so an unknown handle leaves it empty;
            // GetSavedHubRolledDialogueEventGuids, by contrast, appends.
            results.Clear();
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                context.GetAllVariableSets(results);
            }
        }

        /// <summary>
        /// False both for an unknown handle and for a registered one whose context reports no
        /// records.
        /// </summary>
        public bool DoesEntityHaveAnyRecords(EntityHandle entityHandle)
        {
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                return context.DoesEntityHaveAnyRecords();
            }
            return false;
        }

        bool TryFindPlayerRecordContext(EntityHandle entityHandle, out PlayerRecordContext outContext)
        {
            // Every per-entity method funnels through here, and a null from the cache is the only
            // not-found signal.
            outContext = playerRecordContextsCache.Get(entityHandle);
            return outContext != null;
        }

        public int GetVerifyHash(VerifyHash hash)
        {
            // Only the context list feeds the hash; the cache is derived data and stays out of it.
            hash.AdvanceList(playerRecordContexts);
            return hash.hash;
        }

        public PlayerRecordDBV2 CopyTo(PlayerRecordDBV2 dest)
        {
            // The destination's cache is emptied rather than copied; only the list is transferred,
            // so handle lookups on dest depend on the cache being refilled from the copied list.
            dest.playerRecordContextsCache.Clear();
            CoreUtilShared.CopyTo(playerRecordContexts, dest.playerRecordContexts);
            return dest;
        }

        #region From database
        /// <summary>
        /// The Load methods apply saved data to an already-registered context and do nothing for an
        /// unknown handle, so RegisterEntity must come first.
        /// </summary>
        public void LoadBoolVariableSet(EntityHandle entityHandle, PlayerRecordBoolVariableSet variableSet)
        {
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                context.LoadBoolVariableSet(variableSet);
            }
        }

        public void LoadByteVariableSet(EntityHandle entityHandle, PlayerRecordByteVariableSet variableSet)
        {
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                context.LoadByteVariableSet(variableSet);
            }
        }

        public void LoadIntegerVariableSet(EntityHandle entityHandle, PlayerRecordIntegerVariableSet variableSet)
        {
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                context.LoadIntegerVariableSet(variableSet);
            }
        }

        public void LoadSavedHubRolledDialogueEvents(EntityHandle entityHandle, int runsCompletedWhenEventsWereSaved, List<string> dialogueEventGuids)
        {
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                context.LoadSavedHubRolledDialogueEvents(runsCompletedWhenEventsWereSaved, dialogueEventGuids);
            }
        }

        public void LoadIntroRunCompleted(EntityHandle entityHandle, bool introRunCompleted)
        {
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                context.LoadPrologueRunCompleted(introRunCompleted);
            }
        }
        #endregion

        #region Hub dialogue events rolling logic
        /// <summary>
        /// Returns 0 for an unknown handle.
        /// </summary>
        public int GetRunsCompletedWhenDialogueEventsWereSaved(EntityHandle entityHandle)
        {
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                return context.SavedHubRolledDialogueEvents.RunsCompletedWhenEvents;
            }
            return 0;
        }

        public void GetSavedHubRolledDialogueEventGuids(EntityHandle entityHandle, List<string> results)
        {
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                // Appends to results without clearing it, so a caller reusing the list clears it
                // beforehand; an unknown handle adds nothing.
                results.AddRange(context.SavedHubRolledDialogueEvents.DialogueEventGuids);
            }
        }

        public IReadOnlyList<string> GetSavedHubRolledDialogueEventGuids(EntityHandle entityHandle)
        {
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                // Hands back the list that SavedHubRolledDialogueEvents exposes; an unknown handle
                // gets the shared empty array from Array.Empty.
                return context.SavedHubRolledDialogueEvents.DialogueEventGuids;
            }
            return Array.Empty<string>();
        }

        public bool GetIntroRunCompleted(EntityHandle entityHandle)
        {
            return TryFindPlayerRecordContext(entityHandle, out var context) && context.IntroRunCompleted;
        }

        /// <summary>
        /// Stops at the first context with IntroRunCompleted set; with no registered players the
        /// result is false.
        /// </summary>
        public bool GetIntroRunCompletedForAnyPlayer()
        {
            bool introRunCompleted = false;
            foreach (PlayerRecordContext playerRecordContext in playerRecordContexts)
            {
                if (playerRecordContext.IntroRunCompleted)
                {
                    introRunCompleted = true;
                    break;
                }
            }

            return introRunCompleted;
        }

        public bool ShouldRerollDialogueEvents(EntityHandle entityHandle)
        {
            return TryFindPlayerRecordContext(entityHandle, out var context) && context.ShouldRerollDialogueEvents;
        }

        public void ClearShouldRerollDialogueEvents(EntityHandle entityHandle)
        {
            if (TryFindPlayerRecordContext(entityHandle, out var context))
            {
                context.SetShouldRerollDialogueEvents(false);
            }
        }

        /// <summary>
        /// Marks every registered context for a reroll at once, while
        /// ClearShouldRerollDialogueEvents clears one player at a time, so each player's flag stays
        /// set until cleared for that player.
        /// </summary>
        public void SetShouldRerollDialogueEvents()
        {
            foreach (PlayerRecordContext playerRecordContext in playerRecordContexts)
            {
                playerRecordContext.SetShouldRerollDialogueEvents(true);
            }
        }

        /// <summary>
        /// Rolled dialogue events are kept per player and keyed by interactable handle; for an
        /// unknown player, add and remove do nothing and the queries below return false.
        /// </summary>
        public void AddRolledDialogueEvent(EntityHandle playerEntHandle, EntityHandle interactableHandle, string npcDialogueEventDataId)
        {
            if (TryFindPlayerRecordContext(playerEntHandle, out var context))
            {
                context.AddRolledDialogueEvent(interactableHandle, npcDialogueEventDataId);
            }
        }

        public void RemoveRolledDialogueEvent(EntityHandle playerEntHandle, EntityHandle interactableHandle)
        {
            if (TryFindPlayerRecordContext(playerEntHandle, out var context))
            {
                context.RemoveRolledDialogueEvent(interactableHandle);
            }
        }

        public bool HasRolledDialogueEvent(EntityHandle playerEntHandle, EntityHandle interactableHandle)
        {
            return TryFindPlayerRecordContext(playerEntHandle, out var context) && context.HasRolledDialogueEvent(interactableHandle);
        }

        public bool TryGetRolledDialogueEvent(EntityHandle playerEntHandle, EntityHandle interactableHandle, out string npcDialogueEventDataId)
        {
            if (TryFindPlayerRecordContext(playerEntHandle, out var context))
            {
                return context.TryGetRolledDialogueEvent(interactableHandle, out npcDialogueEventDataId);
            }

            // An unknown player yields false with the out value set to String.Empty rather than
            // null.
            npcDialogueEventDataId = String.Empty;
            return false;
        }

        public bool HasRolledDialogueEventEverThisRun(EntityHandle playerHandle, EntityHandle interactableHandle)
        {
            return TryFindPlayerRecordContext(playerHandle, out var context) && context.HasRolledDialogueEventEverThisRun(interactableHandle);
        }

        public void AddInteractableHasRolledDialogueEvent(EntityHandle playerHandle, EntityHandle interactableHandle)
        {
            if (TryFindPlayerRecordContext(playerHandle, out var context))
            {
                context.AddInteractableHasRolledDialogueEvent(interactableHandle);
            }
        }
        #endregion

        /// <summary>
        /// Returns 0 for an unknown handle.
        /// </summary>
        public int GetPatchVersion(EntityHandle playerHandle)
        {
            if (TryFindPlayerRecordContext(playerHandle, out var context))
            {
                return context.GetPatchVersion();
            }
            return 0;
        }

        /// <summary>
        /// Careful not to use this at runtime because of how patch version is used for downgrade prevention
        /// </summary>
        /// <param name="playerHandle"></param>
        /// <param name="patchVersion"></param>
        public void SetPatchVersion(EntityHandle playerHandle, int patchVersion)
        {
            if (TryFindPlayerRecordContext(playerHandle, out var context))
            {
                context.SetPatchVersion(patchVersion);
            }
        }

        /// <summary>
        /// FlatBuffers table view over a ByteBuffer with a single field, the context vector in slot
        /// 0 at vtable offset 4; it reads in place, and UnPack builds the object form.
        /// </summary>
        public struct FbPlayerRecordDBV2 : FlatBuffers.IFlatbufferObject
        {
            global::FlatBuffers.Table __p;
            public ByteBuffer ByteBuffer { get { return __p.bb; } }
            public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_1_12_0(); }
            public static FbPlayerRecordDBV2 GetRootAsFbPlayerRecordDBV2(ByteBuffer _bb) { return GetRootAsFbPlayerRecordDBV2(_bb, new FbPlayerRecordDBV2()); }
            /// <summary>
            /// The buffer's first four bytes at Position hold the root offset relative to Position,
            /// so the table starts at that value plus Position.
            /// </summary>
            public static FbPlayerRecordDBV2 GetRootAsFbPlayerRecordDBV2(ByteBuffer _bb, FbPlayerRecordDBV2 obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
            public void __init(int _i, ByteBuffer _bb) { __p = new global::FlatBuffers.Table(_i, _bb); }
            public FbPlayerRecordDBV2 __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

            public LansaLix.Ares.PlayerRecordContext.FbPlayerRecordContext? PlayerRecordContexts(int j)
            {
                int o = __p.__offset(4);
                // Each vector element is a 4-byte offset to a context table, found at vector start
                // plus j * 4 and followed through __indirect; j is not range-checked, so callers
                // stay below PlayerRecordContextsLength. An absent field gives null.
                return o != 0 ? (LansaLix.Ares.PlayerRecordContext.FbPlayerRecordContext?)(new LansaLix.Ares.PlayerRecordContext.FbPlayerRecordContext()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null;
            }
            /// <summary>
            /// An absent vector field reads as length 0, which is how a null list round-trips.
            /// </summary>
            public int PlayerRecordContextsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

            public static Offset<LansaLix.Ares.PlayerRecordDBV2.FbPlayerRecordDBV2> CreateFbPlayerRecordDBV2(FlatBufferBuilder builder, IFlatBufferContext context,
                VectorOffset playerRecordContextsOffset = default(VectorOffset))
            {
                builder.StartTable(1);
                AddPlayerRecordContexts(builder, playerRecordContextsOffset);
                return EndFbPlayerRecordDBV2(builder);
            }

            public static void StartFbPlayerRecordDBV2(FlatBufferBuilder builder) { builder.StartTable(1); }
            /// <summary>
            /// AddOffset with default 0 writes nothing when the offset is 0, so a default
            /// VectorOffset leaves the field out of the table.
            /// </summary>
            public static void AddPlayerRecordContexts(FlatBufferBuilder builder, VectorOffset playerRecordContextsOffset) { builder.AddOffset(0, playerRecordContextsOffset.Value, 0); }
            /// <summary>
            /// FlatBufferBuilder writes back to front, so offsets are added from the last element
            /// down to the first to keep the original order in the finished vector.
            /// </summary>
            public static VectorOffset CreatePlayerRecordContextsVector(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.PlayerRecordContext.FbPlayerRecordContext>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
            public static VectorOffset CreatePlayerRecordContextsVectorBlock(FlatBufferBuilder builder, IFlatBufferContext context, Offset<LansaLix.Ares.PlayerRecordContext.FbPlayerRecordContext>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
            public static void StartPlayerRecordContextsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
            public static Offset<LansaLix.Ares.PlayerRecordDBV2.FbPlayerRecordDBV2> EndFbPlayerRecordDBV2(FlatBufferBuilder builder)
            {
                int o = builder.EndTable();
                return new Offset<LansaLix.Ares.PlayerRecordDBV2.FbPlayerRecordDBV2>(o);
            }
        /// <summary>
        /// Creates a new PlayerRecordDBV2, whose constructor sets up its cache with InitCache, and
        /// fills it through UnPackTo.
        /// </summary>
        public PlayerRecordDBV2 UnPack() {
          var _o = new PlayerRecordDBV2();
          this.UnPackTo(_o);
          return _o;
        }
        /// <summary>
        /// Replaces the list with a fresh one. The target's cache is cleared here, so it is
        /// rebuilt from the new list on the next lookup.
        /// </summary>
        public PlayerRecordDBV2 UnPackTo(PlayerRecordDBV2 _o) {
          _o.playerRecordContextsCache.Clear();
          _o.playerRecordContexts = new List<PlayerRecordContext>();
          // Contexts are rebuilt in vector order; an element that yields no value becomes a null
          // entry in the list rather than being skipped.
          for (var _j = 0; _j < this.PlayerRecordContextsLength; ++_j) {_o.playerRecordContexts.Add(this.PlayerRecordContexts(_j).HasValue ? this.PlayerRecordContexts(_j).Value.UnPack() : null);}
          return _o;
        }
        /// <summary>
        /// Each context is packed before CreateFbPlayerRecordDBV2 starts the table, because
        /// FlatBuffers cannot build nested objects while a table is open; a null object packs as
        /// offset 0.
        /// </summary>
        public static Offset<LansaLix.Ares.PlayerRecordDBV2.FbPlayerRecordDBV2> Pack(FlatBufferBuilder builder, PlayerRecordDBV2 _o, IFlatBufferContext context) {
          if (_o == null) return default(Offset<LansaLix.Ares.PlayerRecordDBV2.FbPlayerRecordDBV2>);
          var _playerRecordContexts = default(VectorOffset);
          // A null list leaves the vector offset at its default, so the field is omitted and reads
          // back as length 0; an empty list writes an empty vector.
          if (_o.playerRecordContexts != null) {
            var __playerRecordContexts = new Offset<LansaLix.Ares.PlayerRecordContext.FbPlayerRecordContext>[_o.playerRecordContexts.Count];
            for (var _j = 0; _j < __playerRecordContexts.Length; ++_j) { __playerRecordContexts[_j] = PlayerRecordContext.FbPlayerRecordContext.Pack(builder, _o.playerRecordContexts[_j], context); }
            _playerRecordContexts = CreatePlayerRecordContextsVector(builder, context,__playerRecordContexts);
          }
          return CreateFbPlayerRecordDBV2(
              builder, context,            
              _playerRecordContexts);
        }
      }
        #region interfaces
        /// <summary>
        /// Read-only subset of the public API for consumers that must not register, load or modify
        /// records.
        /// </summary>
        public interface IReadonly
        {
            bool GetHasEntity(EntityHandle entityHandle);
            PlayerRecordFlexVariable GetPlayerRecordValue(EntityHandle entityHandle, PlayerRecordVariableData variable);
            void GetAllVariableSets(EntityHandle entityHandle, List<IPlayerRecordVariableSet> results);

            int GetRunsCompletedWhenDialogueEventsWereSaved(EntityHandle entityHandle);
            void GetSavedHubRolledDialogueEventGuids(EntityHandle entityHandle, List<string> results);
            IReadOnlyList<string> GetSavedHubRolledDialogueEventGuids(EntityHandle entityHandle);
            bool GetIntroRunCompleted(EntityHandle entityHandle);
            bool GetIntroRunCompletedForAnyPlayer();
            bool HasRolledDialogueEvent(EntityHandle playerEntHandle, EntityHandle interactableHandle);
            bool TryGetRolledDialogueEvent(EntityHandle playerEntHandle, EntityHandle interactableHandle, out string npcDialogueEventDataId);
            bool ShouldRerollDialogueEvents(EntityHandle entityHandle);
            bool HasRolledDialogueEventEverThisRun(EntityHandle playerHandle, EntityHandle interactableHandle);

            int GetPatchVersion(EntityHandle playerHandle);
        }


        #endregion
    }
}
