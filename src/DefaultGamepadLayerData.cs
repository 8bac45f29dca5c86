/*
 * Publishes the assigned GamepadUILayerData as a named resource on the nearest application binding
 * once that binding is bound, and unregisters it on destroy.
 */
using UnityEngine;

namespace LansaLix {

public class DefaultGamepadLayerData : MonoBehaviour
{
    [SerializeField, AssertNotNull]
    private GamepadUILayerData gamepadUILayerData;

    private ApplicationBinding appBinding;

    private void Start()
    {
        appBinding = gameObject.FindApplicationBinding( true );

        if(appBinding != null)
        {
            // Deferred through NotifyWhenAppBound, so registration happens only after the app
            // binds.
            appBinding.NotifyWhenAppBound(() => {
                appBinding.RegisterResource( "GamepadUILayerData", gamepadUILayerData );
            } );
        }
    }

    private void OnDestroy()
    {
        if ( appBinding != null )
        {
            appBinding.UnRegisterResource( "GamepadUILayerData", this );
        }
    }
}

}
