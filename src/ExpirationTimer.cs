/*
 * A countdown timer that reads either scaled or real time from the replay layer's UnityTime. The
 * timer is "on" while _timeExpire is positive. Pause only stores the time left, and Resume
 * rebuilds the expiry from it. With _minTimeBetween set, a timer restarted soon after the previous
 * expiry has its expiry pushed later.
 */
using UnityEngine;

using LansaLix.ReplaySystem;

namespace LansaLix
{
    public sealed class ExpirationTimer
    {
        private float _timeDuration;
        private float _timeExpire;
        private float _timeLeftOver;
        private float _lastExpiration;
        private readonly bool _useRealTime;
        private readonly float _minTimeBetween;

        public float CurrentTime { get { return _useRealTime ? UnityTime.Time.realtimeSinceStartup : UnityTime.Time.time; } }

        public ExpirationTimer(bool useRealTime = false, float minTimeBetween = -1.0f)
        {
            _useRealTime = useRealTime;
            _minTimeBetween = minTimeBetween;
        }

        public void StartTimer(float secDuration)
        {
            _timeDuration = secDuration;
            _timeExpire = CurrentTime + secDuration;
            // check for rapid stopping and starting a timer that ends too quickly
            if (_timeExpire - _lastExpiration < _minTimeBetween)
            {
                _timeExpire += _minTimeBetween;
            }
            _lastExpiration = _timeExpire;
            _timeLeftOver = 0.0f;
        }

        public void StopTimer()
        {
            _timeDuration = 0.0f;
            _timeExpire = 0.0f;
            _timeLeftOver = 0.0f;
        }

        public bool IsTimerOn()
        {
            // StopTimer sets the expiry to zero, so a stopped timer reads as off. It also reads as
            // expired, because the current time is at least zero.
            return _timeExpire > 0.0f;
        }

        public bool IsTimerExpired()
        {
            return CurrentTime >= _timeExpire;
        }

        public void Pause()
        {
            // Nothing is stored once the timer has expired. Pause leaves _timeExpire unchanged, so
            // IsTimerExpired keeps following the clock until Resume is called.
            if (_timeExpire > CurrentTime)
            {
                _timeLeftOver = _timeExpire - CurrentTime;
            }
        }

        public bool IsPaused()
        {
            return _timeLeftOver > 0.0f;
        }

        public void Resume()
        {
            // Without a prior Pause the leftover is zero, so the new expiry is the current moment.
            _timeExpire = CurrentTime + _timeLeftOver;
            _lastExpiration = _timeExpire;
            _timeLeftOver = 0.0f;
        }

        public float GetTimeRemainingInSecs()
        {
            if (IsPaused())
            {
                return _timeLeftOver;
            }
            return Mathf.Max(_timeExpire - CurrentTime, 0.0f);
        }

        public float GetPercentRemaining()
        {
            if (_timeDuration > 0.0f)
            {
                if (IsPaused())
                {
                    return Mathf.Clamp(_timeLeftOver / _timeDuration, 0.0f, 1.0f);
                }
                // Example: a duration of 4 with 1 second left gives 0.25.
                return Mathf.Clamp(Mathf.Max(_timeExpire - CurrentTime, 0.0f) / _timeDuration, 0.0f, 1.0f);
            }
            return 0.0f;
        }
    }
}
