#if ENGINE_ZENFULCRUM
using LansaLix.Zenfulcrum;
#endif
#if ENGINE_UNITY
using LansaLix.Unity;
#endif

namespace LansaLix {
  public static class SaveDirectoryHelper {
    public static ISaveDirectory CreateSaveDirectoryUtilityForPlatform() {
#if ENGINE_ZENFULCRUM
      return new ZenfulcrumSaveDirectoryUtility();
#endif
#if ENGINE_UNITY
      return new UnitySaveDirectoryUtility();
#endif
#if MICROSOFT_GDK
      return new XboxSaveDirectoryUtility();
#endif
      return new StandaloneSaveDirectoryUtility();
    }
  }
}
