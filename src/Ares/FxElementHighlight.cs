/*
 * Switches a highlight on a particle system by writing either a float or a color shader property
 * on its renderer's material, using separate serialized on and off values. Initialisation resolves
 * the renderer and marks the element valid only when that material has the named property.
 * SetHighlight then applies the chosen value and reports whether it could.
 */
using UnityEngine;
using UnityEngine.Rendering;


namespace LansaLix.Ares
{
    [AddComponentMenu("FxElement Highlight")]
    public class FxElementHighlight : FxElement
    {
        [Tooltip("Use ParticleSystem Renderer, if present, to implement highlighting")]
        [SerializeField]
        private ParticleSystem particleEffect;

        [Space]
        [SerializeField]
        [Tooltip("Use this Shader Param, if present, to implement highlighting")]
        public string shaderPropertyName = string.Empty;
        /// <summary>
        /// Chooses which pair of on and off values SetHighlight writes.
        /// </summary>
        [Tooltip("Type of 'shaderPropertyName'")]
        [SerializeField]
        private MaterialPropertyType shaderPropertyType = MaterialPropertyType.Float;
        [SerializeField]
        private float floatValueOff;
        [SerializeField]
        private float floatValueOn;
        [ColorUsage(true, true)]
        [SerializeField]
        private Color colorValueOff;
        [ColorUsage(true, true)]
        [SerializeField]
        private Color colorValueOn;

        [Space]
        [Tooltip("Explicitly turn off this highlighter")]
        [SerializeField]
        private bool disable;

        /// <summary>
        /// True only after init found a renderer material with the named property. Nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool IsValid
        {
            get;
            private set;
        }

        public int ShaderPropertyID
        {
            get;
            private set;
        }

        // PARTICLE

        private ParticleSystemRenderer particleRenderer;

        // COMMAND

        public bool SetHighlight(bool active)
        {
            // Returns false and changes nothing when disabled or not validated. Otherwise it
            // returns true, even for a property type other than Float or Color, which writes
            // nothing.
            if (disable == false &&
                IsValid)
            {
                switch (shaderPropertyType)
                {
                    case MaterialPropertyType.Float:
                        if (active)
                        {
                            particleRenderer?.material.SetFloat(shaderPropertyName, floatValueOn);
                        }
                        else
                        {
                            particleRenderer?.material.SetFloat(shaderPropertyName, floatValueOff);
                        }

                        break;

                    case MaterialPropertyType.Color:
                        if (active)
                        {
                            particleRenderer?.material.SetColor(shaderPropertyName, colorValueOn);
                        }
                        else
                        {
                            particleRenderer?.material.SetColor(shaderPropertyName, colorValueOff);
                        }

                        break;
                }

                return true;
            }

            return false;
        }

        // COMMON INTERFACE

        public override void VfxSystemInitController(
            FxController parent = null)
        {
            // Without a name the ID stays 0, which the validity check below treats as unset.
            if (string.IsNullOrEmpty(shaderPropertyName) == false)
            {
                ShaderPropertyID = Shader.PropertyToID(shaderPropertyName);
            }

            if (particleEffect != null)
            {
                // Searches the particle object and its children for the renderer.
                particleRenderer = particleEffect.GetComponentInChildren<ParticleSystemRenderer>();

                if (particleRenderer.material != null &&
                    ShaderPropertyID != 0 &&
                    particleRenderer.material.HasProperty(ShaderPropertyID))
                {
                    IsValid = true;
                }
            }

            // Base initialisation runs last, after validity is settled.
            base.VfxSystemInitController(parent);
        }
    }
}
