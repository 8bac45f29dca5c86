using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Can yield on FG initialization loading resources before continuing (ignores no-longer-registered resources)
    /// ie. yield return new WaitUntilResourceRegistered(gameState.resources, Constants.Resources.FG_GAMEPLAY_PREFABS_LOADED);
    /// </summary>
    public class WaitUntilResourceRegistered : CustomYieldInstruction
    {
        private ResourceRegistrySystem.State.IReadonly _resources;
        private string _resourceName;

        /// <summary>
        /// Unity polls this every frame; waiting ends as soon as the resource is present, and a
        /// later unregister does not restart the wait.
        /// </summary>
        public override bool keepWaiting => !_resources.HasResource(_resourceName);

        /// <summary>
        /// The registry is kept by reference and read on every poll, so it must stay alive for the
        /// whole wait.
        /// </summary>
        public WaitUntilResourceRegistered(ResourceRegistrySystem.State.IReadonly resources, string resourceName)
        {
            _resources = resources;
            _resourceName = resourceName;
        }
    }
}
