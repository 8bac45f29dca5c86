/*
 * Exposes a Universal Render Pipeline asset to the rest of the application by registering this
 * component under a fixed resource name once the application binding is ready, and unregistering
 * it when destroyed.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace LansaLix
{
    public class GraphicsSettingsResources : MonoBehaviour
    {
        public UniversalRenderPipelineAsset PipelineAsset
        {
            get { return this.pipelineAsset; }
        }

        [SerializeField]
        public UniversalRenderPipelineAsset pipelineAsset;

        public const string ResourceName = "GraphicsSettingsResources";

        private ApplicationBinding appBinding;

        void Start()
        {
            this.appBinding = this.gameObject.FindApplicationBinding(true);

            // Registration waits for the binding's callback; if no binding is found, the component
            // is never registered and OnDestroy skips unregistering.
            this.appBinding?.NotifyWhenAppBound(RegisterSelfAsResource);
        }

        void OnDestroy()
        {
            if(this.appBinding != null)
            {
                this.appBinding.UnRegisterResource(ResourceName, this);
            }
        }

        void RegisterSelfAsResource()
        {
            this.appBinding.RegisterResource(ResourceName, this);
        }
    }
}
