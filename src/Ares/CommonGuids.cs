/*
 * Holds shared identifier strings; each const is compiled into the code that uses it.
 */
namespace LansaLix.Ares
{
    public static class CommonGuids
    {
        public const string ChunkSceneDefinition = "K6U8D2oP";
    }
}
