/*
 * Analytics system with an empty Init, holding a debug-analytics folder path and a limit of ten
 * analytics files.
 */
using LansaLix;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LansaLix.AnalyticsTracking
{
    public class LocalAnalyticsSystem : AnalyticsSystem
    {
        readonly string fileDirectory = "%AppData%\\..\\LocalLow\\LansaLix\\Inkbound\\debug-analytics";
        const int MaxNumAnalyticsFiles = 10;

        public override void Init()
        {
        }
    }
}
