/*
 * Tracks one renderer's shared material asset and an optional per-renderer instance of it, so
 * callers can swap materials while keeping the instance in step. The constructor records the
 * current shared material and adopts an existing instance. The Material setter changes the asset
 * and, when instancing is on, takes a fresh instance through renderer.material. Destroy puts the
 * asset back and passes the instance to CoreUtil.SetMaterialInstance with null.
 */
using UnityEngine;

namespace LansaLix
{
    public sealed class RendererMaterial
    {
        private Renderer renderer;
        private Material materialAsset;
        private Material materialInstance;
        private bool instanced;

        public RendererMaterial(Renderer setRenderer, bool setInstanced = true, bool makeInstanced = false)
        {
            renderer = setRenderer;
            instanced = setInstanced;
            materialAsset = renderer.sharedMaterial;
            // Reading renderer.material creates an instance in Unity, so it is read only when the
            // renderer already has one.
            if (CoreUtil.IsMaterialInstanced(renderer))
            {
                materialInstance = renderer.material;
            }

            if (makeInstanced)
            {
                MakeInstanced();
            }
        }
        public static RendererMaterial GetOrCreate(ref RendererMaterial rendererMaterial, Renderer renderer, bool instanced = true, bool makeInstanced = false)
        {
            return GetOrCreateCanBeNull(ref rendererMaterial, renderer, instanced, makeInstanced);
        }
        /// <summary>
        /// Creates lazily into the caller's field; a null renderer leaves the field null, so the
        /// result can be null.
        /// </summary>
        public static RendererMaterial GetOrCreateCanBeNull(ref RendererMaterial rendererMaterial, Renderer renderer, bool instanced = true, bool makeInstanced = false)
        {
            if (rendererMaterial == null && renderer != null)
            {
                rendererMaterial = new RendererMaterial(renderer, instanced, makeInstanced);
            }
            return rendererMaterial;
        }

        public Renderer Renderer
        {
            get { return renderer; }
        }

        public bool IsInstanced
        {
            get { return materialInstance != null; }
        }

        public Material MaterialAsset
        {
            get { return materialAsset; }
        }

        public Material Material
        {
            get
            {
                // The instance wins over the asset; in development builds a warning flags a
                // renderer whose sharedMaterial no longer matches what this wrapper tracks.
                Material materialToReturn = materialInstance != null ? materialInstance : materialAsset;

                if (CoreUtilShared.IsDevelopmentBuild() && renderer != null && materialToReturn != renderer.sharedMaterial)
                {
                    Log.Warning(LogGroups.Engine, "RenderMaterial unexpected material [DDI] " + materialToReturn?.name + ", is " + renderer.sharedMaterial?.name + ".  sharedMaterial may have been set by code outside RendererMaterial.");
                }

                return materialToReturn;
            }
            set
            {
                if (renderer != null)
                {
                    if (value == null)
                    {
                        renderer.sharedMaterial = null;
                        materialAsset = null;
                        CoreUtil.SetMaterialInstance(ref materialInstance, null);
                    }
                    else if (materialAsset != value || (instanced && materialInstance == null))
                    {
                        // Reached when the asset changes, or when instancing is wanted but no
                        // instance exists yet; assigning the same asset otherwise does nothing.
                        renderer.sharedMaterial = value;
                        materialAsset = value;
                        if (instanced)
                        {
                            // Once sharedMaterial is set, renderer.material yields a per-renderer
                            // copy of the new asset.
                            CoreUtil.SetMaterialInstance(ref materialInstance, renderer.material);
                        }
                    }
                }
            }
        }

        public void MakeInstanced()
        {
            instanced = true;
            // Reassigning the current asset with instanced now true takes the setter's instancing
            // branch.
            Material = materialAsset;
        }
        public void Destroy()
        {
            if (renderer != null)
            {
                renderer.sharedMaterial = materialAsset;
            }
            CoreUtil.SetMaterialInstance(ref materialInstance, null);
        }
    }
}
