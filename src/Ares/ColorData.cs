/*
 * A serializable RGBA color stored as four floats.
 */
using System;

namespace LansaLix.Ares
{
	[Serializable]
	public struct ColorData
	{
		public float r;
		public float g;
		public float b;
		public float a;
		
		/// <summary>
		/// Alpha is set to 1 when not given.
		/// </summary>
		public ColorData(float setR, float setG, float setB)
		{
			r = setR;
			g = setG;
			b = setB;
			a = 1f;
		}

		public ColorData(float setR, float setG, float setB, float setA)
		{
			r = setR;
			g = setG;
			b = setB;
			a = setA;
		}
	}
}
