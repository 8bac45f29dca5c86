using System;
using FixedPointy;
using UnityEngine;

namespace LansaLix.Ares
{
    /// <summary>
    /// Four fixed-point channels; besides colours it carries any four floats that must hash the
    /// same on every machine.
    /// </summary>
    [Serializable]
    public struct FixColor4 : IVerifyHash
    {
        [SerializeField]
        private Fix r;

        [SerializeField]
        private Fix g;

        [SerializeField]
        private Fix b;

        [SerializeField]
        private Fix a;

        public FixColor4(float setR, float setG, float setB, float setA)
        {
            r = setR.FloatToFix();
            g = setG.FloatToFix();
            b = setB.FloatToFix();
            a = setA.FloatToFix();
        }

        public Fix R => r;
        public Fix G => g;
        public Fix B => b;
        public Fix A => a;

        public int GetVerifyHash(VerifyHash hash)
        {
            hash.Advance(r);
            hash.Advance(g);
            hash.Advance(b);
            hash.Advance(a);
            return hash.hash;
        }
    }
}
