/*
 * Exposes lists of pooled FX assets and one environmental asset list set in the Inspector, and
 * registers itself under ResourceName with the ApplicationBinding once the app is bound,
 * unregistering on destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using LansaLix.Ares;
using LansaLix;

public class VisualEffectsSystemData : MonoBehaviour
{
    public const string ResourceName = "VisualEffectsSystemData";
    
    public List<PooledFxAssetList> PooledFxAssetLists => CommonPooledFxAssetLists;
    public PooledFxAssetListEnvironmental EnviroPooledFxAssets => enviroPooledFxAssets;
    
    [SerializeField]
    private List<PooledFxAssetList> CommonPooledFxAssetLists = new();
    
    [SerializeField]
    private PooledFxAssetListEnvironmental enviroPooledFxAssets;
    
    private ApplicationBinding appBinding;

    private void Start()
    {
        appBinding = gameObject.FindApplicationBinding();
        
        // Registration waits for NotifyWhenAppBound, and if the GameObject has no binding, the
        // component never registers and OnDestroy skips unregistering.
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
