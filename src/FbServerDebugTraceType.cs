/*
 * Byte-sized tags for server debug trace entries, with NONE at 0 and values 1 to 4.
 */
namespace LansaLix
{
    public enum FbServerDebugTraceType : byte
    {
        NONE = 0,
        FbServerDebugTraceFix = 1,
        FbServerDebugTraceFixVec2 = 2,
        FbServerDebugTraceFixVec3 = 3,
        FbServerDebugTraceString = 4,
    }
}
