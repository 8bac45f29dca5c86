/*
 * Makes this camera available to the application as a named resource. Start finds the application
 * binding and, once the app is bound, registers this component under ResourceName. OnDestroy
 * removes that registration.
 */
using UnityEngine;

namespace LansaLix
{
    public class FallbackCamera : MonoBehaviour
    {
        [AssertNotNull]
        [SerializeField]
        private Camera fallbackCamera;
        
        public const string ResourceName = "FallbackCamera";
        private ApplicationBinding appBinding;
        
        void Start()
        {
            CoreUtilShared.NoOp(fallbackCamera);

            appBinding = gameObject.FindApplicationBinding(true);
            // If no binding is found, nothing is registered, and OnDestroy then skips
            // unregistering as well.
            if (appBinding != null)
            {
                appBinding.NotifyWhenAppBound(() =>
                {
                    appBinding.RegisterResource(ResourceName, this);
                });
            }
        }

        private void OnDestroy()
        {
            if (appBinding != null)
            {
                appBinding.UnRegisterResource(ResourceName, this);
            }
        }
    }
}
