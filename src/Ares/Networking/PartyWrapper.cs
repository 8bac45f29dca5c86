/*
 * Models a party and its members, and lets each feed its fields into a VerifyHash and return the
 * resulting hash value. PartyWrapper advances the hash over its own fields and passes its members
 * array to AdvanceList. PartyMember implements the same interface with its own GetVerifyHash.
 * PartyMemberHelper adds two lookups on members: by entity handle, resolved through a read-only
 * UnitCombatDB view, or by player id ignoring case.
 */
using System;

namespace LansaLix.Ares.Networking {
    [Serializable]
    public sealed class PartyMember : IVerifyHash {
        public string playerId = string.Empty;
        public string characterId = string.Empty;
        public string characterDisplayName = string.Empty;

        public bool isLeader;

        public int rankedModeDifficultyLevel;
        public bool hasPreviouslySubmittedDailyChallengeScore;
        public bool hasPreviouslyPlayedDailyChallenge;

        /// <summary>
        /// isLeader is fed first, ahead of the declared field order. What hash.hash holds
        /// afterwards follows from exactly these calls, so moving, adding or removing any of them
        /// can change the returned value for the same data.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash) {
            hash.Advance(isLeader, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 20);
            hash.Advance(playerId, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 21);
            hash.Advance(characterId, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 22);
            hash.Advance(characterDisplayName, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 23);
            hash.Advance(rankedModeDifficultyLevel, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 24);
            hash.Advance(hasPreviouslySubmittedDailyChallengeScore, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 25);
            hash.Advance(hasPreviouslyPlayedDailyChallenge, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 26);
            // The returned value is hash.hash as left by the calls above.
            return hash.hash;
        }

        /// <summary>
        /// Produces, for example, "Player: p1 - Character: c1 - Character Name:Ann", with no space
        /// after the last colon. isLeader and the challenge fields are left out.
        /// </summary>
        public override string ToString() {
            return "Player: " + playerId + " - Character: " + characterId + " - Character Name:" + characterDisplayName;

        }
    }

    public sealed class PartyListWrapper {
        public PartyWrapper[] parties = new PartyWrapper[0];
    }

    [Serializable]
    public sealed class PartyWrapper : IVerifyHash {
        public enum PartyState {
            None,
            RunPending,
            RunActive,
            HubPending,
            HubActive
        }

        public string partyId = string.Empty;
        public string name = string.Empty;
        public string activeRunGameSessionId = string.Empty;
        public string activeHubGameSessionId = string.Empty;
        public string activeHubGameSessionRegion = string.Empty;
        public string state = string.Empty;
        public PartyMember[] members = new PartyMember[0];
        public bool shouldSkipChangePartyGameSessionPlacement;
        /// <summary>
        /// The override defaults to -1, not 0, so a party that is never assigned one hashes with
        /// -1.
        /// </summary>
        public int rankedModeDifficultyLevelOverride = -1;
        public string optionalChallengeRunDataGuid = string.Empty;

        public int maxSize;

        /// <summary>
        /// partyId comes first, and the fields then follow the declared order. Members are handled
        /// as one list call between state and the placement flag, so reordering these calls can
        /// change the result.
        /// </summary>
        public int GetVerifyHash(VerifyHash hash) {
            hash.Advance(partyId, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 67);
            hash.Advance(name, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 68);
            hash.Advance(activeRunGameSessionId, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 69);
            hash.Advance(activeHubGameSessionId, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 70);
            hash.Advance(activeHubGameSessionRegion, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 71);
            hash.Advance(state, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 72);
            hash.AdvanceList(members, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 73);
            hash.Advance(shouldSkipChangePartyGameSessionPlacement, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 74);
            hash.Advance(rankedModeDifficultyLevelOverride, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 75);
            hash.Advance(optionalChallengeRunDataGuid, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 76);
            hash.Advance(maxSize, nameof(GetVerifyHash), "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Networking\\Shared\\HttpRequester\\Requests\\PartyWrapper.cs", 77);

            return hash.hash;
        }
    }

    public static class PartyMemberHelper {
        /// <summary>
        /// Returns true when Find returns a member. With a null array, the foreach in Find throws.
        /// </summary>
        public static bool Contains(this PartyMember[] array, EntityHandle handle, UnitCombatDB.IReadonly unitCombatDbRo) {
            return array.Find(handle, unitCombatDbRo) != null;
        }

        /// <summary>
        /// Scans the members in order. For each one, it asks the read-only combat database for the
        /// handle matching that member's player id and character id, compares it with the given
        /// handle using ==, and returns the first match or null. For example, with members [A, B]
        /// where only B's ids map to the handle, it returns B after two lookups.
        /// </summary>
        public static PartyMember Find(this PartyMember[] array, EntityHandle handle, UnitCombatDB.IReadonly unitCombatDbRo) {
            foreach (PartyMember partyMember in array) {
                if (unitCombatDbRo.GetEntityHandleByPlayerIdCharacterId(partyMember.playerId, partyMember.characterId) == handle) {
                    return partyMember;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the array overloads, a null party returns false instead of throwing. Player ids
        /// match ordinally and ignore case, so "ABC" finds "abc".
        /// </summary>
        public static bool Contains(this PartyWrapper partyWrapper, string playerIdToFind) {
            if (partyWrapper != null) {
                foreach (PartyMember member in partyWrapper.members) {
                    if (member.playerId.Equals(playerIdToFind, StringComparison.OrdinalIgnoreCase)) {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
