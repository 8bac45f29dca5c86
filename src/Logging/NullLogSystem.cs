namespace LansaLix.Logging
{
    /// <summary>
    /// Has no providers, so every message is dropped. Log switches to it while logging is toggled
    /// off.
    /// </summary>
    public sealed class NullLogSystem : LogSystem
    {
        public override void Init()
        {
        }

        public override void OnError(string msg)
        {
        }
    }
}
