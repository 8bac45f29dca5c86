/*
 * Pairs a locally predicted command frame with the server's authoritative result for the same
 * frame. A frame starts without server data. SetServerFrame attaches the server WorldStateFrame
 * and fills this object's own WorldStateChanges through CopyTo, rather than keeping the caller's
 * object. CreateMissingServerFrame builds a frame that already counts as having server data.
 */
using LansaLix.Ares.Networking;

namespace LansaLix.Ares
{
	public sealed class PredictedCommandFrame : PredictedCommandFrame.IReadonly
	{
		public PredictedCommandFrame( CommandFrame setCommandFrameRo )
		{
			commandFrame = setCommandFrameRo;

		}

		public static PredictedCommandFrame CreateMissingServerFrame( int forFrame )
		{
			return new PredictedCommandFrame( CommandFrame.CreateMissingCommandFrame( forFrame ) )
			{
				isMissingServerFrame = true
			};
		}

		// READONLY
		// READONLY
		// READONLY
		// READONLY
		// READONLY
		public interface IReadonly
		{
			int GetFrame();
			CommandFrame.IReadonly GetCommandFrameRo();
			WorldStateChanges.IReadonly GetLatestWorldStateChangesRo();
			bool HasServerFrame();
		}

		public int GetFrame() { return commandFrame.GetFrame(); }

		public CommandFrame GetCommandFrame() { return commandFrame; }

		public CommandFrame.IReadonly GetCommandFrameRo() { return commandFrame; }

		public WorldStateChanges GetLatestWorldStateChanges() { // not RO because will want to remove  these over time to save memory
			
			return worldStateChangesLatest; 
		}
		public WorldStateChanges.IReadonly GetLatestWorldStateChangesRo() { return worldStateChangesLatest; }
		
		/// <summary>
		/// Passing a null frame to SetServerFrame leaves this false, unless the frame was created
		/// as missing.
		/// </summary>
		public bool HasServerFrame() { return worldStateFrameFromServer != null || isMissingServerFrame; }

		public void SetServerFrame( WorldStateFrame.IReadonly setWorldStateFrameFromServer, WorldStateChanges setWorldStateChanges )
		{
			// The server result is expected once per frame, and this assert flags a second call.
			Log.Assert( LogGroups.Networking, !HasServerFrame() );
			worldStateFrameFromServer = setWorldStateFrameFromServer;
			setWorldStateChanges.CopyTo( worldStateChangesLatest );
		}

		CommandFrame commandFrame;
		WorldStateFrame.IReadonly worldStateFrameFromServer;
		WorldStateChanges worldStateChangesLatest = new WorldStateChanges();
		bool isMissingServerFrame;
	}
}
