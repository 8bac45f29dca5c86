/*
 * Debug request to save the game under a file name. Create stores the name without checking it, so
 * a null or empty name reaches the consumer, and ToString prints it.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCheatSaveGame : Event<EventCheatSaveGame>
    {
        public string SaveFileName
        {
            get;
            private set;
        } = "";

        public static EventCheatSaveGame Create(string saveFileName)
        {
            EventCheatSaveGame ev   = GetFromPool<EventCheatSaveGame>();
            ev.SaveFileName         = saveFileName;
            return ev;
        }

        public override string ToString()
        {
            return $"{TypeName}-{SaveFileName}";
        }
    }
}
