using System;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// A flat nine-sliced quad in the XZ plane, centred on x and starting at z 0: the borders keep
    /// their size and texture area while the middle stretches. Generate it once, then AdjustSize
    /// moves the vertices for a new width and length without rebuilding.
    /// </summary>
    [Serializable]
    public sealed class TextureSlicedMesh
    {
        [SerializeField] private float borderLeft = 0f;
        [SerializeField] private float borderRight = 0f;
        [SerializeField] private float borderStart = 0f;
        [SerializeField] private float borderEnd = 0f;
        /// <summary>
        /// Texture coordinates of the borders: x left, y right, z start, w end (0 to 1).
        /// </summary>
        [SerializeField] private Vector4 uvBorders = Vector4.zero;

        public Mesh GenerateMesh(float width, float length)
        {
            float[] us = { 0f, uvBorders.x, 1f - uvBorders.y, 1f };
            float[] vs = { 0f, uvBorders.z, 1f - uvBorders.w, 1f };

            var vertices = new Vector3[16];
            var uvs = new Vector2[16];
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    uvs[(j * 4) + i] = new Vector2(us[i], vs[j]);
                }
            }
            SetPositions(vertices, width, length);

            var triangles = new int[9 * 6];
            int t = 0;
            for (int j = 0; j < 3; j++)
            {
                for (int i = 0; i < 3; i++)
                {
                    int a = (j * 4) + i;
                    triangles[t++] = a;
                    triangles[t++] = a + 4;
                    triangles[t++] = a + 1;
                    triangles[t++] = a + 1;
                    triangles[t++] = a + 4;
                    triangles[t++] = a + 5;
                }
            }

            var mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        public void AdjustSize(Mesh mesh, float width, float length)
        {
            Vector3[] vertices = mesh.vertices;
            if (vertices.Length != 16)
            {
                return;
            }
            SetPositions(vertices, width, length);
            mesh.vertices = vertices;
            mesh.RecalculateBounds();
        }

        /// <summary>
        /// When the size is smaller than both borders together, the borders shrink evenly.
        /// </summary>
        private void SetPositions(Vector3[] vertices, float width, float length)
        {
            float absWidth = Mathf.Abs(width);
            float scaleX = (borderLeft + borderRight) > absWidth && (borderLeft + borderRight) > 0f ? absWidth / (borderLeft + borderRight) : 1f;
            float scaleZ = (borderStart + borderEnd) > length && (borderStart + borderEnd) > 0f ? length / (borderStart + borderEnd) : 1f;
            float sign = width < 0f ? -1f : 1f;
            float halfWidth = absWidth * 0.5f;

            float[] xs = { -halfWidth, -halfWidth + (borderLeft * scaleX), halfWidth - (borderRight * scaleX), halfWidth };
            float[] zs = { 0f, borderStart * scaleZ, length - (borderEnd * scaleZ), length };
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < 4; i++)
                {
                    vertices[(j * 4) + i] = new Vector3(xs[i] * sign, 0f, zs[j]);
                }
            }
        }
    }
}
