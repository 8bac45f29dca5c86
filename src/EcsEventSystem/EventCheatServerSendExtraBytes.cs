/*
 * Debug event asking the server to send a number of extra bytes. Create asserts that the count is
 * non-negative and stores it on a pooled instance.
 */
namespace LansaLix.EcsEventSystem
{
    public sealed class EventCheatServerSendExtraBytes : Event<EventCheatServerSendExtraBytes>
    {
        public int NumExtraBytes
        {
            get;
            private set;
        }

        public static EventCheatServerSendExtraBytes Create(
            int numExtraBytes)
        {
            // A count of 0 passes; only negative counts fail the assert.
            Log.Assert(LogGroups.Gameplay, numExtraBytes >= 0, "Expected numExtraBytes to be valid");
            EventCheatServerSendExtraBytes evtCheatServerSendExtraBytes = GetFromPool<EventCheatServerSendExtraBytes>();
            evtCheatServerSendExtraBytes.NumExtraBytes                  = numExtraBytes;
            return evtCheatServerSendExtraBytes;
        }

        public override string ToString()
        {
            return $"{TypeName}-NumExtraBytes:{NumExtraBytes}";
        }
    }
}
