/*
 * Holds one player's save bookkeeping: ids, the latest save hashes (which also supply the unit's
 * entity handle), a countdown deciding when a save is due, and a set of debug save flags combined
 * as a bitmask. Callers refresh the timer with UpdateTimeToSave and poll IsTimeToSave.
 */
using LansaLix.ReplaySystem;

namespace LansaLix.Ares.Networking {
    public sealed class PlayerSaveEntry {
        public string PlayerId { get; private set; }
        public string CharacterId { get; private set; }
        /// <summary>
        /// Derived on each read from SaveHashes, so replacing the hashes would change it;
        /// SetSaveHashes guards against that.
        /// </summary>
        public EntityHandle UnitEntHandle => this.SaveHashes.GetPlayerEntHandle();
        public PlayerSaveHashes SaveHashes { get; private set; }
        public bool LoggedErrorForDebugSaveFlagCheck { get; set; } = false;

        private readonly int SaveDelaySeconds = 10;

        public SaveComponent DebugSaveFlags { get; private set; } = SaveComponentHelper.saveComponentsNone;
        
        private SimpleSecsExpirationTimer TimeToSaveTimer { get; } = new(
            false,
            ReplayEntryType.TimeToSaveTimerIsExpired,
            ReplayEntryType.TimeToSaveTimerStopTime
        );

        public PlayerSaveEntry(string playerId, string characterId, PlayerSaveHashes initialSaveHashes) {
            this.PlayerId = playerId;
            this.CharacterId = characterId;
            
            this.SaveHashes = initialSaveHashes;
        }
        
        public void SetSaveHashes(PlayerSaveHashes saveHashesNew) {
            // Hashes for a different entity are logged and ignored, keeping the previous hashes.
            if (saveHashesNew.GetPlayerEntHandle() != this.UnitEntHandle) {
                Log.Error(
                    LogGroups.Networking,
                    $"Setting save hashes for the wrong entity handle: old {this.UnitEntHandle}, new {saveHashesNew.GetPlayerEntHandle()}"
                );
                return;
            }
            
            this.SaveHashes = saveHashesNew;
        }

        public bool IsTimeToSave() => this.TimeToSaveTimer.IsExpired();

        public void UpdateTimeToSave() {
            // When ShouldSaveImmediately is true, the timer is marked expired right away;
            // otherwise it restarts with SaveDelaySeconds, ten seconds.
            if (PlayerSaveEntry.ShouldSaveImmediately()) {
                this.TimeToSaveTimer.SetExpired();
                return;
            }

            this.TimeToSaveTimer.Restart(this.SaveDelaySeconds);
        }

        public void Clear() => this.TimeToSaveTimer.Clear();
        
        private static bool ShouldSaveImmediately() {
            return true;
        }

        /// <summary>
        /// Flags combine with OR and are removed with AND NOT, so adding A then B and clearing A
        /// leaves only B.
        /// </summary>
        public void AddDebugSaveFlag(SaveComponent component) => DebugSaveFlags |= component;
        public void ClearDebugSaveFlag(SaveComponent component) => DebugSaveFlags &= ~component;
        public void ClearAllDebugSaveFlags() => DebugSaveFlags = SaveComponentHelper.saveComponentsNone;
    }
}
