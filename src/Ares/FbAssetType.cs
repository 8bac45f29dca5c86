/*
 * Asset kinds in a byte, text or bytes, with NONE as 0.
 */
namespace LansaLix.Ares
{
    public enum FbAssetType : byte
    {
        NONE = 0,
        FbTextAsset = 1,
        FbBytesAsset = 2,
    }
}
