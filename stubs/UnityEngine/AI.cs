// Stand-in for Unity's UnityEngine.AI (the engine can't be had here): the navmesh build source descriptions that
// the code fills and reads, and their collection from the scene's objects; there is no navmesh baking here.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    /// <summary>
    /// These types hold build source descriptions only. CollectSources walks the scene's components
    /// and turns mesh filters or primitive colliders into sources placed in world space, and the
    /// Bounds overload drops sources whose box misses the given bounds.
    /// </summary>
    public enum NavMeshBuildSourceShape { Mesh = 0, Terrain = 1, Box = 2, Sphere = 3, Capsule = 4, ModifierBox = 5 }

    public enum NavMeshCollectGeometry { RenderMeshes = 0, PhysicsColliders = 1 }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public NavMeshBuildSourceShape shape { get; set; }
        public int area { get; set; }
        public Object sourceObject { get; set; }
        public Component component { get; set; }
    }

    public struct NavMeshBuildMarkup
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
        public bool ignoreFromBuild { get; set; }
        public Transform root { get; set; }
    }

    /// <summary>
    /// Collects the build sources of active objects in the layer mask: the meshes of mesh filters (RenderMeshes), or
    /// box, sphere and capsule colliders (PhysicsColliders) placed at their centre, unscaled, with their scaled size.
    /// Terrains are not collected and markups are not applied.
    /// </summary>
    public static class NavMeshBuilder
    {
        public static void CollectSources(Transform root, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            results.Clear();
            Component[] components = root != null ? root.GetComponentsInChildren<Component>() : Object.FindObjectsOfType<Component>();
            foreach (Component component in components)
            {
                if ((includedLayerMask & (1 << component.gameObject.layer)) == 0) continue;
                Transform t = component.transform;
                NavMeshBuildSource source = new NavMeshBuildSource { transform = t.localToWorldMatrix, area = defaultArea, component = component };
                if (geometry == NavMeshCollectGeometry.RenderMeshes && component is MeshFilter filter && filter.sharedMesh != null)
                {
                    source.shape = NavMeshBuildSourceShape.Mesh;
                    source.sourceObject = filter.sharedMesh;
                }
                else if (geometry == NavMeshCollectGeometry.PhysicsColliders && component is BoxCollider box)
                {
                    source.shape = NavMeshBuildSourceShape.Box;
                    source.transform = Matrix4x4.TRS(t.TransformPoint(box.center), t.rotation, Vector3.one);
                    source.size = Vector3.Scale(box.size, t.lossyScale);
                }
                else if (geometry == NavMeshCollectGeometry.PhysicsColliders && component is SphereCollider sphere)
                {
                    source.shape = NavMeshBuildSourceShape.Sphere;
                    source.transform = Matrix4x4.TRS(t.TransformPoint(sphere.center), t.rotation, Vector3.one);
                    source.size = Vector3.Scale(Vector3.one * (2f * sphere.radius), t.lossyScale);
                }
                else if (geometry == NavMeshCollectGeometry.PhysicsColliders && component is CapsuleCollider capsule)
                {
                    source.shape = NavMeshBuildSourceShape.Capsule;
                    source.transform = Matrix4x4.TRS(t.TransformPoint(capsule.center), t.rotation, Vector3.one);
                    source.size = Vector3.Scale(new Vector3(2f * capsule.radius, capsule.height, 2f * capsule.radius), t.lossyScale);
                }
                else
                {
                    continue;
                }
                results.Add(source);
            }
        }

        /// <summary>
        /// The sources of the whole scene whose world bounds meet includedWorldBounds.
        /// </summary>
        public static void CollectSources(Bounds includedWorldBounds, int includedLayerMask, NavMeshCollectGeometry geometry, int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            CollectSources((Transform)null, includedLayerMask, geometry, defaultArea, markups, results);
            results.RemoveAll(source =>
            {
                Bounds bounds = new Bounds(source.transform.GetPosition(), source.size);
                if (source.sourceObject is Mesh mesh)
                {
                    Vector3[] vertices = mesh.vertices;
                    bounds = new Bounds(vertices.Length > 0 ? source.transform.MultiplyPoint3x4(vertices[0]) : source.transform.GetPosition(), Vector3.zero);
                    foreach (Vector3 vertex in vertices) bounds.Encapsulate(source.transform.MultiplyPoint3x4(vertex));
                }
                Vector3 min = bounds.min, max = bounds.max, includedMin = includedWorldBounds.min, includedMax = includedWorldBounds.max;
                return min.x > includedMax.x || max.x < includedMin.x || min.y > includedMax.y || max.y < includedMin.y || min.z > includedMax.z || max.z < includedMin.z;
            });
        }
    }
}
