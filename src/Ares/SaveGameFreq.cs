/*
 * Save intervals in sim frames: 200 per save, and 20 for the first save.
 */
namespace LansaLix.Ares
{
    public static class SaveGameFreq
    {
        public const int SimFramesPerSave = 200;
        public const int SimFramesPerSaveFirst = 20;
    }
}
