using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FixedPointy;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    /// <summary>
    /// Lookup cache that is only built when first touched: after construction or Clear, the first
    /// call to any accessor creates an empty dictionary and runs the supplied callback to fill it.
    /// </summary>
    public class WorldSystemCache<TKey, TValue> where TValue : class
    {
        private Action _createDict;
        private Dictionary<TKey, TValue> _lookup;

        public WorldSystemCache(Action createDict)
        {
            this._createDict = createDict;
        }

        private void CreateDict()
        {
            // The null check makes building happen once per Clear. Repeated accesses reuse the
            // same dictionary until Clear is called again.
            if (this._lookup == null)
            {
                // The dictionary is assigned before the callback runs, so the callback can call
                // Add on this cache. Without this, each Add would see a null lookup and start
                // building again without end.
                this._lookup = new Dictionary<TKey, TValue>();
                this._createDict();
            }
        }

        public bool IsCleared() => this._lookup == null;
        /// <summary>
        /// This drops every entry. The next accessor call rebuilds the cache from scratch through
        /// the callback.
        /// </summary>
        public void Clear() => this._lookup = null;

        public void Add(TKey handle, TValue value = null)
        {
            this.CreateDict();
            // The indexer overwrites an existing key instead of throwing. A null value is allowed,
            // so a key can be present with nothing stored for it.
            this._lookup[handle] = value;
        }

        public bool Remove(TKey handle)
        {
            this.CreateDict();
            return this._lookup.Remove(handle);
        }

        public bool Contains(TKey handle)
        {
            this.CreateDict();
            return this._lookup.ContainsKey(handle);
        }

        public TValue Get(TKey handle)
        {
            this.CreateDict();
            // This returns null both for a missing key and for a key stored with a null value. Use
            // TryGet or Contains to tell the two apart.
            return this._lookup.GetValueOrDefault<TKey, TValue>(handle);
        }

        public bool TryGet(TKey handle, out TValue value)
        {
            this.CreateDict();
            return this._lookup.TryGetValue(handle, out value);
        }
    }

    public class EntityHandleCache<TValue> : WorldSystemCache<EntityHandle, TValue> where TValue : class
    {
        public EntityHandleCache(Action createDict) : base(createDict)
        {
        }
    }

    public class HandleCache<THandle, TValue> : WorldSystemCache<LansaLix.Ares.WorldHandle.Handle<THandle>, TValue> where THandle : LansaLix.Ares.WorldHandle.IWorldHandle where TValue : class
    {
        public HandleCache(Action createDict) : base(createDict)
        {
        }
    }

     /// <summary>
     /// This class is meant to wrap a function/method with a single parameter so that it can be passed around without
     /// a object needing to worry about the parameter itself. E.g., you want to pass a method to a system method, but
     /// this system doesn't have a reference to the class for the method it wants to call. This should cover most use
     /// cases for this situation as most callbacks in our world systems tend to just be invocations of some method.
     /// This does mean you have to instantiate an instance of this class though, and pass that to the worldsystem. If
     /// you end up caring about performance for a system, you should verify this approach is sound.
     /// </summary>
    public abstract class GenericFuncWrapper<BaseType, T> where BaseType : class
    {
         public abstract T Invoke(BaseType input);
    }
     public class FuncWrapper<BaseType, SpecificType, T> : GenericFuncWrapper<BaseType, T>
         where BaseType : class
         where SpecificType : class, BaseType
     {
         private Func<SpecificType, T> func;

         public FuncWrapper(Func<SpecificType, T> setFunc)
         {
             func = setFunc;
         }

         /// <summary>
         /// The "as" cast gives null when the input is not a SpecificType, and the wrapped func
         /// then receives null rather than failing at the cast.
         /// </summary>
         public override T Invoke(BaseType input) => func(input as SpecificType);
     }

     public abstract class GenericActionWrapper<BaseType, T> where BaseType : class
     {
         public abstract void Invoke(BaseType input, T p2);
     }
     public class ActionWrapper<BaseType, SpecificType, T> : GenericActionWrapper<BaseType, T>
         where BaseType : class
         where SpecificType : class, BaseType
     {
         private Action<SpecificType, T> action;

         public ActionWrapper(Action<SpecificType, T> setAction)
         {
             action = setAction;
         }

         /// <summary>
         /// As with FuncWrapper, an input of the wrong type reaches the action as null.
         /// </summary>
         public override void Invoke(BaseType input, T p2) => action(input as SpecificType, p2);
     }

     public abstract class GenericActionWrapper<BaseType, T, U> where BaseType : class
     {
         public abstract void Invoke(BaseType input, T p2, U p3);
     }
     public class ActionWrapper<BaseType, SpecificType, T, U> : GenericActionWrapper<BaseType, T, U>
         where BaseType : class
         where SpecificType : class, BaseType
     {
         private Action<SpecificType, T, U> action;

         public ActionWrapper(Action<SpecificType, T, U> setAction)
         {
             action = setAction;
         }

         public override void Invoke(BaseType input, T p2, U p3) => action(input as SpecificType, p2, p3);
     }

     /// <summary>
     /// This class is meant to help when you have a list that is of any type, but a particular function that gets the
     /// weight for the particular list. Additionally, it allows you to specify a function that may get you a disparate
     /// return list or may give you a property from the objects in the list that is being iterated over. E.g., if you
     /// have a list of ability upgrade combos, you can return that list and how it weights or you can pass in a function
     /// that then gets the list of ability upgrade combinations and return that.
     /// Generics avoid casting.
     /// </summary>
     public static class TicketedItemHelper
    {
         /// <summary>
         /// The total tickets that can be allocated from the entire list of possible items all with their own weights.
         /// </summary>
         /// <param name="list">This will be the particular list of objects that we are opting to iterate over.</param>
         /// <param name="weightFunction">
         /// The method that gives us the weight of the object in the list. If using a RandomVariable, you would
         /// call Evaluate on it with WorldState in this method.
         /// </param>
         /// <returns>The sum of all weights.</returns>
         public static int DetermineMaxTickets<T>(IEnumerable<T> list, Func<T, int> weightFunction)
        {
            // Every weight is summed here, including zero and negative ones. PickTicketedItem
            // skips weights of zero or less, so both methods give the same range only when all
            // weights are positive.
            var totalWeight = 0;
            foreach (T index in list)
                totalWeight += weightFunction(index);
            return totalWeight;
        }

         /// <summary>
         /// This allows you to pass in a function to wrap the return object/property that would be passed into
         /// PickTicketedItem
         /// </summary>
         /// <param name="desiredTicket">This is the probability ticket you want to target.</param>
         /// <param name="list">List holding the objects you want to optionally return or pass to the returnFunction.</param>
         /// <param name="weightFunction">Function to determine the weight of the objects in the list. Items with a weight of 0 or less are skipped.</param>
         /// <param name="returnFunction">
         /// This function gets the value to return from the picked element of the list.
         /// </param>
         /// <param name="defaultValue">Just in case we don't hit a ticket we get a default.</param>
         /// <typeparam name="ListType">This is the list type we are ticketing against.</typeparam>
         /// <typeparam name="ReturnType">This is what we want to get out the list element.</typeparam>
         public static ReturnType PickTicketedItem<ListType, ReturnType>(
             int desiredTicket,
             IEnumerable<ListType> list,
             Func<ListType, int> weightFunction,
             Func<ListType, ReturnType> returnFunction,
             ReturnType defaultValue)
        {
            // Only items with a positive weight get a ticket range. Zero or negative weights never
            // take up tickets.
            List<(ListType, int)> listWithWeights = new List<(ListType, int)>();
            foreach (var index in list)
            {
                var weightValue = weightFunction(index);
                if (weightValue > 0)
                    listWithWeights.Add((index, weightValue));
            }

            // The ranges are half-open and laid out in list order. For example, weights 3, 0 and 5
            // map tickets 0 to 2 to the first item and 3 to 7 to the third. A ticket below 0 or at
            // or above 8 falls through to defaultValue.
            var current = 0;
            foreach (var (index, elem2) in listWithWeights)
            {
                var next = current + elem2;
                if (desiredTicket >= current && desiredTicket < next)
                    return returnFunction(index);

                current = next;
            }
            return defaultValue;
        }
    }

    /// <summary>
    /// This is just a convenience static class to determine the Villain Kill Rank and Progress To Next Rank.
    /// </summary>
    public static class VillainKillRankHelper
    {
        /// <summary>
        /// Based on the total kills, determine what the VillainKillRank is based on the VillainKillRankListData.
        /// This assumes that rank starts at 0 and anything less than the killsRequired goes to the next
        /// prior index, e.g., killsRequired for Silver is 40, VillanKillRank would be *Bronze* until
        /// totalKills = 40.
        /// </summary>
        public static int DetermineVillainKillRank(int totalKills, VillainKillRankListData villainKillRewardListData)
        {
            // The first entry's KillsRequiredFromPreviousRank is never counted here, because the
            // loop starts at index 1 and rank 0 needs no kills. With entries 0, 40 and 60, kills 0
            // to 39 give rank 0, kills 40 to 99 give rank 1, and 100 or more give rank 2.
            var totalKillsRequired = 0;
            for (var index = 1; index < villainKillRewardListData.VillainKillRankData.Count; index++)
            {
                VillainKillRankData villainKillRankData = villainKillRewardListData.VillainKillRankData[index];
                totalKillsRequired += villainKillRankData.KillsRequiredFromPreviousRank;

                if (totalKills < totalKillsRequired)
                    return index - 1;

            }

            // Kills at or past the last threshold return the last rank. An empty list returns -1.
            return villainKillRewardListData.VillainKillRankData.Count - 1;
        }

        /// <summary>
        /// Just determines how many more kills are needed to get the next rank. Returns -1 when the last rank
        /// has already been reached.
        /// </summary>
        public static int DetermineVillainKillsRequiredForNextRank(int totalKills, VillainKillRankListData villainKillRewardListData)
        {
            var totalKillsRequired = 0;

            // Unlike DetermineVillainKillRank, this loop includes the first entry's value in the
            // running total. The two methods agree on the thresholds only while that first value
            // is 0.
            foreach (VillainKillRankData villainKillRankData in villainKillRewardListData.VillainKillRankData)
            {
                totalKillsRequired += villainKillRankData.KillsRequiredFromPreviousRank;

                //check that we are looking at the data for the next rank
                if (totalKills < totalKillsRequired)
                {
                    // With entries 0, 40 and 60 and 55 kills, the total reaches 100 at the third
                    // entry, so 45 more kills are needed.
                    return totalKillsRequired - totalKills;
                }
            }

            return -1;
        }

        /// <summary>
        /// This will be a value between 0.0 and 1.0 that is the progress from the current rank towards the next rank.
        /// Once the last rank has been reached the result is 1.0.
        /// </summary>
        public static Fix DetermineNormalizedProgressNeededForNextRank(int totalKills, VillainKillRankListData villainKillRewardListData)
        {
            var totalKillsRequired = 0;
            // This uses the same running total as DetermineVillainKillsRequiredForNextRank,
            // including the first entry.
            foreach (VillainKillRankData villainKillRankData in villainKillRewardListData.VillainKillRankData)
            {
                totalKillsRequired += villainKillRankData.KillsRequiredFromPreviousRank;

                // This branch is only reached when this entry's KillsRequiredFromPreviousRank
                // raised the total above totalKills. The value is therefore positive, and the
                // ratio below never divides by zero.
                if (totalKills < totalKillsRequired)
                {
                    var killsRemaining = totalKillsRequired - totalKills;
                    // The result is kills made inside the current rank over kills that rank needs.
                    // With entries 0 and 40 and 10 kills, 30 remain, giving (40 - 30) / 40 = 0.25.
                    return Fix.Ratio(villainKillRankData.KillsRequiredFromPreviousRank - killsRemaining, villainKillRankData.KillsRequiredFromPreviousRank);
                }

            }

            return Fix.One;
        }
    }

    public static class WorldBoardHelper
    {
        /// <summary>
        /// Rotate an entity to face another entity. Validation such as what forward direction the sprite is facing is
        /// up to the caller.
        /// </summary>
        /// <param name="entityToRotate">The entity doing the rotating (typically we plan to rotate the enemy to face the player)</param>
        /// <param name="target">The target entity we are facing</param>
        /// <param name="worldBoardDB">The world state DB holding the positions</param>
        public static void RotateEntityToFaceEntity(EntityHandle entityToRotate, EntityHandle target, WorldBoardDB worldBoardDB)
        {
            var enemyPos = worldBoardDB.GetEntityPosition(entityToRotate);
            var targetPos = worldBoardDB.GetEntityPosition(target);
            // The direction runs from the rotating entity toward the target.
            var dirToTarget = (targetPos - enemyPos).Normalize();
            RotateEntityToFaceDirection(entityToRotate, dirToTarget, worldBoardDB);
        }

        public static void RotateEntityToFaceDirection(EntityHandle entity, FixVec2 direction, WorldBoardDB worldBoardDB)
        {
            // A zero vector has no direction. Returning here leaves the current rotation untouched
            // instead of passing Atan2 a zero X and Y.
            if (direction == FixVec2.Zero)
            {
                return;
            }
            // Y is negated and 90 is added to move the Atan2 angle into the board's rotation
            // convention. Changing either one changes the facing of every caller.
            var calcAngle = FixMath.Atan2(-direction.Y, direction.X) + 90;

            worldBoardDB.SetEntityRotation(entity, calcAngle);
        }

        public static void FaceEnemyUnitAtRandomPlayer(EntityHandle enemyEntityHandle, EntityHandle combatZoneEntityHandle, WorldEngine worldEngine, WorldState worldState, WorldStateChanges worldStateChanges)
        {
            var worldBoardDB = worldState.GetWorldBoardDB();

            FixVec2 playerPosition = WorldBoardHelper.GetRandomPlayerPositionInCombatZone(combatZoneEntityHandle, worldState);
            // This vector runs from the player toward the enemy, which is the orientation
            // FixMath.CombatZoneAngle is given here. When the zone has no friendly unit,
            // playerPosition is the zero vector, and the enemy is turned relative to that point.
            FixVec2 towardsPoint = worldBoardDB.GetEntityPosition(enemyEntityHandle) - playerPosition;

            worldBoardDB.SetEntityRotation(enemyEntityHandle, FixMath.CombatZoneAngle(towardsPoint));
            //tell the Cosmetic DB that the enemy unit's rotation has changed - so that ClientSyncCosmeticsFromChanges()
            //can perform any custom logic to sync Unity transform rotation.
            worldStateChanges.Add(WorldStateChangeRotateUnit.CreateInCombat(enemyEntityHandle, playerPosition), false);
        }

        /// <summary>
        ///  Picks a random friendly unit in the combat zone and returns its position, or zero if there is none.
        /// </summary>
        public static FixVec2 GetRandomPlayerPositionInCombatZone(EntityHandle combatZoneEntityHandle, WorldState worldState)
        {
            var worldBoardDB = worldState.GetWorldBoardDBRo();
            var combatDB = worldState.GetUnitCombatDBRo();
            // The pooled list is returned when playersInCombat is disposed at the end of this
            // method, so unitHandles must not be kept or returned past it.
            using var playersInCombat = GenericPools.GetList<EntityHandle>(out var unitHandles, combatDB.GetUnitsInCombatZone(combatZoneEntityHandle, Team.Friendly));
            if (unitHandles.Count > 0)
            {
                // The pick uses the world's RNG, so it follows the world state's random sequence
                // rather than an outside source.
                var randomIndex = worldState.GetRNG().Range(0, unitHandles.Count - 1);
                return worldBoardDB.GetEntityPosition(unitHandles[randomIndex]);
            }
            return FixVec2.Zero;
        }
    }
}
