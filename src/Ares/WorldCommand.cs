/*
 * Defines the abstract base for commands that change the world. Each subclass supplies Resolve,
 * which applies the command to the engine, the state and the asset library and records its effects
 * in a WorldStateChanges. Each subclass also reports its serialization type and whether a client
 * may send it. The virtual queries return neutral defaults, such as no forced player handle, no
 * cheat, not predicted, not scheduled and an Invalid id, so subclasses override only what differs.
 * ToFbCommand and FromFbCommand move a command into and out of a serialization union keyed by
 * GetFbType.
 */
using System;
using LansaLix.SharedDataLoader;

namespace LansaLix.Ares
{
	public abstract class WorldCommand : WorldCommand.IReadonly
	{
		public interface IReadonly
		{
		}

		/// <summary>
		/// Accepts every command by default; a client-sendable subclass can override this to reject
		/// input using read-only views of the engine and state.
		/// </summary>
		public virtual bool IsValidCommandFromClient(WorldEngine.IReadonly worldEngineRo, WorldState.IReadonly worldStateRo, AssetLibrary assetLibrary)
		{
			return true;
		}
		[WsNotCopiedAttribute]
		private EntityHandle playerInitiatedEntHandle = EntityHandle.InvalidEntity;

		public EntityHandle GetPlayerInitiatedEntHandle()
		{
			return this.playerInitiatedEntHandle;
		}

		public void SetPlayerInitiatedEntHandle(EntityHandle setPlayerInitiatedEntHandle)
		{
			this.playerInitiatedEntHandle = setPlayerInitiatedEntHandle;
		}

		public static readonly WorldCommandNone None = new WorldCommandNone();

		public virtual EntityHandle GetPlayerHandleCanOnlyBeSentByThisClient()
		{
			return EntityHandle.InvalidEntity;
		}

		public virtual bool IsCheatFromClient()
		{
			return false;
		}

		public virtual bool IsPredicted()
		{
			return false;
		}

		public virtual WorldCommandId GetWorldCommandId()
		{
			return WorldCommandId.Invalid;
		}

		/// <summary>
		/// Does nothing by default, so GetWorldCommandId keeps returning Invalid unless a subclass
		/// overrides both methods to store the id.
		/// </summary>
		public virtual void SetWorldCommandId(WorldCommandId setWorldCommandId)
		{
		}

		public virtual bool IsScheduled()
		{
			return false;
		}

		public static FbWorldCommandT ToFbCommand(WorldCommand command)
		{
			FbWorldCommandType fbWorldCommand = command.GetFbType();
			// NONE means the subclass reported no serializable type, so the union gets a null
			// Value and FromFbCommand later yields null for it.
			if(fbWorldCommand == FbWorldCommandType.NONE)
			{
				Log.Error(LogGroups.Engine, string.Format("WorldCommand.ToFbCommand: {0}.GetFbType() isn't returning its type", command.GetType()), LogOptions.None, null, null, 0);
			}
			return new FbWorldCommandT
			{
				Command = new FbWorldCommandTypeUnion
				{
					Type = fbWorldCommand,
					Value = ((fbWorldCommand != FbWorldCommandType.NONE) ? command : null)
				}
			};
		}

		public static WorldCommand FromFbCommand(FbWorldCommandT commandFb)
		{
			// The as-cast gives null when the union holds no value or a value that isn't a
			// WorldCommand.
			return commandFb.Command.Value as WorldCommand;
		}
		public override string ToString()
		{
			return GetType().Name;
		}

		public abstract void Resolve(WorldEngine worldEngine, WorldState worldState, AssetLibrary assetLibrary, WorldStateChanges worldStateChanges);
		
		public abstract FbWorldCommandType GetFbType();
		public abstract bool CanBeSentFromClient();
	}
}
