/*
 * Resolves a daily challenge's guid lists into loaded asset data once, in the constructor, and
 * exposes the results read-only; nothing changes after construction. The villain starts from the
 * current run configuration and is replaced only when the challenge's villain guid loads. Guids
 * that fail to load are dropped, so each list can be shorter than its guid list while keeping its
 * order. The scoring flag comes from the party's history, and the XP-boost flag is delegated to
 * DailyChallengeHelper.
 */
using System.Collections.Generic;
using LansaLix.Ares.Networking;
using LansaLix.Ares.SharedSOs;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{

    public sealed class ActiveDailyChallengeWrapper
    {
        private readonly List<StageMutatorData> stageMutators = new();
        private readonly List<StageBookData> stageBooks = new();
        private readonly List<CharacterClassData> characterClasses = new();
        private readonly List<TrinketData> trinkets = new();

        private readonly VillainData villainData;
        private readonly bool challengeWillBeScored;
        private readonly bool challengeWillGiveXpBoost;

        public VillainData VillainData => villainData;
        public IReadOnlyList<StageMutatorData> StageMutators => stageMutators;
        public IReadOnlyList<StageBookData> StageBooks => stageBooks;
        public IReadOnlyList<CharacterClassData> CharacterClasses => characterClasses;
        public IReadOnlyList<TrinketData> Trinkets => trinkets;
        public bool ChallengeWillBeScored => challengeWillBeScored;
        public bool ChallengeWillGiveXpBoost => challengeWillGiveXpBoost;

        public ActiveDailyChallengeWrapper(EntityHandle playerHandle, ActiveDailyChallenge.IReadonly dailyChallenge,
                                           WorldState.IReadonly worldStateRo, PartySystem.State.IReadonly partySystemStateRo, AssetLibrary assetLibrary)
        {
            var normalRunConfigurationData = WorldGenerationHelper.CurrentRunConfigurationData(worldStateRo.GetWorldGenerationDBRo(),
                                                                                               assetLibrary.GetOrLoadGlobalGameData());
            // Fallback villain: whatever GetValueOrDefault yields for 0 on the run configuration's
            // available villains. It is used when the challenge's own villain guid does not load
            // below.
            villainData = normalRunConfigurationData.AvailableVillains.GetValueOrDefault(0);
            var dailyChallengeVillainGuid = dailyChallenge.GetVillainGuid();
            
            if (assetLibrary.TryGetData(dailyChallengeVillainGuid, out VillainData dailyChallengeVillainData))
            {
                villainData = dailyChallengeVillainData;
            }
            
            var stageBookGuids = dailyChallenge.GetStageBookGuids();
            foreach (var stageBookData in stageBookGuids)
            {
                if (assetLibrary.TryGetData(stageBookData, out StageBookData stageBookOverrideData))
                {
                    stageBooks.Add(stageBookOverrideData);
                }
            }

            var stageMutatorGuids = dailyChallenge.GetStageMutatorGuids();
            foreach (var mutatorGuid in stageMutatorGuids)
            {
                if (assetLibrary.TryGetData(mutatorGuid, out StageMutatorData stageMutatorData))
                {
                    stageMutators.Add(stageMutatorData);
                }
            }

            var characterClassGuids = dailyChallenge.GetCharacterClassGuids();
            foreach (var characterClassGuid in characterClassGuids)
            {
                if (assetLibrary.TryGetData(characterClassGuid, out CharacterClassData characterClassData))
                {
                    characterClasses.Add(characterClassData);
                }
            }

            var trinketGuids = dailyChallenge.GetTrinketGuids();
            foreach (var trinketGuid in trinketGuids)
            {
                // Trinkets pass three checks in order: a null or empty guid is skipped before any
                // lookup, the guid must load as TrinketData, and data flagged IsWorkInProgress is
                // left out even when it loads.
                if (!string.IsNullOrEmpty(trinketGuid) 
                    && assetLibrary.TryGetData(trinketGuid, out TrinketData trinketData) 
                    && !trinketData.IsWorkInProgress)
                {
                    trinkets.Add(trinketData);
                }
            }
            
            // Starts true, and any party member who already submitted a score or already played
            // turns it false. The loop does not stop early, but once false the flag cannot return
            // to true, so the result is the same.
            challengeWillBeScored = true;
            foreach (var partyMember in partySystemStateRo.Members)
            {
                if (partyMember.hasPreviouslySubmittedDailyChallengeScore || partyMember.hasPreviouslyPlayedDailyChallenge)
                {
                    challengeWillBeScored = false;
                }
            }
            
            // The helper's out value is discarded; only its boolean result is kept.
            challengeWillGiveXpBoost = DailyChallengeHelper.ShouldDailyChallengeGiveXpBoost(playerHandle, dailyChallenge,
                                                                                            worldStateRo, out _);
        }
    }
}
