/*
 * Particle element for a loot drop that reports its configured kind and can tint its primary and
 * optional secondary particle systems with a rarity color.
 */
using UnityEngine;

namespace LansaLix.Ares
{
    [AddComponentMenu("FxElement LootDrop")]
    public class FxElementLootDrop : FxElement
    {
        public enum ElementType
        {
            Pickup,
            PickupWithRarity
        }

        [Space]
        [SerializeField]
        private ElementType type = ElementType.Pickup;

        [AssertNotNull]
        [SerializeField]
        private ParticleSystem particleEffectPrimary;

        [SerializeField]
        private ParticleSystem particleEffectSecondary;

        public ElementType GetElementType()
        {
            return type;
        }

        public virtual void SetRarityColor(Color rarityColor)
        {
            if (particleEffectPrimary != null)
            {
                // MainModule is a struct, but Unity writes its setters through to the particle
                // system, so assigning to the local copy takes effect. The start color applies
                // only to particles emitted afterwards.
                ParticleSystem.MainModule pmain_a = particleEffectPrimary.main;
                pmain_a.startColor = rarityColor;
            }

            if (particleEffectSecondary != null)
            {
                ParticleSystem.MainModule pmain_b = particleEffectSecondary.main;
                pmain_b.startColor = rarityColor;
            }
        }
    }
}
