using System;

namespace LansaLix.Ares
{
	/// <summary>
	/// Identifies a world state change by the world command that produced it and by how many
	/// changes of the same type that command had produced before it (IthCreated, from 0). Client
	/// and server create changes in the same order, so a predicted change and the real one carry
	/// equal ids. The description and the creating source line are kept for logs only and take no
	/// part in equality.
	/// </summary>
	public struct WorldStateChangeId : IEquatable<WorldStateChangeId>
	{
		static readonly WorldStateChangeId invalidId = new WorldStateChangeId(WorldCommandId.Invalid, -1, string.Empty, string.Empty, -1);

		public static WorldStateChangeId Invalid { get { return invalidId; } }

		WorldCommandId worldCommandId;
		int ithCreated;
		string desc;
		string sourceFile;
		int lineNumber;

		WorldStateChangeId(WorldCommandId setWorldCommandId, int setIthCreated, string setDesc, string setSourceFile, int setLineNumber)
		{
			worldCommandId = setWorldCommandId;
			ithCreated = setIthCreated;
			desc = setDesc;
			sourceFile = setSourceFile;
			lineNumber = setLineNumber;
		}

		/// <summary>
		/// An invalid command id or a negative ith gives an id that is not valid.
		/// </summary>
		public static WorldStateChangeId CreateAtLine(WorldCommandId setWorldCommandId, int setIthCreated, string setDesc, string setSourceFile, int setLineNumber)
		{
			return new WorldStateChangeId(setWorldCommandId, setIthCreated, setDesc, setSourceFile, setLineNumber);
		}

		public WorldCommandId WorldCommandId { get { return worldCommandId; } }
		public int IthCreated { get { return ithCreated; } }
		public bool IsValid { get { return worldCommandId.IsValid && ithCreated >= 0; } }

		public override bool Equals(object obj)
		{
			if (obj is WorldStateChangeId id)
			{
				return Equals(id);
			}
			return false;
		}

		public bool Equals(WorldStateChangeId other)
		{
			return worldCommandId == other.worldCommandId && ithCreated == other.ithCreated;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(worldCommandId, ithCreated);
		}

		public static bool operator ==(WorldStateChangeId left, WorldStateChangeId right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(WorldStateChangeId left, WorldStateChangeId right)
		{
			return !(left == right);
		}

		public override string ToString()
		{
			// Reads like "(EntityHandle:3)-120-0#1 desc (WorldEngine.cs:558)".
			return $"{worldCommandId}#{ithCreated} {desc} ({System.IO.Path.GetFileName(sourceFile ?? string.Empty)}:{lineNumber})";
		}
	}
}
