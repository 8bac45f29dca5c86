/*
 * Base for component bundles that live in a pool: subclasses fill their fields in Init, and pool
 * release runs Deinit before ClearFields, so Deinit still sees the fields set.
 */
using UnityEngine.Profiling;

namespace LansaLix
{
    public abstract class EcsComponents : IGenericPoolObjectOnRelease
    {
        public abstract void Init(ClientApplicationState appState, GameState gameState);

        public virtual void Deinit() {}

        public void OnReleaseGenericPoolObject()
        {
            Deinit();
            ComponentsDevUtil.ClearFields(this);
        }

        public T Cast<T>() where T : EcsComponents
        {
            // On a type mismatch the assert logs and the method returns null.
            T castedComps = this as T;
            Log.Assert(
                LogGroups.Engine, 
                castedComps != null, 
                $"Failed to cast {GetType()} to {typeof(T)}"
            );
            return castedComps;
        }
    }
}
