/*
 * Stores a 128-bit identifier as four serialized unsigned words, built either from the words
 * directly or by parsing a hex string. It converts back to 32 lowercase hex digits for
 * round-tripping, or to spaced uppercase hex for display. Equality and hashing compare all four
 * words, so handles work as dictionary keys, and an all-zero handle counts as invalid.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares
{
	[Serializable]
	public struct Guid128Handle : IEquatable<Guid128Handle>
	{
		public static readonly Guid128Handle Invalid = new Guid128Handle(0u, 0u, 0u, 0u);

		private static readonly string None = "None";

		[SerializeField]
		[HideInInspector]
		private uint value0;

		[SerializeField]
		[HideInInspector]
		private uint value1;

		[SerializeField]
		[HideInInspector]
		private uint value2;

		[SerializeField]
		[HideInInspector]
		private uint value3;

		/// <summary>
		/// A handle is valid when any of the four words is nonzero.
		/// </summary>
		public bool IsValid => value0 > 0 || value1 > 0 || value2 > 0 || value3 != 0;

		public Guid128Handle(uint val0, uint val1, uint val2, uint val3)
		{
			value0 = val0;
			value1 = val1;
			value2 = val2;
			value3 = val3;
		}

		/// <summary>
		/// Null or empty input leaves every word zero, which equals Invalid. Otherwise the string
		/// is read as four consecutive 8-digit hex groups.
		/// </summary>
		public Guid128Handle(string assetGuid)
		{
			value0 = 0u;
			value1 = 0u;
			value2 = 0u;
			value3 = 0u;
			TryParse(assetGuid, ref this);
		}

		public string AssetGuid => ToAssetGuidString();

		public uint Value0 => value0;

		public uint Value1 => value1;

		public uint Value2 => value2;

		public uint Value3 => value3;

		public void Invalidate()
		{
			value0 = 0u;
			value1 = 0u;
			value2 = 0u;
			value3 = 0u;
		}

		public static implicit operator Guid128Handle(string assetGuid)
		{
			return new Guid128Handle(assetGuid);
		}

		public static bool operator ==(Guid128Handle x, Guid128Handle y)
		{
			return x.value0 == y.value0 && x.value1 == y.value1 && x.value2 == y.value2 && x.value3 == y.value3;
		}

		public static bool operator !=(Guid128Handle x, Guid128Handle y)
		{
			return !(x == y);
		}

		public bool Equals(Guid128Handle other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			if (obj != null && obj is Guid128Handle)
			{
				return Equals((Guid128Handle)obj);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Each step multiplies the running hash by 397 and XORs in the next word, so swapping
			// two words usually changes the hash.
			int hash = ((int)value0 * 397) ^ (int)value1;
			hash = (hash * 397) ^ (int)value2;
			return (hash * 397) ^ (int)value3;
		}

		public override string ToString()
		{
			return ToAssetGuidString();
		}

		public string ToAssetGuidString()
		{
			// Each word is padded to 8 digits, so words 1, 0, 0, 255 give "00000001" + "00000000"
			// + "00000000" + "000000ff", which TryParse reads back unchanged.
			return $"{value0:x8}{value1:x8}{value2:x8}{value3:x8}";
		}

		/// <summary>
		/// Formats four separately supplied words without building a handle.
		/// </summary>
		public static string ToDisplayString(uint val0, uint val1, uint val2, uint val3)
		{
			if (val0 + val1 + val2 + val3 == 0)
			{
				return None;
			}
			return $"{val0:X8} {val1:X8} {val2:X8} {val3:X8}";
		}

		private static void TryParse(string hexString, ref Guid128Handle guid)
		{
			if (!string.IsNullOrEmpty(hexString))
			{
				// Characters after the 32nd are ignored. A string shorter than 32 makes Substring
				// throw, and non-hex characters make Convert throw.
				guid.value0 = Convert.ToUInt32(hexString.Substring(0, 8), 16);
				guid.value1 = Convert.ToUInt32(hexString.Substring(8, 8), 16);
				guid.value2 = Convert.ToUInt32(hexString.Substring(16, 8), 16);
				guid.value3 = Convert.ToUInt32(hexString.Substring(24, 8), 16);
			}
		}
	}
}
