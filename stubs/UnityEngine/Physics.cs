// Stand-in for Unity's physics types (colliders, rigidbodies, RaycastHit, collisions; the engine can't be had here):
// there is no physics world; components hold what is set, and a RaycastHit hits nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public struct RaycastHit
    {
        /// <summary>
        /// Always null here, so every hit reports no collider, whereas Unity gives the collider
        /// that was struck.
        /// </summary>
        public Collider collider => null;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => null;
        public Rigidbody rigidbody => null;
    }

    public struct RaycastHit2D
    {
        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Collider2D collider => null;
        public Rigidbody2D rigidbody => null;
        public Transform transform => null;
        /// <summary>
        /// Because collider is always null in this stub, the conversion is always false, while in
        /// Unity it is true whenever the cast struck something.
        /// </summary>
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactPoint
    {
        public Vector3 point => Vector3.zero;
        public Vector3 normal => Vector3.zero;
        public float separation => 0f;
    }

    public class Collision
    {
        public Rigidbody rigidbody => null;
        public Collider collider => null;
        public Transform transform => null;
        public GameObject gameObject => null;
        public ContactPoint[] contacts => new ContactPoint[0];
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// A zero-size box at the transform's position, unlike Unity, which gives the world-space
        /// box enclosing the collider's shape.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public PhysicMaterial material { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        /// <summary>
        /// Gives back the point unchanged, whereas Unity returns the nearest point on the collider.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => position;
        /// <summary>
        /// Always misses and leaves hitInfo at its default, unlike Unity, which tests the ray
        /// against this collider.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default; return false; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public bool detectCollisions { get; set; } = true;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MovePosition(Vector3 position) => transform.position = position;
        public void Sleep() { }
        /// <summary>
        /// The AddForce and AddExplosionForce overloads do nothing, so velocity changes only when
        /// it is set directly, unlike Unity, which applies the force in the next physics step.
        /// </summary>
        public void AddForce(Vector3 force) { }
        public void AddForce(Vector3 force, ForceMode mode) { }
        public void AddForce(float x, float y, float z) { }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) { }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public PhysicsMaterial2D sharedMaterial { get; set; }
        public Vector2 ClosestPoint(Vector2 position) => position;
    }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 position { get => transform.position; set => transform.position = value; }
        public float rotation { get; set; }
        public Vector2 velocity { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public RigidbodyConstraints2D constraints { get; set; }
        public void MovePosition(Vector2 position) => this.position = position;
        public void AddForce(Vector2 force) { }
        public void AddForce(Vector2 force, ForceMode2D mode) { }
        public void Sleep() { }
    }
}
