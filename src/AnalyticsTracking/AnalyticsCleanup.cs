/*
 * Unity component that calls Analytics.Shutdown when its GameObject is destroyed.
 */
using UnityEngine;

namespace LansaLix.AnalyticsTracking
{
    public class AnalyticsCleanup : MonoBehaviour
    {
        void OnDestroy()
        {
            Analytics.Shutdown();
        }
    }
}
