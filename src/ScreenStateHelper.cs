/*
 * Tracks two per-screen flags: a one-shot close request and a lock timestamp that expires after a
 * fixed wait. Lock records the time and locks the screen. UnlockIfTimerExpired, polled later,
 * unlocks it once more than TimeoutWait seconds have passed, and CloseScreenIfMust hides the
 * screen once per close request.
 */
using Unity.Mathematics;
using UnityEngine;
using LansaLix.ReplaySystem;

namespace LansaLix
{
    public sealed class ScreenStateHelper
    {
        /// <summary>
        /// Starts true, so the first CloseScreenIfMust call hides the screen even if SetMustClose
        /// was never called.
        /// </summary>
        bool     MustClose { get; set; } = true;
        float    LastLockedTime { get; set; } = UnsetTime;

        const float TimeoutWait = 1f;
        const float UnsetTime = -1f;

        public void SetMustClose()
        {
            MustClose = true;
        }

        public void Lock<T>(T screen) where T : IScreenVisual
        {
            LastLockedTime = UnityTime.Time.time;
            screen.SetLocked(true);
        }

        public void Unlock<T>(T screen) where T : IScreenVisual
        {
            LastLockedTime = UnsetTime;
            screen.SetLocked(false);
        }

        public bool CheckCloseScreen()
        {
            var result = MustClose;
            MustClose = false;

            return result;
        }

        public bool CheckLockTimerExpired()
        {
            // Example: a screen locked at time 10.0 expires on the first check after 11.0;
            // resetting to UnsetTime makes the expiry fire only once.
            if (!Mathf.Approximately(LastLockedTime, UnsetTime) && (UnityTime.Time.time > LastLockedTime + TimeoutWait))
            {
                LastLockedTime = UnsetTime;
                return true;
            }

            return false;
        }

        public void CloseScreenIfMust<T>(T screen) where T : IScreenVisual
        {
            if (CheckCloseScreen())
            {
                screen.SetVisible(false);
            }
        }

        public bool UnlockIfTimerExpired<T>(T screen) where T : IScreenVisual
        {
            if (CheckLockTimerExpired())
            {
                Unlock(screen);
                return true;
            }

            return false;
        }
    }
}
