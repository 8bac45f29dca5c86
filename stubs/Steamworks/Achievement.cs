// Stand-in for Facepunch.Steamworks' Steamworks.Data.Achievement: holds its id and unlock time.
using System;

namespace Steamworks.Data
{
    public struct Achievement
    {
        public string Identifier { get; }

        public DateTime? UnlockTime { get; private set; }

        public Achievement(string name)
        {
            Identifier = name;
            UnlockTime = null;
        }

        public bool Trigger(bool apply = true)
        {
            UnlockTime = DateTime.UtcNow;
            return true;
        }
    }
}
