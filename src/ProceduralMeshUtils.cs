/*
 * Generates vertex positions, uvs and triangle indices for rings, planes, boxes, cylinders and
 * spheres. Each shape is laid out as rows of vertices. Most shapes hand each rectangular block of
 * those rows to AddGridIndices, whose triangle order sets which way the surface faces. The ring
 * instead stitches together two edges that can have different segment counts. CreateRing and
 * CreatePlane write straight into a Mesh through SetMesh, which also rebuilds normals and bounds;
 * the box, cylinder and sphere builders only fill the caller's lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LansaLix
{
    /// <summary>
    /// Builds simple meshes in code. Flat shapes (rings, planes) lie in the XZ plane facing up;
    /// the solids fill vertex, index and uv lists, which are cleared first.
    /// </summary>
    public static class ProceduralMeshUtils
    {
        /// <summary>
        /// A flat ring, or a disc when innerRadius is 0, over angleRange radians from startAngle.
        /// Each edge has its own segment count. With planarUVs the uvs map the whole disc of
        /// outerRadius onto the texture; otherwise u runs along the arc and v from inner to outer
        /// edge.
        /// </summary>
        public static void CreateRing(Mesh mesh, float innerRadius, float outerRadius, int innerSegments, int outerSegments, float startAngle, float angleRange, bool planarUVs = false)
        {
            // Counts below 1 become 1, so each edge keeps at least its two end vertices and the
            // divisions in the walk below never divide by zero.
            innerSegments = Mathf.Max(innerSegments, 1);
            outerSegments = Mathf.Max(outerSegments, 1);

            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var indices = new List<int>();

            // The inner edge fills indices 0 to innerSegments with v 0, and the outer edge follows
            // with v 1. Both edges get outerRadius as the planar uv scale, so they share one
            // mapping. With innerRadius 0 the inner edge collapses onto the centre, and the
            // triangles that advance it have no area.
            AddRingEdge(vertices, uvs, innerRadius, outerRadius, innerSegments, startAngle, angleRange, 0f, planarUVs);
            AddRingEdge(vertices, uvs, outerRadius, outerRadius, outerSegments, startAngle, angleRange, 1f, planarUVs);

            // Walks both edges together, always advancing the edge that lags behind in angle.
            int inner = 0;
            int outer = 0;
            // The outer edge's first vertex comes right after the innerSegments + 1 inner ones.
            int outerStart = innerSegments + 1;
            while (inner < innerSegments || outer < outerSegments)
            {
                float innerNext = (float)(inner + 1) / innerSegments;
                float outerNext = (float)(outer + 1) / outerSegments;
                // Each pass adds one triangle, so the ring gets innerSegments + outerSegments
                // triangles, and a tie advances the inner edge. Example with 1 inner and 2 outer
                // segments (outerStart 2): 1 > 0.5 adds (0, 3, 2) and advances outer. The tie 1 =
                // 1 then adds (0, 1, 3). With the inner edge done, (1, 4, 3) closes the ring.
                if (outer >= outerSegments || (inner < innerSegments && innerNext <= outerNext))
                {
                    indices.Add(inner);
                    indices.Add(inner + 1);
                    indices.Add(outerStart + outer);
                    inner++;
                }
                else
                {
                    indices.Add(inner);
                    indices.Add(outerStart + outer + 1);
                    indices.Add(outerStart + outer);
                    outer++;
                }
            }

            SetMesh(mesh, vertices, indices, uvs);
        }

        /// <summary>
        /// Appends segments + 1 vertices from startAngle to startAngle + angleRange. For a full
        /// turn the last vertex lands on the first but keeps its own uv, so the texture gets a seam
        /// there.
        /// </summary>
        private static void AddRingEdge(List<Vector3> vertices, List<Vector2> uvs, float radius, float outerRadius, int segments, float startAngle, float angleRange, float v, bool planarUVs)
        {
            for (int i = 0; i <= segments; i++)
            {
                float t = (float)i / segments;
                float angle = startAngle + (t * angleRange);
                var position = new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
                vertices.Add(position);
                // The outerRadius check keeps a zero-sized ring from dividing by zero; such a ring
                // falls back to arc uvs. Example of the planar mapping: a point at (outerRadius,
                // 0, 0) gets uv (1, 0.5).
                if (planarUVs && outerRadius > 0f)
                {
                    uvs.Add(new Vector2((position.x / outerRadius * 0.5f) + 0.5f, (position.z / outerRadius * 0.5f) + 0.5f));
                }
                else
                {
                    uvs.Add(new Vector2(t, v));
                }
            }
        }

        /// <summary>
        /// A grid of width by length, centred on x and starting at z 0, moved by offset (x, z). A
        /// negative width mirrors the plane, which turns it to face down.
        /// </summary>
        public static void CreatePlane(Mesh mesh, float width, float length, int widthSegments, int lengthSegments, Vector2 offset)
        {
            widthSegments = Mathf.Max(widthSegments, 1);
            lengthSegments = Mathf.Max(lengthSegments, 1);

            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var indices = new List<int>();

            // Vertices go row by row, with z in the outer loop and x in the inner one, which is
            // the layout AddGridIndices expects with widthSegments as its column count.
            for (int z = 0; z <= lengthSegments; z++)
            {
                float v = (float)z / lengthSegments;
                for (int x = 0; x <= widthSegments; x++)
                {
                    float u = (float)x / widthSegments;
                    // Both x and z span their size centred on the origin before offset moves them,
                    // with offset.y going to z. Example: width 2 with 1 segment and a zero offset
                    // puts x at -1 and 1.
                    vertices.Add(new Vector3(((u - 0.5f) * width) + offset.x, 0f, ((v - 0.5f) * length) + offset.y));
                    uvs.Add(new Vector2(u, v));
                }
            }
            AddGridIndices(indices, 0, widthSegments, lengthSegments);

            SetMesh(mesh, vertices, indices, uvs);
        }

        /// <summary>
        /// A box of size x, y, z centred on the origin, each face split into a grid.
        /// </summary>
        public static void CreateBox(List<Vector3> vertices, List<int> indices, List<Vector2> uvs, float sizeX, float sizeY, float sizeZ, int segmentsX, int segmentsY, int segmentsZ)
        {
            vertices.Clear();
            indices.Clear();
            uvs.Clear();

            // Every face gets its own vertices, not shared with its neighbours, so each face
            // carries its own 0 to 1 uvs. Example: one segment per axis gives 6 × 4 = 24 vertices
            // and 36 indices.
            Vector3 half = new Vector3(sizeX, sizeY, sizeZ) * 0.5f;
            // Each face: its centre direction and the two axes its grid spans.
            AddBoxFace(vertices, indices, uvs, new Vector3(0, 0, -half.z), new Vector3(sizeX, 0, 0), new Vector3(0, sizeY, 0), segmentsX, segmentsY);
            AddBoxFace(vertices, indices, uvs, new Vector3(0, 0, half.z), new Vector3(-sizeX, 0, 0), new Vector3(0, sizeY, 0), segmentsX, segmentsY);
            AddBoxFace(vertices, indices, uvs, new Vector3(-half.x, 0, 0), new Vector3(0, 0, -sizeZ), new Vector3(0, sizeY, 0), segmentsZ, segmentsY);
            AddBoxFace(vertices, indices, uvs, new Vector3(half.x, 0, 0), new Vector3(0, 0, sizeZ), new Vector3(0, sizeY, 0), segmentsZ, segmentsY);
            AddBoxFace(vertices, indices, uvs, new Vector3(0, half.y, 0), new Vector3(sizeX, 0, 0), new Vector3(0, 0, sizeZ), segmentsX, segmentsZ);
            AddBoxFace(vertices, indices, uvs, new Vector3(0, -half.y, 0), new Vector3(sizeX, 0, 0), new Vector3(0, 0, -sizeZ), segmentsX, segmentsZ);
        }

        private static void AddBoxFace(List<Vector3> vertices, List<int> indices, List<Vector2> uvs, Vector3 center, Vector3 axisU, Vector3 axisV, int segmentsU, int segmentsV)
        {
            segmentsU = Mathf.Max(segmentsU, 1);
            segmentsV = Mathf.Max(segmentsV, 1);
            // start is the index of this face's first vertex. AddGridIndices offsets by it so the
            // face's triangles point at the face's own vertices rather than at the first face's.
            int start = vertices.Count;
            for (int j = 0; j <= segmentsV; j++)
            {
                float v = (float)j / segmentsV;
                for (int i = 0; i <= segmentsU; i++)
                {
                    float u = (float)i / segmentsU;
                    vertices.Add(center + (axisU * (u - 0.5f)) + (axisV * (v - 0.5f)));
                    uvs.Add(new Vector2(u, v));
                }
            }
            AddGridIndices(indices, start, segmentsU, segmentsV);
        }

        /// <summary>
        /// A cylinder (or cone) standing on the origin, height tall, with optional caps.
        /// </summary>
        public static void CreateCylinder(List<Vector3> vertices, List<int> indices, List<Vector2> uvs, float radiusBottom, float radiusTop, float height, int radialSegments, int heightSegments, bool withCaps)
        {
            vertices.Clear();
            indices.Clear();
            uvs.Clear();

            // At least 3 radial segments keep the cross-section a polygon with area.
            radialSegments = Mathf.Max(radialSegments, 3);
            heightSegments = Mathf.Max(heightSegments, 1);

            for (int j = 0; j <= heightSegments; j++)
            {
                float v = (float)j / heightSegments;
                float radius = Mathf.Lerp(radiusBottom, radiusTop, v);
                for (int i = 0; i <= radialSegments; i++)
                {
                    float u = (float)i / radialSegments;
                    float angle = u * Mathf.PI * 2f;
                    // Column radialSegments repeats column 0's position with u 1, so the texture
                    // wraps once around. A radius of 0 at one end makes a cone whose tip row
                    // collapses to a point.
                    vertices.Add(new Vector3(Mathf.Cos(angle) * radius, v * height, Mathf.Sin(angle) * radius));
                    uvs.Add(new Vector2(u, v));
                }
            }
            AddGridIndices(indices, 0, radialSegments, heightSegments);

            if (withCaps)
            {
                // The caps add their own centre and rim vertices after the side rows, so the cap
                // rim does not share vertices with the side.
                AddCylinderCap(vertices, indices, uvs, radiusBottom, 0f, radialSegments, false);
                AddCylinderCap(vertices, indices, uvs, radiusTop, height, radialSegments, true);
            }
        }

        private static void AddCylinderCap(List<Vector3> vertices, List<int> indices, List<Vector2> uvs, float radius, float y, int radialSegments, bool facingUp)
        {
            int center = vertices.Count;
            vertices.Add(new Vector3(0f, y, 0f));
            uvs.Add(new Vector2(0.5f, 0.5f));
            for (int i = 0; i <= radialSegments; i++)
            {
                float angle = (float)i / radialSegments * Mathf.PI * 2f;
                float cos = Mathf.Cos(angle);
                float sin = Mathf.Sin(angle);
                vertices.Add(new Vector3(cos * radius, y, sin * radius));
                // Rim uvs use the unit circle whatever the radius, so the texture fills the cap's
                // disc.
                uvs.Add(new Vector2((cos * 0.5f) + 0.5f, (sin * 0.5f) + 0.5f));
            }
            for (int i = 0; i < radialSegments; i++)
            {
                int a = center + 1 + i;
                int b = a + 1;
                indices.Add(center);
                // Swapping a and b flips the fan. With the rim running from +x towards +z, the
                // order (center, a, b) faces down for the bottom cap and (center, b, a) faces up
                // for the top.
                indices.Add(facingUp ? b : a);
                indices.Add(facingUp ? a : b);
            }
        }

        /// <summary>
        /// A sphere, or part of one: phi runs around the y axis, theta down from the top, both in
        /// radians.
        /// </summary>
        public static void CreateSphere(List<Vector3> vertices, List<int> indices, List<Vector2> uvs, float radius, int widthSegments, int heightSegments, float phiStart, float phiLength, float thetaStart, float thetaLength)
        {
            vertices.Clear();
            indices.Clear();
            uvs.Clear();

            // At least 2 rows, so a full sphere has a ring between its poles.
            widthSegments = Mathf.Max(widthSegments, 3);
            heightSegments = Mathf.Max(heightSegments, 2);

            for (int j = 0; j <= heightSegments; j++)
            {
                float v = (float)j / heightSegments;
                float theta = thetaStart + (v * thetaLength);
                for (int i = 0; i <= widthSegments; i++)
                {
                    float u = (float)i / widthSegments;
                    float phi = phiStart + (u * phiLength);
                    // Theta 0 gives the top point (0, radius, 0) and theta π the bottom. The
                    // negated x makes growing phi and theta wind AddGridIndices' triangles
                    // outward. On a full sphere the first and last rows collapse to poles, so one
                    // of the two triangles in each pole cell has no area.
                    vertices.Add(new Vector3(
                        -radius * Mathf.Cos(phi) * Mathf.Sin(theta),
                        radius * Mathf.Cos(theta),
                        radius * Mathf.Sin(phi) * Mathf.Sin(theta)));
                    // v is flipped so the top row gets v 1.
                    uvs.Add(new Vector2(u, 1f - v));
                }
            }
            AddGridIndices(indices, 0, widthSegments, heightSegments);
        }

        /// <summary>
        /// Two triangles per cell of a (columns + 1) by (rows + 1) vertex grid starting at start.
        /// </summary>
        private static void AddGridIndices(List<int> indices, int start, int columns, int rows)
        {
            // stride is the vertex count of one row. Example with columns 2 and rows 1 from start
            // 0: stride 3, and the cells give (0, 3, 1), (1, 3, 4), (1, 4, 2), (2, 4, 5).
            int stride = columns + 1;
            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < columns; i++)
                {
                    int a = start + (j * stride) + i;
                    int b = a + 1;
                    int c = a + stride;
                    int d = c + 1;
                    // a is the cell's corner, b the next vertex along the row, c the one a row
                    // further and d the diagonal. Listing c after a or b in both triangles is what
                    // sets the facing for every caller.
                    indices.Add(a);
                    indices.Add(c);
                    indices.Add(b);
                    indices.Add(b);
                    indices.Add(c);
                    indices.Add(d);
                }
            }
        }

        private static void SetMesh(Mesh mesh, List<Vector3> vertices, List<int> indices, List<Vector2> uvs)
        {
            // Clearing first drops the old triangles, so a vertex array smaller than the previous
            // one is not checked against stale indices. Triangles are assigned last for the same
            // reason.
            mesh.Clear();
            mesh.vertices = vertices.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.triangles = indices.ToArray();
            // Normals follow the triangles' winding, and bounds are recomputed from the new
            // positions.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }
    }
}
