/*
 * Tracks each player's friendship with NPCs in the world state's friendship store. Added points
 * turn into levels one at a time while the balance covers the current level's cost, and each
 * level-up can fire a player record and adds change records. Each level-up subtracts its cost, so
 * leftover points carry into the next level, and once the NPC's max level is reached the balance
 * is reset to zero. Loading writes stored values directly, with no level checks and no change
 * records. Calls with an NPC id not found in the asset library do nothing.
 */
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public static class FriendshipHelper
	{
		public static void AddFriendshipPoints(EntityHandle playerHandle, string npcGuid, int friendshipPoints, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			FriendshipDB friendshipDb = worldState.GetFriendshipDB();
			// An unknown NPC id exits before any points are stored or any change is recorded.
			if (!assetLibrary.TryGetData(npcGuid, out NpcData npcData))
			{
				return;
			}
			
			int currentFriendshipPoints = friendshipDb.GetFriendshipPoints(playerHandle, npcGuid);
			friendshipDb.SetFriendshipPoints(playerHandle, npcGuid, currentFriendshipPoints + friendshipPoints);
			// This change record carries the amount just added, while the records inside the
			// level-up loop carry the remaining balance.
			worldStateChanges.Add(new WorldStateChangeFriendshipPointsChanged(playerHandle, npcGuid, friendshipPoints));
			
			CheckForLevelUp(playerHandle, npcData, worldEngine, worldState, assetLibrary, worldStateChanges);
		}
		
		public static void LoadFriendship(EntityHandle playerHandle, string npcGuid, int friendshipPoints, int friendshipLevel, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary)
		{
			FriendshipDB friendshipDb = worldState.GetFriendshipDB();
			if (!assetLibrary.TryGetData(npcGuid, out NpcData npcData))
			{
				return;
			}
			
			// Points and level are written as given, even when the points already cover the next
			// level's cost.
			friendshipDb.SetFriendshipPoints(playerHandle, npcGuid, friendshipPoints);
			friendshipDb.SetFriendshipLevel(playerHandle, npcGuid, friendshipLevel);
		}
		
		private static void CheckForLevelUp(EntityHandle playerHandle, NpcData npcData, WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges)
		{
			FriendshipDB friendshipDb = worldState.GetFriendshipDB();
			
			int currentFriendshipPoints = friendshipDb.GetFriendshipPoints(playerHandle, npcData.Guid);
			int currentFriendshipLevel = friendshipDb.GetFriendshipLevel(playerHandle, npcData.Guid);
			// Example: level 0 costs 100, level 1 costs 200, and 150 points are held. One pass
			// leaves level 1 with 50 points, then 50 < 200 ends the loop.
			while (CanLevelUp(playerHandle, npcData, currentFriendshipLevel, currentFriendshipPoints, out int levelUpFriendshipPoints))
			{
				// The record is chosen by the level being completed, which is read before the
				// increment below.
				PlayerRecordVariableData playerRecordData = npcData.GetPlayerRecordToFireOnLevelUp(currentFriendshipLevel);
				
				// Don't start using friendship points until after we determine if we will fire player record event
				currentFriendshipPoints -= levelUpFriendshipPoints;
				currentFriendshipLevel++;
				friendshipDb.SetFriendshipPoints(playerHandle, npcData.Guid, currentFriendshipPoints);
				friendshipDb.SetFriendshipLevel(playerHandle, npcData.Guid, currentFriendshipLevel);

				if (playerRecordData != null)
				{
					PlayerRecordHelper.UpdatePlayerRecord(playerHandle, playerRecordData.Guid, worldEngine, worldState, assetLibrary, worldStateChanges);
				}

				worldStateChanges.Add(new WorldStateChangeFriendshipLevelIncreased(playerHandle, npcData.Guid, currentFriendshipLevel));
				worldStateChanges.Add(new WorldStateChangeFriendshipPointsChanged(playerHandle, npcData.Guid, currentFriendshipPoints));
			}

			// Reset points if they cant level up anymore
			if (!CanGainFriendshipPoints(npcData, currentFriendshipLevel))
			{
				// The reset is written to the store without adding a change record.
				currentFriendshipPoints = 0;
				friendshipDb.SetFriendshipPoints(playerHandle, npcData.Guid, currentFriendshipPoints);
			}
		}
		
		private static bool CanLevelUp(EntityHandle playerHandle, NpcData npcData, int currentFriendshipLevel, int currentFriendshipPoints, out int friendshipPointsRequiredToComplete)
		{
			// We've completed this entirely
			if (IsMaxFriendshipLevel(npcData, currentFriendshipLevel))
			{
				friendshipPointsRequiredToComplete = 0;
				return false;
			}
			
			// A level whose cost is zero blocks further level-ups instead of being granted for
			// free.
			friendshipPointsRequiredToComplete = npcData.GetFriendshipPointsRequiredToCompleteLevel(currentFriendshipLevel);
			
			// No friendship data for this level
			if (friendshipPointsRequiredToComplete == 0)
			{
				return false;
			}
			
			return currentFriendshipPoints >= friendshipPointsRequiredToComplete;
		}
		
		/// <summary>
		/// The exact negation of IsMaxFriendshipLevel; both compare the level against the NPC's max
		/// level count.
		/// </summary>
		private static bool CanGainFriendshipPoints(NpcData npcData, int currentFriendshipLevel)
		{
			int maxLevelCount = npcData.GetMaxLevel();
			
			return currentFriendshipLevel < maxLevelCount;
		}
		
		private static bool IsMaxFriendshipLevel(NpcData npcData, int currentFriendshipLevel)
		{
			int maxLevelCount = npcData.GetMaxLevel();
			return currentFriendshipLevel >= maxLevelCount;
		}
	}
}
