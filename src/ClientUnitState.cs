/*
 * Holds the client's per-unit combat view, keyed by entity handle: hp, max hp and energy shield,
 * whether the unit is in combat, and its status effect instances. HandleInitialWorldSync, and
 * ValidateValues through it, rebuild the whole table from the world state's unit combat, combat
 * zone and status effect databases. Afterwards the heal, damage, shield, set and status effect
 * methods patch single entries in place. Every per-unit method goes through
 * TryGetCurrentUnitStateData, whose expectToFind flag decides whether a miss logs an assert.
 * Readers use the IReadOnly view, and TryGetUnitStatusEffects gives them copies rather than the
 * stored entries.
 */
using System;
using System.Collections.Generic;
using LansaLix.Ares;

namespace LansaLix
{
    public sealed class ClientUnitState : ClientUnitState.IReadOnly
    {
        /// <summary>
        /// Query-only view implemented by ClientUnitState. TryGetIsDead also takes the world state
        /// because its answer combines client and world data.
        /// </summary>
        public interface IReadOnly
        {
            bool HasUnit(LansaLix.Ares.EntityHandle unitHandle, bool expectToFind = false);
            bool TryGetIsDead(LansaLix.Ares.EntityHandle unitHandle, LansaLix.Ares.WorldState.IReadonly worldStateRo, out bool value, bool expectToFind = true);
            bool TryGetUnitIsInCombat(LansaLix.Ares.EntityHandle unitHandle, out bool value, bool expectToFind = true);
            bool TryGetCurrentUnitStateData(LansaLix.Ares.EntityHandle unitHandle, out ClientUnitState.ClientUnitStateData clientUnitStateData, bool expectToFind = true);
            bool TryGetUnitCurrentHpEnergyShield(LansaLix.Ares.EntityHandle unitHandle, out LansaLix.Ares.HpEnergyShield value, bool expectToFind = true);
            bool TryGetUnitStatusEffects(LansaLix.Ares.EntityHandle unitHandle, out IReadOnlyList<ClientUnitStatusEffectStateData> statusEffects, bool expectToFind = true);
        }

        /// <summary>
        /// One status effect instance on a unit, matched by the methods below through
        /// statusEffectHandle. GetVerifyHash feeds the fields in a fixed order. A missing
        /// numeratorCount or denominatorCount is hashed as -1, and a null statusEffectData as an
        /// empty Guid string.
        /// </summary>
        public sealed class ClientUnitStatusEffectStateData : IVerifyHash
        {
            public LansaLix.Ares.EntityHandle sourceEntHandle = LansaLix.Ares.EntityHandle.InvalidEntity;
            public LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectHandle = LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.StatusEffect>.Invalid;
            public LansaLix.Ares.SharedSOs.StatusEffectData statusEffectData;
            public int stacks;
            public int? numeratorCount;
            public int? denominatorCount;

            public ClientUnitStatusEffectStateData() { }

            /// <summary>
            /// Copy constructor used by TryGetUnitStatusEffects, so that merging stacks into a
            /// returned entry leaves the stored instance untouched.
            /// </summary>
            public ClientUnitStatusEffectStateData(ClientUnitStatusEffectStateData other)
            {
                sourceEntHandle = other.sourceEntHandle;
                statusEffectHandle = other.statusEffectHandle;
                statusEffectData = other.statusEffectData;
                stacks = other.stacks;
                numeratorCount = other.numeratorCount;
                denominatorCount = other.denominatorCount;
            }

            public int GetVerifyHash(VerifyHash hash)
            {
                hash.Advance(sourceEntHandle);
                hash.Advance(statusEffectHandle);
                hash.Advance(statusEffectData?.Guid ?? string.Empty);
                hash.Advance(stacks);
                hash.Advance(numeratorCount ?? -1);
                hash.Advance(denominatorCount ?? -1);
                return hash.hash;
            }
        }

