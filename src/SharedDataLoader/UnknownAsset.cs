namespace LansaLix.SharedDataLoader.UnityEngine
{
    /// <summary>
    /// Stands for a referenced asset that is not in the loaded manifest (for example one used only
    /// by a scene); it keeps the reference's file id and guid and is never loaded.
    /// </summary>
    public sealed class UnknownAsset : UnityAsset
    {
    }
}
