/*
 * Adapts a Unity Input System InputEventTrace to the replay entry interface, reading and writing
 * its events through the underlying stream of the replay's BinaryWriter and BinaryReader.
 */
using System.IO;
using LansaLix.ReplaySystem;
using UnityEngine.InputSystem.LowLevel;

namespace LansaLix
{
	public sealed class InputEventTraceWrapper : IReplayEntry
	{
		public InputEventTrace trace { get; }

		public InputEventTrace.ReplayController replayController { get; }

		public InputEventTraceWrapper(InputEventTrace trace, InputEventTrace.ReplayController replayController)
		{
			this.trace = trace;
			this.replayController = replayController;
		}

		public void WriteToReplay(BinaryWriter writer)
		{
			trace.WriteTo(writer.BaseStream);
		}

		public void ReadFromReplay(BinaryReader reader)
		{
			// Clearing first leaves the trace holding only the events read from the replay.
			trace.ClearEvents();
			trace.ReadFrom(reader.BaseStream);
		}
	}
}
