/*
 * Debug event applying a status effect, named by its data guid, with a stack count to an entity
 * id. Create asserts that the guid is non-empty and fills a pooled instance, which is read through
 * the getters.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCheatStatus : Event<EventCheatStatus>
    {
        private string statusDataGuid   = "";
        private int stackCount          = 0;
        private int entityId            = 0;

        public string GetStatusDataGuid()
        {
            return statusDataGuid;
        }

        public int GetStackCount()
        {
            return stackCount;
        }
        
        public int GetEntityId()
        {
            return entityId;
        }

        /// <summary>
        /// entityId defaults to 0 when omitted. stackCount is not range-checked, and a guid made
        /// only of whitespace passes because the assert uses IsNullOrEmpty.
        /// </summary>
        public static EventCheatStatus Create(string statusDataGuid, int stackCount, int entityId = 0)
        {
            Log.Assert(LogGroups.Gameplay, !string.IsNullOrEmpty(statusDataGuid), "Expected a StatusEffectData Guid");
            EventCheatStatus ev = GetFromPool<EventCheatStatus>();
            ev.statusDataGuid   = statusDataGuid;
            ev.stackCount       = stackCount;
            ev.entityId         = entityId;
            return ev;
        }
        
        public override string ToString()
        {
            // Leaves entityId out of the printed form.
            return $"{TypeName}-{statusDataGuid}-{stackCount}";
        }
    }
}
