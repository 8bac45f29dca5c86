/*
 * Serializable combat options: discard reshuffle flag and turn limit, default -1.
 */
using System;

namespace LansaLix.Ares {
    [Serializable]
    public class CombatSettings {
        public bool automaticallyShuffleDiscardIntoDraw;
        public int turnLimit = -1;
    }
}
