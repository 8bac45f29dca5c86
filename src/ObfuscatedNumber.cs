using System;
using UnityEngine;

namespace LansaLix
{

	// Stores a value split into two random parts so it is never held in memory as-is.
	// Set it through the constructor or the Value setter; read it back through the Value getter.
	[Serializable]
	public class ObfuscatedNumber
	{

		/// <summary>
		/// Bytes 0-7 hold a random share and bytes 8-15 hold value minus it, so 10 might be stored
		/// as 3.7 and 6.3.
		/// </summary>
		[SerializeField]
		private byte[] _values;

		public double Value
		{
			set
			{
				var decoy = new System.Random().NextDouble() * value;
				Array.Copy(BitConverter.GetBytes(decoy), _values, 8);
				Array.Copy(BitConverter.GetBytes(value - decoy), 0, _values, 8, 8);
			}

			get
			{
				return BitConverter.ToDouble(_values, 0) + BitConverter.ToDouble(_values, 8);
			}
		}


		public ObfuscatedNumber(double initialValue = 0)
		{
			// Sized before the setter runs, which writes all 16 bytes.
			_values = new byte[16];
			Value = initialValue;
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
