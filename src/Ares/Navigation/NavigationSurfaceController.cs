using System;
using System.Collections.Generic;
using System.Linq;
using FixedPointy;
using Newtonsoft.Json;

using LansaLix.Ares.Navigation.Collections;
using LansaLix.Ares.WorldEditor;
using UnityEngine;
using UnityEngine.AI;

using Unity.Mathematics;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace LansaLix.Ares.Navigation
{
    [ExecuteAlways]
    [AddComponentMenu("Navigation/Artemis NavigationSurfaceController", 30)]
    [DefaultExecutionOrder(-102)]
    public class NavigationSurfaceController : MonoBehaviour
    {
        [Space]
        [Header("NavMesh Build Options")]
        [SerializeField]
        private CollectObjects m_CollectObjects;
        public CollectObjects CollectObjects { get => m_CollectObjects; set => m_CollectObjects = value; }

        [SerializeField]
        private float3 m_Size = new Vector3(10f, 10f, 10f);
        public Vector3 Size { get => (Vector3)m_Size; set => m_Size = (float3)value; }

        [SerializeField]
        private float3 m_Center = new Vector3(0f, 2f, 0f);
        public Vector3 Center { get => (Vector3)m_Center; set => m_Center = (float3)value; }

        [SerializeField]
        private NavMeshCollectGeometry m_UseGeometry = NavMeshCollectGeometry.PhysicsColliders;
        public NavMeshCollectGeometry UseGeometry { get => m_UseGeometry; set => m_UseGeometry = value; }

        [SerializeField]
        public LayerMask m_LayerMask = ~0;
        public LayerMask LayerMask { get => m_LayerMask; set => m_LayerMask = value; }

        [SerializeField]
        private DtArea m_DefaultArea = DtArea.Walkable;
        public DtArea DefaultArea { get => m_DefaultArea; set => m_DefaultArea = value; }

        [SerializeField]
        private bool m_UseCustomNavMeshSettings;
        public bool UseCustomBuildSettings { get => m_UseCustomNavMeshSettings; set => m_UseCustomNavMeshSettings = value; }

        [SerializeField]
        private NavMeshBuildSettings m_CustomBuildSettings = NavMeshBuildSettings.Default();
        public NavMeshBuildSettings CustomBuildSettings { get => m_CustomBuildSettings; set => m_CustomBuildSettings = value; }

        [SerializeField]
        private NavAgentSettings m_CustomAgentSettings = NavAgentSettings.Default();
        public NavAgentSettings CustomAgentSettings { get => m_CustomAgentSettings; set => m_CustomAgentSettings = value; }

        private NavigationDisplay _navDisplay;
        private NavigationDisplay NavDisplay
        {
            get
            {
                if(_navDisplay == null)
                {
                    _navDisplay = GetComponentInChildren<NavigationDisplay>(true);
                }

                return _navDisplay;
            }
        }

        private void OnEnable()
        {

        }

        private void OnDisable()
        {
        }

        public void RemoveSurface()
        {
            ClearSurfaceDisplay();
        }

        public void SetSurfaceDisplay(NavMeshClientUtils data)
        {
            if(data.NavMeshTileSet.Count > 0 && NavDisplay != null)
            {
                NavDisplay.SetNavMesh(data);
            }
        }

        public void SetSurfaceDisplay(NavMeshInputDataBuilder input, Bounds sourceBounds)
        {
            if(NavDisplay != null)
            {
                NavDisplay.SetNavMesh(input, sourceBounds);
            }
        }

        public void SetSurfaceDisplay(NavMeshTileSet tiles)
        {
            if(tiles.Count > 0 && NavDisplay != null)
            {
                NavDisplay.SetNavMesh(tiles);
            }
        }

        public void SetSurfaceDisplay(NavMesh navMesh, bool enableBoundingBox = false)
        {
            if(NavDisplay != null)
            {
                NavDisplay.SetNavMesh(navMesh, enableBoundingBox);
            }
        }

        public void ClearSurfaceDisplay()
        {
            if (NavDisplay != null)
            {
                NavDisplay.ClearNavMesh();
            }
        }

        public void ShowSurface(bool show)
        {
            if (NavDisplay != null)
            {
                NavDisplay.ShowNavMesh(show);
            }
        }

        public bool IsShowingSurface()
        {
            return NavDisplay != null && NavDisplay.IsActive;
        }

        public List<NavMeshBuildSource> CollectSourcesAndWalkableBounds(out Bounds navMeshSourcesBounds)
        {
            var sources = CollectSources();
            navMeshSourcesBounds = new Bounds(Center, Abs(Size));
            if (m_CollectObjects == CollectObjects.All || m_CollectObjects == CollectObjects.Children)
            {
                navMeshSourcesBounds = CalculateWalkableWorldBounds(sources);
            }

            return sources;
        }

        private List<NavMeshBuildSource> CollectSources()
        {
            var sources = new List<NavMeshBuildSource>();
            var markups = new List<NavMeshBuildMarkup>();

            if (m_CollectObjects == CollectObjects.All)
            {
                UnityEngine.AI.NavMeshBuilder.CollectSources(null, m_LayerMask, m_UseGeometry, (int)m_DefaultArea, markups, sources);
            }
            else if (m_CollectObjects == CollectObjects.Children)
            {
                UnityEngine.AI.NavMeshBuilder.CollectSources(transform, m_LayerMask, m_UseGeometry, (int)m_DefaultArea, markups, sources);
            }
            else if (m_CollectObjects == CollectObjects.Volume)
            {
                Matrix4x4 localToWorld = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
                var worldBounds = GetWorldBounds(localToWorld, new Bounds(Center, Abs(Size)));
                UnityEngine.AI.NavMeshBuilder.CollectSources(worldBounds, m_LayerMask, m_UseGeometry, (int)m_DefaultArea, markups, sources);
            }

            return sources;
        }

        private bool CollectGeometryFromSources(List<NavMeshBuildSource> sources, NavAgentSettings agentSettings, NavMeshInputDataBuilder collectedInput)
        {
            var markup_Vertices = new List<Vector3>(1024);
            var markup_Indices = new List<int>(1024);
            var markup_UVs = new List<Vector2>(1024);
            NavigationMeshModifier modifier = null;

            var success = true;

            // Collect terrain and natural sources.
            for (int i = 0; i < sources.Count; i++)
            {   
                var source = sources[i];
                markup_Vertices.Clear();
                markup_Indices.Clear();
                markup_UVs.Clear();

                DtArea area = DtArea.Walkable;

                var component = source.component;
                if (component != null)
                {
                    modifier = component.GetComponent<NavigationMeshModifier>();
                    if (modifier != null)
                    {
                        if (modifier.ignoreFromBuild)
                        {
                            continue;
                        }

                        if (modifier.overrideArea)
                        {
                            area = modifier.area;
                        }
                    }
                }

                switch (source.shape)
                {
                    case NavMeshBuildSourceShape.Mesh:
                        if (source.sourceObject == null) 
                            break;

                        var mesh =  source.sourceObject as Mesh;
                        if (mesh == null) 
                            break;

                        var verts = mesh.vertices;
                        var navVerts = new Vector3[verts.Length];
                        for (int j = 0; j < verts.Length; j++)
                        {
                            navVerts[j] = source.transform.MultiplyPoint3x4(verts[j]);
                        }

                        var inds = mesh.triangles;

                        collectedInput.Append(navVerts, inds, area);
                        break;

                    case NavMeshBuildSourceShape.Box:
                        if (component == null || modifier == null) break;

                        if (component is BoxCollider boxCollider)
                        {
                            if (boxCollider && modifier.GenerateBoxMeshGeometry(boxCollider, source.transform, agentSettings.Height, area, markup_Vertices, markup_Indices, markup_UVs))
                            {
                                collectedInput.Append(markup_Vertices, markup_Indices, area);
                            }
                        }
                        break;
                    case NavMeshBuildSourceShape.Capsule:
                        if (component == null || modifier == null) break;

                        if (component is CapsuleCollider capsuleCollider)
                        {
                            if(capsuleCollider.direction != 1)
                            {
                                Log.Error(LogGroups.GameData, $"{capsuleCollider.name}: Navmesh plugin does not currently support capsule shapes aligned along the XZ axis. Set the collider direction to 'Y axis' or switch to a box collider.");

                                success = false;
                                continue;
                            }

                            if(capsuleCollider && modifier.GenerateCapsuleMeshGeometry(capsuleCollider, source.transform, agentSettings.Height, area, markup_Vertices, markup_Indices, markup_UVs))
                            {
                                collectedInput.Append(markup_Vertices, markup_Indices, area);
                            }
                        }
                        break;
                    case NavMeshBuildSourceShape.Sphere:
                        if (component == null || modifier == null) break;

                        if (component is SphereCollider sphereCollider)
                        {
                            if (sphereCollider && modifier.GenerateSphereMeshGeometry(sphereCollider, source.transform, agentSettings.Height, area, markup_Vertices, markup_Indices, markup_UVs))
                            {
                                collectedInput.Append(markup_Vertices, markup_Indices, area);
                            }
                        }
                        break;
                }
            }

            return success;
        }

        private Bounds CalculateWalkableWorldBounds(List<NavMeshBuildSource> sources)
        {
            Matrix4x4 worldToLocal = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            worldToLocal = worldToLocal.inverse;

            NavigationMeshModifier modifier = null;
            Bounds result = default;
            Bounds b = default;

            for (int i = 0; i < sources.Count; ++i)
            {
                // Filter out modifier components marked to ignore in NavMesh bounds calculations
                if (sources[i].component != null)
                {
                    modifier = sources[i].component.GetComponent<NavigationMeshModifier>();
                    if (modifier != null && modifier.ignoreFromBuild)
                    {
                        continue;
                    }
                }

                switch (sources[i].shape)
                {
                    case NavMeshBuildSourceShape.Mesh:
                        {
                            var mesh = sources[i].sourceObject as Mesh;
                            
                            if(mesh is null) 
                                break;

                            if (modifier != null && modifier.area == DtArea.NotWalkable)
                                break;

                            b = GetWorldBounds(worldToLocal * sources[i].transform, mesh.bounds);

                            if (result.size == Vector3.zero)
                                result = b;
                            else
                                result.Encapsulate(GetWorldBounds(worldToLocal * sources[i].transform, mesh.bounds));
                            
                            break;
                        }
                    case NavMeshBuildSourceShape.Terrain:
                        {
                            var terrain = sources[i].sourceObject as TerrainData;
                            if(terrain is null)
                                break;

                            b = GetWorldBounds(
                                worldToLocal * sources[i].transform,
                                new Bounds(0.5f * terrain.size, terrain.size));

                            if (result.size == Vector3.zero)
                                result = b;
                            else
                                result.Encapsulate(b);
                           
                            break;
                        }
                    case NavMeshBuildSourceShape.Box:
                    case NavMeshBuildSourceShape.Sphere:
                    case NavMeshBuildSourceShape.Capsule:
                    case NavMeshBuildSourceShape.ModifierBox:
                        {
                            // We don't have mesh for box sources, but obstacle has shape and its transform defines the bounds
                            if(modifier != null && modifier.area == DtArea.NotWalkable)
                                break;

                            b = GetWorldBounds(worldToLocal * sources[i].transform, new Bounds(Vector3.zero, sources[i].size));
                            if (result.size == Vector3.zero)
                                result = b;
                            else
                                result.Encapsulate(b);

                            break;
                        }
                }
            }

            return result;
        }

        private static Bounds GetWorldBounds(Matrix4x4 mat, Bounds bounds)
        {
            var absAxisX = Abs(mat.MultiplyVector(Vector3.right));
            var absAxisY = Abs(mat.MultiplyVector(Vector3.up));
            var absAxisZ = Abs(mat.MultiplyVector(Vector3.forward));
            var worldPosition = mat.MultiplyPoint(bounds.center);
            var worldSize = absAxisX * bounds.size.x + absAxisY * bounds.size.y + absAxisZ * bounds.size.z;
            return new Bounds(worldPosition, worldSize);
        }

        private static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public void BuildNavigationAsset(bool allowErrorDialog = true)
        {
            var chunkView = GetComponentInParent<ChunkView>();
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public void BuildNavigationAsset(string assetGuid, bool saveAsset = true, bool debugShowGeomSources = false, bool allowErrorDialog = true)
        {
            if (saveAsset && String.IsNullOrEmpty(assetGuid))
                return;

            ClearSurfaceDisplay();

            var sources = CollectSourcesAndWalkableBounds(out Bounds navMeshBounds);

            // Check if we have anything to build with (empty string needed in case user renames asset and it's invalid)
            if (sources.Count == 0)
                return;

            var buildSettings = NavMeshBuildSettings.Default();
            var agentSettings = NavAgentSettings.Default();

            if (m_UseCustomNavMeshSettings)
            {
                buildSettings = m_CustomBuildSettings;
                agentSettings = m_CustomAgentSettings;
            }

            // All in one input manager used for build and debug display
            var boundingBox = navMeshBounds.ToDtBoundingBox();

            using (var input = new NavMeshInputDataBuilder(new NavMeshTileBounds(int2.zero, boundingBox)))
            {
                if (!CollectGeometryFromSources(sources, agentSettings, input))
                    return;

                var builder = new NavMeshBuilder(buildSettings, agentSettings);
                if (builder.BuildFromSingleInput(input.ToBuildInputData()))
                {
                    switch (builder.BuildSettings.TileSetType)
                    {
                        case NavMeshTileSetType.DetourTileSet:
                            {
                                if (saveAsset)
                                {
                                    builder.TileSet.geomBounds = boundingBox;
                                    WorldStateNavigation.SaveNavMeshTileSet(assetGuid, builder.TileSet);
                                }
                                
                                if (debugShowGeomSources)
                                {
                                    SetSurfaceDisplay(input, navMeshBounds);
                                }
                                else
                                {
                                    // We need to store the bounds for client side navmeshes so we can tell their extents on client
                                    builder.TileSet.geomBounds = boundingBox;

                                    SetSurfaceDisplay(builder.TileSet);
                                }
                                break;
                            }
                        case NavMeshTileSetType.DetourCachedTileSet:
                            {
                                // We need to store the bounds for client side navmeshes so we can tell their extents on client
                                if (saveAsset)
                                {
                                    builder.CachedTileSet.geomBounds = boundingBox;
                                    WorldStateNavigation.SaveNavMeshCachedTileSet(assetGuid, builder.CachedTileSet);
                                }

                                using (var navMesh = WorldStateNavigation.Client.CreateNavMesh_Editor(DtNavMeshParams.Default(), DtTileCacheParams.Default(), builder.CachedTileSet, FixVec3.Zero, assetGuid, new EntityHandle(0), true))
                                {
                                    if (debugShowGeomSources)
                                    {
                                        SetSurfaceDisplay(input, navMeshBounds);
                                    }
                                    else
                                    {
                                        SetSurfaceDisplay(navMesh, true);
                                    }
                                }

                                break;
                            }
                    }
                }
            }
        }
  

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public void ShowNavigationAssetGeomInputs()
        {
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        public void BuildNavigationTestData()
        {
            var sources = CollectSourcesAndWalkableBounds(out Bounds tileBounds);

            // Check if we have anything to build with (empty string needed in case user renames asset and it's invalid)
            if (sources.Count == 0)
                return;

            var buildSettings = NavMeshBuildSettings.Default();
            var agentSettings = NavAgentSettings.Default();

            if (m_UseCustomNavMeshSettings)
            {
                buildSettings = m_CustomBuildSettings;
                agentSettings = m_CustomAgentSettings;
            }

            // All in one input manager used for build and debug display
            using (var input = new NavMeshInputDataBuilder(new NavMeshTileBounds(int2.zero, tileBounds.ToDtBoundingBox())))
            {
                CollectGeometryFromSources(sources, agentSettings, input);

                // treat generic source as DetourTileSet data for now (we may want to add baking serialization for source (FBX mesh?))
                buildSettings.TileSetType = NavMeshTileSetType.DetourTileSet;
                var builder = new NavMeshBuilder(buildSettings, agentSettings);
                if (builder.BuildFromSingleInput(input.ToBuildInputData()))
                {
                    var utils = new NavMeshClientUtils();
                    utils.SetTiles(builder.TileSet);
                    utils.SaveNavMeshTestGeometry();
                }
            }
        }

        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void DisplayBuildError(string title, string message, bool allowErrorDialog = true)
        {
            string errorMessage = "[BuildNavigationAsset] " + title + " " + message;

            Log.Error(LogGroups.GameData, errorMessage);

#if UNITY_EDITOR
            if (allowErrorDialog && Application.isBatchMode == false)
            {
                EditorUtility.DisplayDialog(title, message, "OK");
            }
#endif        
        }
    }

    public static class NavTypeExtensions
    {
        public static DtBoundingBox ToDtBoundingBox(this Bounds source)
        {
            return new DtBoundingBox(source.min.ToFixVec3(), source.max.ToFixVec3());
        }
        
        public static Bounds ToUnityBounds(this DtBoundingBox source, Vector3 center)
        {
            // Raycasting may need a larger area to query within
            var size = (source.max - source.min).ToVector3();
            size.y++;
            return new Bounds(center, size);
        }
        
        public static Bounds ToUnityBounds(this DtBoundingBox source)
        {
            var dest = new Bounds();
            dest.min = source.min.ToVector3();
            dest.max = source.max.ToVector3();
            return dest;
        }

    }
    

    [Serializable]
    public class NavMeshClientUtils
    {
        public byte[] InputVerts;
        public byte[] InputIndices;

        public List<byte[]> NavMeshTileSet = new List<byte[]>();
        private const string TestData_SubDirectory = @"Resources/NavTest";
        private const string TestData_DefaultFilename = "TestDataNavMesh.bytes";

        #region Inputs

        public void SetInputs(Mesh mesh)
        {
            InputVerts = mesh.vertices.ToByteArray();
            InputIndices = mesh.triangles.ToByteArray();
        }

        public void SetInputs(Vector3[] vertices, int[] indices)
        {
            InputVerts = vertices.ToByteArray();
            InputIndices = indices.ToByteArray();
        }

        public void AppendInputs(Vector3[] vertices, int[] indices)
        {
            var addVerts = vertices.ToByteArray();
            if (InputVerts == null)
            {
                InputVerts = addVerts;
            }
            else
            {
                var oldSize = InputVerts.Length;
                Array.Resize(ref InputVerts, InputVerts.Length + addVerts.Length);
                Array.Copy(addVerts, 0, InputVerts, oldSize, addVerts.Length);
            }

            var addIndices = indices.ToByteArray();
            if (InputIndices == null)
            {
                InputIndices = addIndices;
            }
            else
            {
                var oldSize = InputIndices.Length;
                Array.Resize(ref InputIndices, InputIndices.Length + addIndices.Length);
                Array.Copy(addIndices, 0, InputIndices, oldSize, addIndices.Length);
            }
        }

        public void GetInputs(out FixVec3[] vertices, out int[] indices)
        {
            var floatVerts = InputVerts.ToArray<Vector3>();
            vertices = new FixVec3[floatVerts.Length];
            for (int i = 0; i < floatVerts.Length; i++)
            {
                vertices[i] = floatVerts[i].ToFixVec3();
            }
            indices = InputIndices.ToArray<int>();
        }
        #endregion

        #region Tiles
        public void SetTiles(NavMeshTileSet tiles)
        {
            NavMeshTileSet.Clear();
            foreach (var tile in tiles.Values)
            {
                NavMeshTileSet.Add(tile.Data);
            }
        }

        public void GetTileSetGeometry(NavNativeList<FixVec3> vertices, NavNativeList<int> indices)
        {
            var scratchVerts = new NavNativeList<FixVec3>(2);
            var scratchIndices = new NavNativeList<int>(2);

            foreach (var tileData in NavMeshTileSet)
            {
                var tile = new NavMeshTile { Data = tileData };
                tile.GetTileGeometry(scratchVerts, scratchIndices);

                int vertexIndexBias = vertices.Length;
                for(int i = 0; i < scratchVerts.Length; i++)
                {
                    vertices.Add(scratchVerts[i]);
                }
                for (int j = 0; j < scratchIndices.Length; j++)
                {
                    indices.Add(scratchIndices[j] + vertexIndexBias);
                }
                scratchVerts.Clear();
                scratchIndices.Clear();
            }

            scratchVerts.Dispose();
            scratchIndices.Dispose();
        }

        public Mesh ToMesh()
        {
            var verts = new NavNativeList<FixVec3>(2);
            var indices = new NavNativeList<int>(2);
            GetTileSetGeometry(verts, indices);

            var meshVerts = new Vector3[verts.Length];
            for (int i = 0; i < verts.Length; i++)
            {
                meshVerts[i] = verts[i].ToVector3();
            }
            var dest = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt16, vertices = meshVerts, uv = new Vector2[meshVerts.Length], triangles = indices.ToArray<int>() };
            dest.RecalculateBounds();
            dest.RecalculateNormals();

            verts.Dispose();
            indices.Dispose();

            return dest;
        }

        public static Mesh ToMesh(NavMeshInputDataBuilder input)
        {
            var meshVerts = new Vector3[input.Vertices.Length];
            for (int i = 0; i < input.Vertices.Length; i++)
            {
                meshVerts[i] = input.Vertices[i].ToVector3();
            }

            var dest = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt16, vertices = meshVerts, uv = new Vector2[meshVerts.Length], triangles = input.Indices.ToArray<int>() };
            dest.RecalculateBounds();
            dest.RecalculateNormals();

            return dest;
        }

        public static Mesh ToMesh(NavMeshTileSet tiles)
        {
            var data = new NavMeshClientUtils();
            data.SetTiles(tiles);
            return data.ToMesh();
        }

        public static Mesh ToMesh(NavMesh navmesh)
        {
            var verts = new NavNativeList<FixVec3>(2);
            var indices = new NavNativeList<int>(2);

            var dest = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt16 };
           
            if(navmesh.GetUnmanagedTileSetGeometry(verts, indices))
            {
                var meshVerts = new Vector3[verts.Length];
                for (int i = 0; i < verts.Length; i++)
                {
                    meshVerts[i] = verts[i].ToVector3();
                }
                dest.vertices = meshVerts;
                dest.uv = new Vector2[meshVerts.Length];
                dest.triangles = indices.ToArray<int>();
                dest.RecalculateBounds();
                dest.RecalculateNormals();

                Log.Info(LogGroups.GameData, $"Displaying NavMesh ({navmesh.NavMeshId}): Type = {navmesh.NavMeshType}  Verts = {verts.Length}  Triangles = {indices.Length}");
            }

            verts.Dispose();
            indices.Dispose();
            return dest;
        }

        #endregion

        #region Debugging & Testing
        private static string GetDirectory()
        {
            if (String.IsNullOrEmpty(TestData_SubDirectory) == true)
            {
                throw new Exception("Path is null");
            }

            var fullPath = System.IO.Path.Combine(Application.dataPath, TestData_SubDirectory);
            if (!System.IO.Directory.Exists(fullPath))
            {
                System.IO.Directory.CreateDirectory(fullPath);
            }

            return fullPath;
        }

        private static string GetPath(string filename = null)
        {
            var file = String.IsNullOrEmpty(filename) ? TestData_DefaultFilename : filename;
            return System.IO.Path.Combine(GetDirectory(), file);
        }

        public static NavMeshClientUtils LoadNavMeshTestGeometry()
        {
            NavMeshClientUtils dest;

            var json = System.IO.File.ReadAllText(GetPath());
            dest = JsonConvert.DeserializeObject<NavMeshClientUtils>(json);

            return dest;
        }

        public void SaveNavMeshTestGeometry(string filename = null)
        {
            var json = JsonConvert.SerializeObject(this);
            System.IO.File.WriteAllText(GetPath(filename), json);
        }

        public void BuildAndSaveNavMeshTestGeometry(string filename = null)
        {
            var buildSettings = NavMeshBuildSettings.Default();
            var agentSettings = NavAgentSettings.Default();

            // Build navmesh from our manually typed input triangles
            // Adding override to default NavMesh area - otherwise query returns no walkable quads!
            var builder = new NavMeshBuilder(buildSettings, agentSettings);
            GetInputs(out FixVec3[] verts, out int[] indices);
            var data = new NavMeshInputDataBuilder(new NavMeshTileBounds());
            data.Append(verts, indices, DtArea.Walkable);
            builder.BuildFromSingleInput(data.ToBuildInputData());

            NavMeshTileSet = builder.TileSet.Values.Select(t => t.Data).ToList();
            SaveNavMeshTestGeometry(filename);
            data.Dispose();
        }


        #endregion
    }
    

}
