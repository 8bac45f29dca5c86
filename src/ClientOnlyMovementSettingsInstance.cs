/*
 * Publishes an editor-assigned ClientOnlyMovementSettings asset as a named application resource
 * once the app binding reports it is bound, and unregisters under that name when destroyed.
 */
using UnityEngine;

namespace LansaLix {
    public class ClientOnlyMovementSettingsInstance : MonoBehaviour {
        [SerializeField]
        [AssertNotNull]
        private ClientOnlyMovementSettings clientOnlyMovementSettings;

        private ApplicationBinding appBinding;

        private void Start() {
            appBinding = gameObject.FindApplicationBinding(true);
            // The cast uses Unity's overloaded null check, which also treats a destroyed object as
            // null.
            if ((UnityEngine.Object)appBinding != null) {
                // Registering inside the callback delays it until the app is bound, even if Start
                // runs earlier.
                appBinding.NotifyWhenAppBound(delegate {
                    appBinding.RegisterResource("ClientOnlyMovementSettings", clientOnlyMovementSettings);
                });
            }
        }

        private void OnDestroy() {
            if ((UnityEngine.Object)appBinding != null) {
                appBinding.UnRegisterResource("ClientOnlyMovementSettings", this);
            }
        }
    }
}
