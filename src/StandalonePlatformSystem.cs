// StandalonePlatformSystem.cs
// Stub platform system for standalone builds — no Steam dependency.

namespace LansaLix
{
    /// <summary>
    /// Adds no lifecycle hooks, so only the base Initialize, Update and shutdown run.
    /// Components.Init casts appState.Platform to this State, so the two are installed as a pair.
    /// </summary>
    public class StandalonePlatformSystem : PlatformSystemBase<StandalonePlatformSystem.State>
    {
        public class State : PlatformSystemBase<StandalonePlatformSystem.State>.StateBase
        {
            protected override PlatformFeature Features
            {
                // Only Analytics is reported, so session tickets are never populated or disposed,
                // while InitializeAnalytics does set the common properties.
                get { return PlatformFeature.Analytics; }
            }

            public override string GetPlatformName()
            {
                return "Standalone";
            }

            public override uint GetPlatformAppId()
            {
                // The app id is always 0, and the inherited SetPlatformAppId does nothing.
                return 0;
            }

            public override bool IsInitialized
            {
                // Reports ready at once and never failed.
                get { return true; }
            }

            public override bool InitializationFailed
            {
                get { return false; }
            }

            public override bool IsAchievementFinished(LansaLix.Ares.SharedSOs.QuestAchievementData achievementData)
            {
                // Achievements are never recorded: this always answers false, and marking or
                // resetting does nothing.
                return false;
            }

            public override void MarkAchievementFinished(LansaLix.Ares.SharedSOs.QuestAchievementData achievementData)
            {
            }

            public override void ResetAchievements()
            {
            }
        }
    }
}
