/*
 * Content that can fill a socket: a plug, entities, nested sockets and combat sockets, a
 * minimum-size descriptor, unlock conditions and a prefab path.
 */
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares.SharedSOs.WorldGen
{
	[LocalizeGenerateDataKeys]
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
