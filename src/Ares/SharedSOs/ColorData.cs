/*
 * Serializable RGBA color held as four floats; the three-argument constructor sets alpha to 1, and
 * the four-argument one takes alpha explicitly.
 */
using System;
using UnityEngine;

namespace LansaLix.Ares.SharedSOs
{
	[Serializable]
	public struct ColorData {
		public float r;
		public float g;
		public float b;
		public float a;
		
		public ColorData(float setR, float setG, float setB) {
			r = setR;
			g = setG;
			b = setB;
			a = 1;
		}
		
		public ColorData(float setR, float setG, float setB, float setA) {
			r = setR;
			g = setG;
			b = setB;
			a = setA;
		}
	}
}
