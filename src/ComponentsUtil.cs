/*
 * Rents EcsComponents-derived objects from GenericPools and initializes each with the application
 * state and the current game state before handing it out; one overload returns a handle for using
 * blocks, and ReleaseCompsToPool gives an object back to the pool.
 */
namespace LansaLix
{
    public static class ComponentsUtil
    {
        public static T GetCompsFromPool<T>(ClientApplicationState appState) where T : EcsComponents, new() 
        {
            T comps = GenericPools.Get<T>();
            comps.Init(appState, appState.GameFsm.GetGameState());
            return comps;
        }

        public static UsingGenericPoolObject<T> GetCompsFromPool<T>(ClientApplicationState appState, out T comps) where T : EcsComponents, new() 
        {
            UsingGenericPoolObject<T> poolObject = GenericPools.Get<T>(out comps);
            comps.Init(appState, appState.GameFsm.GetGameState());
            return poolObject;
        }

        /// <summary>
        /// A null reference is ignored; after release the caller's variable is set to null so the
        /// same object cannot be released again through it.
        /// </summary>
        public static void ReleaseCompsToPool<T>(ref T comps) where T : class, new()
        {
            if (comps != null)
            {
                GenericPools.Release<T>(comps);
                comps = null;
            }
        }
    }

    public static class ComponentsDevUtil
    {
        public static void ClearFields(EcsComponents comps)
        {
        }
    }
}
