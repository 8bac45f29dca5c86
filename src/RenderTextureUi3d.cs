/*
 * Renders the camera into a RenderTexture that matches the size of a RawImage and shows that
 * texture in the image. The texture is checked again on enable, when a destination is set and when
 * it is cleared. It is rebuilt only when its size no longer matches the image's RectTransform.
 * With no destination, the texture is released and removed from the camera. After each rebuild the
 * optional callback runs, so other code can pick up the new texture.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Rendering;

namespace LansaLix
{
    public class RenderTextureUi3d : MonoBehaviour
    {
        /// <summary>
        /// Used when there is no image or the image has no RectTransform.
        /// </summary>
        private readonly Vector2Int defaultSize = new Vector2Int(100, 100);

        [SerializeField]
        [AssertNotNull]
        private Camera cameraSource = default;

        RawImage rawImageDest = null;
        Action onCreateRenderTextureCallback = null;

        private void OnEnable()
        {
            UpdateRenderTexture();
        }

        private void OnDestroy()
        {
            DestroyRenderTexture();
        }

        public void SetImageDest(RawImage setRawImageDest, Action setOnCreateRenderTextureCallback)
        {
            rawImageDest = setRawImageDest;
            onCreateRenderTextureCallback = setOnCreateRenderTextureCallback;
            // rawImageDest must not be null here, because it is used before any check.
            rawImageDest.enabled = true;
            
            UpdateRenderTexture();
        }
        
        public void ClearImageDest()
        {
            if (rawImageDest != null)
            {
                rawImageDest.enabled = false;
            }
            // Releasing before clearing the field matters, because DestroyRenderTexture only
            // clears the image while rawImageDest still points to it.
            DestroyRenderTexture();
            rawImageDest = null;
            
            UpdateRenderTexture();
        }

        public void UpdateRenderTexture()
        {
            if (rawImageDest == null)
            {
                DestroyRenderTexture();
                return;
            }
            
            Vector2Int imageSize = GetImageSize();
            // A size change, for example a rect going from 320x180 to 640x360, causes a rebuild.
            // An unchanged size keeps the existing texture.
            if (cameraSource.targetTexture == null 
                || cameraSource.targetTexture.width != imageSize.x
                || cameraSource.targetTexture.height != imageSize.y)
            {
                CreateRenderTexture(imageSize.x, imageSize.y);
            }

            if (rawImageDest.texture != cameraSource.targetTexture)
            {
                rawImageDest.texture = cameraSource.targetTexture;
            }
        }
        
        private Vector2Int GetImageSize()
        {
            if (rawImageDest == null)
            {
                return defaultSize;
            }
            if (!(rawImageDest.transform is RectTransform rectTransform))
            {
                Log.Error(LogGroups.Engine, "RenderTextureUi3d: rawImageDest must have a RectTransform (i.e. be in a Canvas)");
                return defaultSize;
            }
            // Rect sizes are rounded to whole pixels, so 320.4 x 179.6 becomes 320 x 180.
            return new Vector2Int(Mathf.RoundToInt(rectTransform.rect.width), Mathf.RoundToInt(rectTransform.rect.height));
        }

        private void CreateRenderTexture(int width, int height)
        {
            // The previous texture's GPU memory is released before it is replaced.
            if (cameraSource.targetTexture != null)
            {
                cameraSource.targetTexture.Release();
            }
            RenderTextureDescriptor descriptor = new RenderTextureDescriptor(width, height, RenderTextureFormat.DefaultHDR);
            descriptor.autoGenerateMips = false;
            descriptor.dimension = TextureDimension.Tex2D;
            descriptor.sRGB = false;
            descriptor.useMipMap = false;
            // HDR format with 8x MSAA and no mipmaps. allowHDR is turned on so the camera fills
            // the HDR target.
            descriptor.msaaSamples = 8;
            cameraSource.allowHDR = true; 
            cameraSource.targetTexture = new RenderTexture(descriptor);
            if (rawImageDest != null)
            {
                rawImageDest.texture = cameraSource.targetTexture;
            }
            // Runs after every rebuild, because references to the previous texture are no longer
            // current.
            onCreateRenderTextureCallback?.Invoke();
        }
        
        private void DestroyRenderTexture()
        {
            if (rawImageDest != null && rawImageDest.texture != null)
            {
                rawImageDest.texture = null;
            }

            // cameraSource is checked for null because this also runs from OnDestroy.
            if (cameraSource != null && cameraSource.targetTexture != null)
            {
                cameraSource.targetTexture.Release();
                cameraSource.targetTexture = null;
            }
        }
    }
}
