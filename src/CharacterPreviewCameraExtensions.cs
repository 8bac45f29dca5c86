/*
 * Tells whether a camera renders the "CharacterPreview" layer by testing that layer's bit in the
 * camera's culling mask.
 */
using UnityEngine;

namespace LansaLix {
public static class CharacterPreviewCameraExtensions
{
    private static int? characterPreviewLayer;

    public static bool IsCharacterPreviewCamera( this Camera camera )
    {
        if ( camera == null )
            return false;

        // The layer is looked up by name once and cached for every later call.
        characterPreviewLayer ??= LayerMask.NameToLayer( "CharacterPreview" );

        return ( camera.cullingMask & ( 1 << characterPreviewLayer ) ) != 0;
    }
}

}