        /// <summary>
        /// Mutable per-unit record; the methods below change its fields in place rather than
        /// replacing the record.
        /// </summary>
        public sealed class ClientUnitStateData
        {
            public bool unitIsInCombat = false;
            public LansaLix.Ares.HpEnergyShield hpEnergyShield;
            public List<ClientUnitStatusEffectStateData> _statusEffectStates = new List<ClientUnitStatusEffectStateData>();
        }

        /// <summary>
        /// One record per unit handle. Dictionary.Add throws on a repeated key, which is why
        /// AddUnit checks for an existing entry before calling AddNewUnit.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<LansaLix.Ares.EntityHandle, ClientUnitState.ClientUnitStateData> activeUnits = new System.Collections.Generic.Dictionary<LansaLix.Ares.EntityHandle, ClientUnitState.ClientUnitStateData>();

        /// <summary>
        /// Defaults expectToFind to false, so a missing unit just yields false.
        /// </summary>
        public bool HasUnit(LansaLix.Ares.EntityHandle unitHandle, bool expectToFind = false)
        {
            var hasUnit = activeUnits.ContainsKey(unitHandle);
            if (!hasUnit && expectToFind)
            {
                Log.Assert(LogGroups.Gameplay, false, $"Expected to find unit in client state with handle: {unitHandle}");
            }
            return hasUnit;
        }

        /// <summary>
        /// A handle that is already present is not re-added. Its hp, shield, max hp and combat flag
        /// are overwritten in place, with a warning unless ignoreDuplicate is set. Otherwise a new
        /// HpEnergyShield is built from the three given values and stored through AddNewUnit.
        /// </summary>
        public void AddUnit(LansaLix.Ares.EntityHandle setUnitHandle, LansaLix.Ares.HpEnergyShield setHpEnergyShield, bool isInCombat, bool ignoreDuplicate)
        {
            if (TryGetCurrentUnitStateData(setUnitHandle, out var currentUnitStateData, false))
            {
                if (!ignoreDuplicate)
                {
                    Log.Warning(LogGroups.Gameplay, $"Trying to add unit to client that already existed: {setUnitHandle}. Updating information - old hp: {currentUnitStateData.hpEnergyShield.hp} - newly updated hp: {setHpEnergyShield.hp} - old energy shield: {currentUnitStateData.hpEnergyShield.energyShield} - newly updated energy shield: {setHpEnergyShield.energyShield} - old max hp: {currentUnitStateData.hpEnergyShield.maxHp} - newly updated max hp: {setHpEnergyShield.maxHp}");
                }

                //Ignore and update values instead.
                currentUnitStateData.hpEnergyShield.hp = setHpEnergyShield.hp;
                currentUnitStateData.hpEnergyShield.energyShield = setHpEnergyShield.energyShield;
                currentUnitStateData.hpEnergyShield.maxHp = setHpEnergyShield.maxHp;
                currentUnitStateData.unitIsInCombat = isInCombat;
                return;
            }

            var hpEnergyShield = new LansaLix.Ares.HpEnergyShield()
            {
                hp = setHpEnergyShield.hp,
                maxHp = setHpEnergyShield.maxHp,
                energyShield = setHpEnergyShield.energyShield
            };

            AddNewUnit(setUnitHandle, hpEnergyShield, isInCombat);
        }

        /// <summary>
        /// Central lookup used by every per-unit method. The record returned is the stored one, so
        /// writes through it change the state. A miss returns null and false, asserting only when
        /// expectToFind is true.
        /// </summary>
        public bool TryGetCurrentUnitStateData(LansaLix.Ares.EntityHandle unitHandle, out ClientUnitStateData value, bool expectToFind = true)
        {
            value = null;
            if (activeUnits.TryGetValue(unitHandle, out var clientUnitStateData))
            {
                value = clientUnitStateData;
                return true;
            }

            if (expectToFind)
            {
                Log.Assert(LogGroups.Gameplay, false, $"Expected to find unit in client state with handle: {unitHandle}");
            }
            return false;
        }

