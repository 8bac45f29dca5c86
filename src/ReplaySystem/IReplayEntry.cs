using System.IO;

namespace LansaLix.ReplaySystem
{
    /// <summary>
    /// A value that writes itself into a replay entry and reads itself back, fields in the same
    /// order both ways.
    /// </summary>
    public interface IReplayEntry
    {
        void WriteToReplay(BinaryWriter writer);
        void ReadFromReplay(BinaryReader reader);
    }
}
