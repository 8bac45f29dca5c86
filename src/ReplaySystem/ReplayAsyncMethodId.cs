/*
 * Identifies an async method instance in a replay by its type and instance number. It writes them
 * as one type byte and then a four-byte integer, and reads them back in that order. Equality,
 * hashing and the operators all use both fields.
 */
using System;
using System.IO;

namespace LansaLix.ReplaySystem
{
	public struct ReplayAsyncMethodId : IReplayEntry, IEquatable<ReplayAsyncMethodId>
	{
		public const int InvalidInstId = 0;

		/// <summary>
		/// Invalid has InstId 0 (InvalidInstId), but equality also checks Type, so an id of another
		/// type with InstId 0 is not equal to Invalid.
		/// </summary>
		public static readonly ReplayAsyncMethodId Invalid = new ReplayAsyncMethodId(ReplayAsyncMethodType.Await, 0);

		public ReplayAsyncMethodType Type { get; private set; }

		public int InstId { get; private set; }

		public ReplayAsyncMethodId(ReplayAsyncMethodType type, int instId)
		{
			this.Type = type;
			this.InstId = instId;
		}

		public void WriteToReplay(BinaryWriter writer)
		{
			// The cast keeps only the low byte of the enum value, matching the single byte that
			// ReadFromReplay reads.
			writer.Write((byte)this.Type);
			writer.Write(this.InstId);
		}

		public void ReadFromReplay(BinaryReader reader)
		{
			this.Type = (ReplayAsyncMethodType)reader.ReadByte();
			this.InstId = reader.ReadInt32();
		}

		public override bool Equals(object obj)
		{
			if (obj is ReplayAsyncMethodId)
			{
				ReplayAsyncMethodId other = (ReplayAsyncMethodId)obj;
				return this.Equals(other);
			}
			return false;
		}

		public bool Equals(ReplayAsyncMethodId other)
		{
			return this.Type == other.Type && this.InstId == other.InstId;
		}

		public override int GetHashCode()
		{
			int hash = 643528721;
			// The hash uses the same two fields that Equals compares, so equal ids hash alike.
			hash = hash * -1521134295 + ConsistentHash.GetHash((int)this.Type);
			return hash * -1521134295 + ConsistentHash.GetHash(this.InstId);
		}

		public static bool operator ==(ReplayAsyncMethodId left, ReplayAsyncMethodId right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(ReplayAsyncMethodId left, ReplayAsyncMethodId right)
		{
			return !left.Equals(right);
		}

		public override string ToString()
		{
			return string.Format("{0}-{1}", this.Type, this.InstId);
		}
	}
}
