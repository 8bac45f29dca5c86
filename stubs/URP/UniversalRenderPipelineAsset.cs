// Stand-in for URP's pipeline asset (UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset):
// it holds its settings; nothing is rendered.
using UnityEngine;

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : ScriptableObject
    {
        public int msaaSampleCount { get; set; } = 1;
    }
}
