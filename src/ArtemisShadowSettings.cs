/*
 * Pushes a shadow color and a 0 to 1 strength into two global shader properties while this
 * component is enabled. It applies them again whenever values change in the inspector, and resets
 * them to black and 0 when it is disabled.
 */
using UnityEngine;

public class ArtemisShadowSettings : MonoBehaviour
{
    [SerializeField] 
    private Color shadowColor = Color.black;

    [Range(0f, 1f)]
    [SerializeField]
    private float shadowStrength = 0f;

    private void OnEnable()
    {
        UpdateValues();
    }

    private void OnDisable()
    {
        ClearValues();
    }
    
    /// <summary>
    /// OnValidate runs after inspector edits, so changes show in materials straight away without
    /// re-enabling the component.
    /// </summary>
    private void OnValidate()
    {
        UpdateValues();
    }

    /// <summary>
    /// Static, so the same global values can be reset from outside without an instance. OnDisable
    /// calls it to clear this component's settings.
    /// </summary>
    public static void ClearValues()
    {
        Shader.SetGlobalColor("_ArtemisShadowColor", Color.black); 
        Shader.SetGlobalFloat("_ArtemisShadowStrength", 0f); 
    }
    
    private void UpdateValues()
    {
        Shader.SetGlobalColor("_ArtemisShadowColor", shadowColor); 
        Shader.SetGlobalFloat("_ArtemisShadowStrength", shadowStrength); 
    }
}
