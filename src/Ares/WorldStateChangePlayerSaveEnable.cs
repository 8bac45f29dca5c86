/*
 * Asks for player saving to resume and carries the save hashes passed to the constructor, which
 * does not check them.
 */
namespace LansaLix.Ares
{
    public sealed class WorldStateChangePlayerSaveEnable : WorldStateChange
    {
        public readonly PlayerSaveHashes saveHashes;

        public WorldStateChangePlayerSaveEnable(PlayerSaveHashes setSaveHashes) {
            saveHashes = setSaveHashes;
        }
    }
}
