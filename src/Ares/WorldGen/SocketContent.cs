/*
 * Data asset describing content that fills a socket: its plug, entities, nested sockets, required
 * conditions and prefab path.
 */
namespace LansaLix.Ares.WorldGen
{
    public class SocketContent : BaseData
    {
        public Plug plug;
        public WorldEntity[] entities;
        public Socket[] sockets;
        public CombatSocket[] combatSockets;
        public string minSizeConnectionDescriptor;
        public PlayerRecordCondition[] requiredPlayerRecordConditions;
        public string prefabPath;
    }
}
