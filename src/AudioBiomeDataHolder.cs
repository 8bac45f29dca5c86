/*
 * Publishes its AudioBiomeData under ResourceName through the ApplicationBinding found from its
 * GameObject, registering once the app is bound and unregistering on destroy; if no binding is
 * found, nothing is registered.
 */
using LansaLix;
using UnityEngine;

public class AudioBiomeDataHolder : MonoBehaviour
{
    public const string ResourceName = "AudioBiomeDataHolder";
    public AudioBiomeData AudioBiomeData;
    
    ApplicationBinding appBinding;
        
    private void Start()
    {
        appBinding = gameObject.FindApplicationBinding();
        
        appBinding?.NotifyWhenAppBound(() =>
        {
            appBinding.RegisterResource(ResourceName, this);
        });
    }
    
    private void OnDestroy()
    {
        if (appBinding != null)
        {
            appBinding.UnRegisterResource(ResourceName, this);
        }
    }
}
