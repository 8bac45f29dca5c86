/*
 * Starts a cheat ability-unlock draft for one unit and holds the unit handle and the abilities to
 * draft. CoreUtilShared.ShallowCopyTo fills the list each instance creates from the given
 * sequence. The list is a public List, so holders can still change its contents even though the
 * property cannot be reassigned.
 */
namespace LansaLix.Ares {
    using System.Collections.Generic;
    using LansaLix.Ares.SharedSOs;
    
    using static LansaLix.LogGroups;
    
    public sealed class WorldStateChangeCheatAbilityUnlockForRunDraftStarted : WorldStateChange {
        public EntityHandle DraftingUnitHandle { get; private set; } = EntityHandle.InvalidEntity;
        public List<AbilityData> AbilitiesToDraft { get; private set; } = new List<AbilityData>();
        
        public WorldStateChangeCheatAbilityUnlockForRunDraftStarted( EntityHandle draftingUnitHandle, IEnumerable<AbilityData> abilitiesToDraft ) {
            Log.Assert( Gameplay, draftingUnitHandle.IsValid, "" );
            DraftingUnitHandle = draftingUnitHandle;
            CoreUtilShared.ShallowCopyTo( abilitiesToDraft, AbilitiesToDraft );
        }
    }
}