        /// <summary>
        /// On a miss the out value is default(HpEnergyShield).
        /// </summary>
        public bool TryGetUnitCurrentHpEnergyShield(LansaLix.Ares.EntityHandle unitHandle, out LansaLix.Ares.HpEnergyShield value, bool expectToFind = true)
        {
            if (TryGetCurrentUnitStateData(unitHandle, out var clientUnitStateData, expectToFind))
            {
                value = clientUnitStateData.hpEnergyShield;
                return true;
            }

            value = default(LansaLix.Ares.HpEnergyShield);
            return false;
        }
        
        /// <summary>
        /// A unit counts as dead only when both views agree: the client record shows hp at or below
        /// 0, and the world's unit combat DB has the entity and marks it dead. The out value
        /// reports only the client-side hp check, while the return value is the combined answer. So
        /// the result is false for an unknown unit, for a unit the client shows at 0 hp while the
        /// world still has it alive, and for the reverse.
        /// </summary>
        public bool TryGetIsDead(LansaLix.Ares.EntityHandle unitHandle, LansaLix.Ares.WorldState.IReadonly worldStateRo, out bool value, bool expectToFind = true) 
        {
            LansaLix.Ares.UnitCombatDB.IReadonly unitCombatDb = worldStateRo.GetUnitCombatDBRo();
            var worldModelIsDead = unitCombatDb.GetHasEntity(unitHandle) && unitCombatDb.GetIsDead(unitHandle);
            
            value = false;
            if (TryGetCurrentUnitStateData(unitHandle, out var clientUnitStateData,expectToFind))
            {
                value = clientUnitStateData.hpEnergyShield.hp <= 0;
                return value && worldModelIsDead;
            }

            return false;
        }
        
