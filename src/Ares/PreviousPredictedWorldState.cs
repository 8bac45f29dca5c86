/*
 * Keeps a snapshot of one local player's board position from a WorldState, exposed through a
 * read-only interface. Set first resets the handle, so if the player is not on the board,
 * GetHasEntity afterwards returns false for every handle.
 */
using FixedPointy;
namespace LansaLix.Ares
{
	public sealed class PreviousPredictedWorldState : PreviousPredictedWorldState.IReadonly
	{
		// READONLY
		// READONLY
		// READONLY
		// READONLY
		// READONLY
		public interface IReadonly
		{
			bool GetHasEntity( EntityHandle playerHandle );
			FixVec2 GetEntityPosition( EntityHandle playerHandle );
		}
		public bool GetHasEntity( EntityHandle playerHandle ) { return playerHandle.IsValid && localPlayerHandle == playerHandle; }
		/// <summary>
		/// The position is only meaningful when GetHasEntity is true; otherwise this asserts and
		/// returns the last stored value.
		/// </summary>
		public FixVec2 GetEntityPosition( EntityHandle playerHandle ) { Log.Assert( LogGroups.Networking, GetHasEntity( playerHandle ) ); return position; }

		public void Set( WorldState worldState, EntityHandle setLocalPlayerHandle )
		{
			WorldBoardDB.IReadonly worldBoardDbRo = worldState.GetWorldBoardDBRo();

			localPlayerHandle = EntityHandle.InvalidEntity;
			if ( worldBoardDbRo.GetHasEntity( setLocalPlayerHandle ) )
			{
				localPlayerHandle = setLocalPlayerHandle;
				position = worldBoardDbRo.GetEntityPosition( setLocalPlayerHandle );
			}
		}

		EntityHandle localPlayerHandle = EntityHandle.InvalidEntity;
		FixVec2 position;
	}
}
