/*
 * Defines an event carrying three entity handles: one for a party join-run interactable, and one
 * each for the unranked and the ranked map table interactables. Create asserts that each handle is
 * valid, then fetches an instance and assigns all three. EventPartyRunUnavailable has exactly the
 * same shape and checks.
 */
using LansaLix.Ares;

namespace LansaLix.EcsEventSystem
{
    public class EventPartyRunAvailable : Event<EventPartyRunAvailable>
    {
        /// <summary>
        /// Unlike the handle properties in several other events here, these three have no
        /// InvalidEntity initializer, so they hold EntityHandle's default value until Create
        /// assigns them.
        /// </summary>
        public EntityHandle PartyJoinRunInteractableEntityHandle { get; private set; }
        public EntityHandle UnrankedMapTableInteractableEntityHandle { get; private set; }
        public EntityHandle RankedMapTableInteractableEntityHandle { get; private set; }

        public static EventPartyRunAvailable Create(EntityHandle setPartyJoinRunInteractableEntityHandle, EntityHandle setUnrankedMapTableInteractableEntityHandle, 
            EntityHandle setRankedMapTableInteractableEntityHandle)
        {
            Log.Assert(LogGroups.Gameplay, setPartyJoinRunInteractableEntityHandle.IsValid, "Expected setPartyJoinRunInteractableEntityHandle to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyRunAvailable.cs", 16);
            Log.Assert(LogGroups.Gameplay, setUnrankedMapTableInteractableEntityHandle.IsValid, "Expected setMapTableInteractableEntityHandle to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyRunAvailable.cs", 17);
            Log.Assert(LogGroups.Gameplay, setRankedMapTableInteractableEntityHandle.IsValid, "Expected setRankedMapTableInteractableEntityHandle to be valid", LogOptions.None, "Create", "C:\\jenkins\\workspace\\LansaLix_artemis_production\\ArtemisClientUnity\\Assets\\Scripts\\Game\\Events\\Party\\EventPartyRunAvailable.cs", 18);

            // The instance is fetched only after all three asserts. The assignments follow
            // parameter order, and all three parameters share one type, so swapping the unranked
            // and ranked arguments at a call site would swap these properties without any error.
            var evt = Event.GetFromPool<EventPartyRunAvailable>();
            evt.PartyJoinRunInteractableEntityHandle = setPartyJoinRunInteractableEntityHandle;
            evt.UnrankedMapTableInteractableEntityHandle = setUnrankedMapTableInteractableEntityHandle;
            evt.RankedMapTableInteractableEntityHandle = setRankedMapTableInteractableEntityHandle;
            return evt;
        }
    }
}
