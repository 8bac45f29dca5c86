/*
 * Defines an event carrying three entity handles: one for a party join-run interactable, and one
 * each for the unranked and the ranked map table interactables. Create asserts that each handle is
 * valid, then fetches an instance and assigns all three. It mirrors EventPartyRunAvailable field
 * for field.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public class EventPartyRunUnavailable : Event<EventPartyRunUnavailable>
    {
        /// <summary>
        /// These properties have no InvalidEntity initializer, so until Create runs they hold
        /// EntityHandle's default value; their private setters leave Create as the only place that
        /// assigns them.
        /// </summary>
        public EntityHandle PartyJoinRunInteractableEntityHandle { get; private set; }
        public EntityHandle UnrankedMapTableInteractableEntityHandle { get; private set; }
        public EntityHandle RankedMapTableInteractableEntityHandle { get; private set; }

        public static EventPartyRunUnavailable Create(EntityHandle setPartyJoinRunInteractableEntityHandle, EntityHandle setUnrankedMapTableInteractableEntityHandle, 
            EntityHandle setRankedMapTableInteractableEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPartyJoinRunInteractableEntityHandle.IsValid, "Expected setPartyJoinRunInteractableEntityHandle to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyRunUnavailable.cs", 16);
            Log.Assert(LogGroups.Gameplay, setUnrankedMapTableInteractableEntityHandle.IsValid, "Expected setUnrankedMapTableInteractableEntityHandle to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyRunUnavailable.cs", 17);
            Log.Assert(LogGroups.Gameplay, setRankedMapTableInteractableEntityHandle.IsValid, "Expected setRankedMapTableInteractableEntityHandle to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyRunUnavailable.cs", 18);

            // The instance is fetched only after all three asserts. The three same-typed
            // parameters are assigned in order, so swapping the unranked and ranked arguments at a
            // call site would swap these properties without any error.
            var evt = Event.GetFromPool<EventPartyRunUnavailable>();
            evt.PartyJoinRunInteractableEntityHandle = setPartyJoinRunInteractableEntityHandle;
            evt.UnrankedMapTableInteractableEntityHandle = setUnrankedMapTableInteractableEntityHandle;
            evt.RankedMapTableInteractableEntityHandle = setRankedMapTableInteractableEntityHandle;
            return evt;
        }
    }
}