        public bool TryGetUnitIsInCombat(LansaLix.Ares.EntityHandle unitHandle, out bool value, bool expectToFind = true)
        {
            value = false;
            if (TryGetCurrentUnitStateData(unitHandle, out var clientUnitStateData,expectToFind))
            {
                value = clientUnitStateData.unitIsInCombat;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A miss returns the inverse of expectToFind: true when the caller allowed the unit to be
        /// absent, false when it did not. TryHealUnit and TryDamageUnit follow the same rule. The
        /// shield amount is added with no upper limit.
        /// </summary>
        public bool TryAddEnergyShield(LansaLix.Ares.WorldStateChangeAddEnergyShieldToUnit worldStateChangeAddEnergyShieldToUnit, bool expectToFind = true)
        {
            LansaLix.Ares.EntityHandle unitHandle = worldStateChangeAddEnergyShieldToUnit.UnitEntityHandle;

            if (TryGetCurrentUnitStateData(unitHandle, out var clientUnitStateData, expectToFind))
            {
                clientUnitStateData.hpEnergyShield.energyShield += worldStateChangeAddEnergyShieldToUnit.AddEnergyShield;
                return true;
            }

            return !expectToFind;
        }
        
        public bool TryHealUnit(LansaLix.Ares.WorldStateChangeHealUnit worldStateChangeHealUnit, bool expectToFind = true)
        {
            LansaLix.Ares.EntityHandle unitHandle = worldStateChangeHealUnit.UnitEntityHandle;

            
            if (TryGetCurrentUnitStateData(unitHandle, out var clientUnitStateData, expectToFind))
            {
                // Healing is capped at the gap to max hp. With hp 45, maxHp 50 and HealAmount 10,
                // healAmount is min(10, 5) = 5 and hp ends at 50.
                int healAmount = System.Math.Min(worldStateChangeHealUnit.HealAmount, clientUnitStateData.hpEnergyShield.maxHp - clientUnitStateData.hpEnergyShield.hp);
                clientUnitStateData.hpEnergyShield.hp += healAmount;

                Log.Info(LogGroups.Gameplay, $"Client unit state healing unit {unitHandle}. Source-{worldStateChangeHealUnit.SourceEntityType} : Heal Amount-{worldStateChangeHealUnit.HealAmount} : Ability-{worldStateChangeHealUnit.AbilityData?.DebugName} New hp: {clientUnitStateData.hpEnergyShield.hp}");
                
                return true;
            }

            return !expectToFind;
        }

        public bool TryDamageUnit(LansaLix.Ares.WorldStateChangeDamageUnit worldStateChangeDamageUnit, bool expectToFind = true)
        {
            LansaLix.Ares.EntityHandle unitHandle = worldStateChangeDamageUnit.UnitEntityHandle;

            if (TryGetCurrentUnitStateData(unitHandle, out var clientUnitStateData, expectToFind))
            {
                LansaLix.Ares.HpEnergyShield hpEnergyShield = clientUnitStateData.hpEnergyShield;
                // Shield-ignoring damage goes straight to hp, floored at 0: hp 20 hit for 8 ends
                // at 12.
                if (worldStateChangeDamageUnit.IgnoresShields)
                {
                    var newHp = System.Math.Max(hpEnergyShield.hp - worldStateChangeDamageUnit.DamageAmount, 0);
                    clientUnitStateData.hpEnergyShield.hp = newHp;
                }
                else
                {
                    // Otherwise the shield absorbs damage first and is floored at 0.
                    var newEnergyShield = System.Math.Max(hpEnergyShield.energyShield - worldStateChangeDamageUnit.DamageAmount, 0);
                    clientUnitStateData.hpEnergyShield.energyShield = newEnergyShield;

                    // remainingDamage is the part of the damage beyond the shield value read from
                    // hpEnergyShield. With a shield of 5, hp 20 and damage 8, the shield goes to
                    // 0, 3 is left over and hp becomes 17. Damage of 4 leaves shield 1 and hp 20.
                    var remainingDamage = System.Math.Max(worldStateChangeDamageUnit.DamageAmount - hpEnergyShield.energyShield, 0);
                    var newHp = System.Math.Max(hpEnergyShield.hp - remainingDamage, 0);
                    clientUnitStateData.hpEnergyShield.hp = newHp;
                }

                Log.Info(LogGroups.Gameplay, $"Client unit state damaging unit {unitHandle}. Attacker-{worldStateChangeDamageUnit.SourceEntityHandle} : Damage Amount-{worldStateChangeDamageUnit.DamageAmount} : Ability{worldStateChangeDamageUnit.AbilityData?.DebugName} New hp: {clientUnitStateData.hpEnergyShield.hp}");
                return true;
            }

            return !expectToFind;
        }

        /// <summary>
        /// Replaces the whole HpEnergyShield at once. Unlike the heal, damage and shield methods, a
        /// miss returns false whatever expectToFind is.
        /// </summary>
        public bool TrySetUnitHpEnergyShield(LansaLix.Ares.EntityHandle setUnitHandle, LansaLix.Ares.HpEnergyShield setHpEnergyShield, bool expectToFind = true)
        {
            if (TryGetCurrentUnitStateData(setUnitHandle, out var clientUnitStateData, expectToFind))
            {
                // Skipping individual updates for HP, Max HP, Shield because this is a direct set
                clientUnitStateData.hpEnergyShield = setHpEnergyShield;
                Log.Info(LogGroups.Gameplay, $"Client unit state setting unit hp energy shield for entity{setUnitHandle}. New hp: {clientUnitStateData.hpEnergyShield.hp}");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Follows the same miss rule as TrySetUnitHpEnergyShield: it returns false whenever the
        /// unit is absent.
        /// </summary>
        public bool TrySetUnitIsInCombat(LansaLix.Ares.EntityHandle setUnitHandle, bool isInCombat, bool expectToFind = true)
        {
            if (TryGetCurrentUnitStateData(setUnitHandle, out var clientUnitStateData, expectToFind))
            {
                clientUnitStateData.unitIsInCombat = isInCombat;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a fresh list of copies on every call. Effects whose data sets
        /// MergeVisualStacksAcrossInstances collapse into one entry per StatusEffectData, compared
        /// with ==. For example, two instances with 2 and 3 stacks give one entry of 5 stacks that
        /// keeps the other fields of the first instance. Other effects appear once per stored
        /// instance, in stored order.
        /// </summary>
        public bool TryGetUnitStatusEffects(LansaLix.Ares.EntityHandle setUnitHandle, out IReadOnlyList<ClientUnitState.ClientUnitStatusEffectStateData> statusEffects, bool expectToFind = true)
        {
            statusEffects = null;
            if (TryGetCurrentUnitStateData(setUnitHandle, out ClientUnitState.ClientUnitStateData clientUnitStateData, expectToFind))
            {
                var combinedStatusEffects = new List<ClientUnitState.ClientUnitStatusEffectStateData>();
                
                foreach (ClientUnitState.ClientUnitStatusEffectStateData state in clientUnitStateData._statusEffectStates)
                {
                    // Every stored instance needs non-null statusEffectData, since it is read here
                    // without a null check.
                    if (state.statusEffectData.MergeVisualStacksAcrossInstances)
                    {
                        ClientUnitState.ClientUnitStatusEffectStateData found = combinedStatusEffects.Find(e => e.statusEffectData == state.statusEffectData);
                        if (found != null)
                        {
                            found.stacks += state.stacks;
                        }
                        else
                        {
                            combinedStatusEffects.Add(new ClientUnitState.ClientUnitStatusEffectStateData(state));
                        }
                    }
                    else
                    {
                        combinedStatusEffects.Add(new ClientUnitState.ClientUnitStatusEffectStateData(state));
                    }
                }
                
                statusEffects = combinedStatusEffects;
            }

            return statusEffects != null;
        }

        /// <summary>
        /// Applies a stack change to the instance identified by statusEffectHandle. With no
        /// matching instance, only a positive delta creates one; a zero or negative delta does
        /// nothing but still returns true. The return value reports only whether the unit was
        /// found.
        /// </summary>
        public bool TryModifyUnitStatusEffect(LansaLix.Ares.EntityHandle setUnitHandle, LansaLix.Ares.EntityHandle setSourceEntHandle, LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectHandle, LansaLix.Ares.SharedSOs.StatusEffectData statusEffectData, int stackDelta, int? numeratorCount, int? denominatorCount, bool expectToFind = true)
        {
            if (TryGetCurrentUnitStateData(setUnitHandle, out var clientUnitStateData, expectToFind))
            {
                ClientUnitState.ClientUnitStatusEffectStateData statusEffectState = null;
                foreach (ClientUnitState.ClientUnitStatusEffectStateData state in clientUnitStateData._statusEffectStates)
                {
                    if (state.statusEffectHandle == statusEffectHandle)
                    {
                        statusEffectState = state;
                        break;
                    }
                }

                if (statusEffectState != null)
                {
                    // A non-positive delta that brings stacks to 0 or below removes the instance.
                    // For example, 3 stacks with delta -3 is removed, while delta -1 leaves 2. A
                    // positive delta never removes.
                    if (stackDelta <= 0 && statusEffectState.stacks + stackDelta <= 0)
                    {
                        clientUnitStateData._statusEffectStates.Remove(statusEffectState);
                    }
                    else
                    {
                        statusEffectState.stacks += stackDelta;
                        // MaxStacks of 0 means no cap; otherwise stacks are clamped, so 3 stacks
                        // plus 4 with MaxStacks 5 ends at 5. The numerator and denominator counts
                        // are replaced, not combined.
                        if (statusEffectState.statusEffectData.MaxStacks != 0)
                        {
                            statusEffectState.stacks = System.Math.Min(statusEffectState.stacks, statusEffectState.statusEffectData.MaxStacks);
                        }
                        statusEffectState.numeratorCount = numeratorCount;
                        statusEffectState.denominatorCount = denominatorCount;
                    }
                }
                else if (stackDelta > 0)
                {
                    // A new instance is clamped the same way and records the given source entity
                    // and handle.
                    int newStacks = stackDelta;
                    if (statusEffectData.MaxStacks != 0)
                    {
                        newStacks = System.Math.Min(newStacks, statusEffectData.MaxStacks);
                    }

                    statusEffectState = new ClientUnitState.ClientUnitStatusEffectStateData()
                    {
                        sourceEntHandle = setSourceEntHandle,
                        statusEffectHandle = statusEffectHandle,
                        statusEffectData = statusEffectData,
                        stacks = newStacks,
                        numeratorCount = numeratorCount,
                        denominatorCount = denominatorCount
                    };
                    clientUnitStateData._statusEffectStates.Add(statusEffectState);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets an absolute stack count rather than a delta. A count of 0 or less removes a
        /// matching instance, or does nothing when there is none. A positive count overwrites the
        /// stacks and counts of an existing instance, or else adds a new one. Unlike
        /// TryModifyUnitStatusEffect, no MaxStacks clamp is applied, and the source and data
        /// arguments matter only when an instance is created.
        /// </summary>
        public bool TrySetUnitStatusEffect(LansaLix.Ares.EntityHandle setUnitHandle, LansaLix.Ares.EntityHandle setSourceEntHandle, LansaLix.Ares.WorldHandle.Handle<LansaLix.Ares.WorldHandle.StatusEffect> statusEffectHandle, LansaLix.Ares.SharedSOs.StatusEffectData statusEffectData, int stacks, int? numeratorCount, int? denominatorCount, bool expectToFind = true)
        {
            if (TryGetCurrentUnitStateData(setUnitHandle, out var clientUnitStateData, expectToFind))
            {
                ClientUnitState.ClientUnitStatusEffectStateData statusEffectState = null;
                foreach (ClientUnitState.ClientUnitStatusEffectStateData state in clientUnitStateData._statusEffectStates)
                {
                    if (state.statusEffectHandle == statusEffectHandle)
                    {
                        statusEffectState = state;
                        break;
                    }
                }

                if (stacks <= 0)
                {
                    if (statusEffectState != null)
                    {
                        clientUnitStateData._statusEffectStates.Remove(statusEffectState);
                    }
                }
                else if (statusEffectState != null)
                {
                    statusEffectState.stacks = stacks;
                    statusEffectState.numeratorCount = numeratorCount;
                    statusEffectState.denominatorCount = denominatorCount;
                }
                else
                {
                    statusEffectState = new ClientUnitState.ClientUnitStatusEffectStateData()
                    {
                        sourceEntHandle = setSourceEntHandle,
                        statusEffectHandle = statusEffectHandle,
                        statusEffectData = statusEffectData,
                        stacks = stacks,
                        numeratorCount = numeratorCount,
                        denominatorCount = denominatorCount
                    };
                    clientUnitStateData._statusEffectStates.Add(statusEffectState);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Dictionary.Remove ignores a missing key, so removing an unknown unit is silent.
        /// </summary>
        public void RemoveUnit(LansaLix.Ares.EntityHandle unitHandle)
        {
            activeUnits.Remove(unitHandle);
        }
        
        public void HandleInitialWorldSync(LansaLix.Ares.WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            // Everything held before is discarded by Clear. Then each unit that has an
            // HpEnergyShield in the unit combat DB gets a record; units without one are skipped.
            var combatZoneDbRo = worldStateRo.GetCombatZoneDBRo();
            var statusEffectDbRo = worldStateRo.GetStatusEffectDBRo();
            LansaLix.Ares.UnitCombatDB.IReadonly unitCombatDb = worldStateRo.GetUnitCombatDBRo();

            Clear();
            foreach (var unitEntity in unitCombatDb.GetUnits())
            {
                if (unitCombatDb.TryGetHpEnergyShield(unitEntity, out var hpEnergyShield, unitCombatDb, true))
                {
                    LansaLix.Ares.EntityHandle combatZoneEntityHandle = unitCombatDb.GetCombatZoneEntityHandle(unitEntity);
                    
                    // A unit is in combat when it belongs to a valid combat zone whose turn phase
                    // has not finished combat. An invalid zone handle means not in combat.
                    bool isInCombat = combatZoneEntityHandle.IsValid && !combatZoneDbRo.GetTurnPhase(combatZoneEntityHandle).IsCombatFinished();
                    var newUnitState = new ClientUnitState.ClientUnitStateData()
                    {
                        hpEnergyShield = hpEnergyShield,
                        unitIsInCombat = isInCombat
                    };
                    
                    // The record is added before its status effects are set, because
                    // TrySetUnitStatusEffect looks the unit up and would otherwise miss.
                    activeUnits.Add(unitEntity, newUnitState);

                    foreach (LansaLix.Ares.StatusEffectState.IReadOnly state in statusEffectDbRo.GetStatusEffects(unitEntity))
                    {
                        // Effects whose data id is not found in the asset library are skipped.
                        if (assetLibrary.TryGetData<LansaLix.Ares.SharedSOs.StatusEffectData>(state.StatusDataId, out var statusEffectData, true))
                        {
                            LansaLix.Ares.StatusEffectHelper.GetNumeratorDenominatorInformation(statusEffectData, unitEntity, worldStateRo, assetLibrary, out var numeratorCount, out var denominatorCount);
                            // Stacks come from the single instance when the data creates separate
                            // instances per unit or per add. Otherwise the sum over all stack
                            // instances of that data on the unit is used.
                            int stacks = statusEffectData.CreateNewInstancePerUnit || statusEffectData.CreateNewInstanceOnAdd ? state.Stacks : LansaLix.Ares.StatusEffectHelper.GetSumOfAllStackInstances(statusEffectData, unitEntity, worldStateRo);
                            //status effect can be artificial, no source ent handle, for displaying of effects other views
                            TrySetUnitStatusEffect(unitEntity, state.SourceUnitEntityHandle, state.InstanceHandle, statusEffectData, stacks, numeratorCount, denominatorCount, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Has no incremental path: every unit record, including its status effects, is discarded
        /// and rebuilt from the world state and asset library.
        /// </summary>
        public void ValidateValues(LansaLix.Ares.WorldState.IReadonly worldStateRo, LansaLix.SharedDataLoader.AssetLibrary assetLibrary)
        {
            //Everything here is when validation fails and it's requesting a refresh
            Log.Info(LogGroups.Gameplay, $"Validating client unit state");
            
            //Sending to the same as the inital sync, in order to do the required table lookups for later filling in the data we might need like status effects
            HandleInitialWorldSync(worldStateRo, assetLibrary);
        }

        /// <summary>
        /// A new record starts with an empty status effect list. Callers must make sure the handle
        /// is not yet present.
        /// </summary>
        void AddNewUnit(LansaLix.Ares.EntityHandle setUnitHandle, LansaLix.Ares.HpEnergyShield setHpEnergyShield, bool isInCombat)
        {
            var unitState = new ClientUnitState.ClientUnitStateData
            {
                hpEnergyShield = setHpEnergyShield,
                unitIsInCombat = isInCombat
            };
            activeUnits.Add(setUnitHandle, unitState);
        }

        /// <summary>
        /// Private, so only HandleInitialWorldSync empties the table; otherwise units leave one at
        /// a time through RemoveUnit.
        /// </summary>
        void Clear()
        {
            activeUnits.Clear();
        }
    }
}
