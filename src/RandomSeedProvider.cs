/*
 * Makes a seed from the first four bytes of a new Guid and passes it by reference through the
 * replay helper, so the returned value is whatever that call leaves in it.
 */
using System;

namespace LansaLix {
    ///////////////////////////////////////////////////
    public static class RandomSeedProvider {
        public static int CreateSeed() {
            Guid guid = Guid.NewGuid();
            int seed = BitConverter.ToInt32(guid.ToByteArray(), 0);
            ReplaySystem.ReplayHelper.Replay.RecPlaySeed(ref seed);
            return seed;
        }
    }
}
