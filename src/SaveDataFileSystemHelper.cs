#if ENGINE_ZENFULCRUM
using LansaLix.Zenfulcrum;
#endif
#if ENGINE_UNITY
using LansaLix.Unity;
#endif

namespace LansaLix {
  public static class SaveDataFileSystemHelper {
    public static ISaveDataFileSystem CreateSaveDataFileSystemUtilityForPlatform() {
#if ENGINE_ZENFULCRUM
      return new ZenfulcrumSaveDataFileSystemUtility();
#endif
#if ENGINE_UNITY
      return new UnitySaveDataFileSystemUtility();
#endif
#if MICROSOFT_GDK
      return new XboxSaveDataFileSystemUtility();
#endif
      return new StandaloneSaveDataFileSystemUtility();
    }
  }
}
