using LansaLix.ReplaySystem.SystemTime;

namespace LansaLix
{
    public class UnityStopwatch
    {
        /// <summary>
        /// Stopwatch here comes from LansaLix.ReplaySystem.SystemTime. Init and Destroy do nothing.
        /// </summary>
        public Stopwatch Stopwatch { get; } = new Stopwatch();

        public void Init()
        {
        }

        public void Destroy()
        {
        }
    }
}
