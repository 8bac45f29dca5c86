/*
 * Each time the object is enabled, pushes every rigidbody found under it outward with an explosion
 * centred on this object's position, using the serialized force and radius.
 */
using UnityEngine;

namespace LansaLix
{
    public class GibImpulseBlaster : MonoBehaviour
    {
        [SerializeField]
        private float explosionForce;
        [SerializeField]
        private float explosionRadius;

        Rigidbody[] rigidBodies;
        
        private void Awake()
        {
            // Cached once, so only bodies found at Awake are pushed on later enables.
            rigidBodies = GetComponentsInChildren<Rigidbody>();
        }
        
        void OnEnable()
        {
            if (rigidBodies == null)
            {
                return;
            }
            foreach (var rB in rigidBodies) 
            {
                rB.AddExplosionForce(explosionForce, transform.position, explosionRadius);
            }
        }
    }

}
