using UnityEngine;
using LansaLix.Ares.SharedSOs;

namespace LansaLix.Ares
{
    /// <summary>
    /// Placed on an entity prefab, or on an actor embedded in a cinematic, to name the data asset
    /// the entity is made from. An embedded alias stands in for an entity that already exists in
    /// the world rather than spawning its own.
    /// </summary>
    public class EntityPrefabLink : MonoBehaviour
    {
        [SerializeField]
        private BaseData baseData;

        [SerializeField]
        private bool isEmbeddedEntityAlias;

        public BaseData BaseData => baseData;
        public bool IsEmbeddedEntityAlias => isEmbeddedEntityAlias;
    }
}
