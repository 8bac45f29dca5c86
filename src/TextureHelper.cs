/*
 * Maps a render texture format to the texture format with the same channel layout for the twelve
 * formats listed; any other format reports failure.
 */
using UnityEngine;

namespace LansaLix
{
    public static class TextureHelper
    {
        public static bool TryGetTextureFormat(RenderTextureFormat sourceFormat, out TextureFormat value)
        {
            TextureFormat? result = sourceFormat switch
            {
                RenderTextureFormat.ARGB32      =>  TextureFormat.ARGB32,
                RenderTextureFormat.RGB565      =>  TextureFormat.RGB565,
                RenderTextureFormat.ARGB4444    =>  TextureFormat.ARGB4444,

                RenderTextureFormat.RGFloat     =>  TextureFormat.RGFloat,
                RenderTextureFormat.RGHalf      =>  TextureFormat.RGHalf,
                RenderTextureFormat.RFloat      =>  TextureFormat.RFloat,
                RenderTextureFormat.RHalf       =>  TextureFormat.RHalf,
                RenderTextureFormat.R8          =>  TextureFormat.R8,

                RenderTextureFormat.BGRA32      =>  TextureFormat.BGRA32,
                RenderTextureFormat.RG32        =>  TextureFormat.RG32,
                RenderTextureFormat.RG16        =>  TextureFormat.RG16,
                RenderTextureFormat.R16         =>  TextureFormat.R16,
                _ => null,
            };

            // On failure, value is -1 cast to the enum, so callers should check the return value
            // before using it.
            value = result ?? (TextureFormat)(-1);
            return result != null;
        }
    }
}
