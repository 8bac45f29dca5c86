// Stand-in for Unity's UnityEngine.Windows.CrashReporting (the engine can't be had here): the folder where the
// player would put its crash reports, under Application.temporaryCachePath as Unity's is under the temp folder.
// Nothing here writes crash reports.
using System.IO;

namespace UnityEngine.Windows
{
    public static class CrashReporting
    {
        public static string crashReportFolder => Path.Combine(Application.temporaryCachePath, "Crashes");
    }
}
