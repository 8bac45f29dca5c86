/*
 * Resamples a Texture2D in place with bilinear filtering. The corner pixels of the old and new
 * grids are aligned, each new pixel blends its four nearest old pixels, and the texture is then
 * resized, refilled and uploaded.
 */
using UnityEngine;

namespace LansaLix
{
    public static class TextureScale
    {
        /// <summary>
        /// Resizes the texture in place to newWidth by newHeight, sampling the old pixels
        /// bilinearly, and applies it.
        /// </summary>
        public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
        {
            int oldWidth = texture.width;
            int oldHeight = texture.height;
            Color[] oldPixels = texture.GetPixels();
            var newPixels = new Color[newWidth * newHeight];

            // The ratio maps the first and last columns onto each other. For 4 to 7 columns it is
            // 3/6 = 0.5, so x=3 samples 1.5 and blends columns 1 and 2 equally. A 1-pixel output
            // samples column 0 only.
            float ratioX = newWidth > 1 ? (float)(oldWidth - 1) / (newWidth - 1) : 0f;
            float ratioY = newHeight > 1 ? (float)(oldHeight - 1) / (newHeight - 1) : 0f;
            for (int y = 0; y < newHeight; y++)
            {
                float sourceY = y * ratioY;
                int y0 = Mathf.FloorToInt(sourceY);
                // Clamping keeps the last row and column from reading past the edge; there x1
                // equals x0.
                int y1 = Mathf.Min(y0 + 1, oldHeight - 1);
                float ty = sourceY - y0;
                for (int x = 0; x < newWidth; x++)
                {
                    float sourceX = x * ratioX;
                    int x0 = Mathf.FloorToInt(sourceX);
                    int x1 = Mathf.Min(x0 + 1, oldWidth - 1);
                    float tx = sourceX - x0;

                    Color bottom = Color.LerpUnclamped(oldPixels[(y0 * oldWidth) + x0], oldPixels[(y0 * oldWidth) + x1], tx);
                    Color top = Color.LerpUnclamped(oldPixels[(y1 * oldWidth) + x0], oldPixels[(y1 * oldWidth) + x1], tx);
                    newPixels[(y * newWidth) + x] = Color.LerpUnclamped(bottom, top, ty);
                }
            }

            // Reinitialize discards the old contents, which is why the pixels were copied out
            // first.
            texture.Reinitialize(newWidth, newHeight);
            texture.SetPixels(newPixels);
            texture.Apply();
        }
    }
}
