using System.Collections.Generic;
using UnityEngine;

namespace DoubleRaschel
{
    /// <summary>
    /// Loop top: two halves of four segments each, swept into one square tube mesh coloured by its
    /// yarn.
    /// </summary>
    public class HEAD : MonoBehaviour
    {
        public int Layer;
        public Yarn yarn;
        public bool isTransParent;
        public int ratio;
        public bool isPile;
        public HEAD_TYPE ht;

        [SerializeField] MeshFilter meshFilter;
        [SerializeField] MeshRenderer meshRenderer;

        /// <summary>
        /// Adds one half to the mesh at depth stack * 10. SimulationRender gives one half and then
        /// the other, and the mesh keeps both.
        /// </summary>
        public void Initialize(List<LINE3D> lines, Yarn yarn, bool secondHalf, int stack)
        {
            this.yarn = yarn;

            Mesh mesh = meshFilter.mesh;
            List<Vector3> points = new List<Vector3>(mesh.vertices);
            List<int> triangles = new List<int>(mesh.triangles);
            List<Vector2> uvs = new List<Vector2>(mesh.uv);

            // The same width and 0.01 scale as a sinker leg.
            float halfyarnwidth = lines[0].D * 0.1f * 0.01f;
            Vector3 depth = new Vector3(0, 0, -1) * halfyarnwidth;

            // The path runs through the start of every segment and the end of the last.
            List<Vector3> path = new List<Vector3>();
            foreach (LINE3D line in lines)
            {
                path.Add(new Vector3(line.p1x, line.p1y, stack * 10) * 0.01f);
            }
            path.Add(new Vector3(lines[lines.Count - 1].p2x, lines[lines.Count - 1].p2y, stack * 10) * 0.01f);

            int firstRing = points.Count;
            for (int i = 0; i < path.Count; i++)
            {
                // Each ring is square to the segment that leaves it, the last to the one that ends
                // there.
                Vector3 tangent = (i + 1 < path.Count) ? path[i + 1] - path[i] : path[i] - path[i - 1];
                Vector3 side = Vector3.Cross(new Vector3(0, 0, -1), tangent.normalized) * halfyarnwidth;
                points.AddRange(new Vector3[] { path[i] + side + depth, path[i] - side + depth, path[i] - side - depth, path[i] + side - depth });
                uvs.AddRange(new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) });

                // Four quads join this ring to the one before it.
                if (i > 0)
                {
                    int ring = points.Count - 4;
                    for (int corner = 0; corner < 4; corner++)
                    {
                        int next = (corner + 1) % 4;
                        triangles.AddRange(new int[] { ring - 4 + corner, ring - 4 + next, ring + next, ring + next, ring + corner, ring - 4 + corner });
                    }
                }
            }
            int lastRing = points.Count - 4;
            triangles.AddRange(new int[] { firstRing + 2, firstRing + 1, firstRing, firstRing, firstRing + 3, firstRing + 2 });
            triangles.AddRange(new int[] { lastRing, lastRing + 1, lastRing + 2, lastRing + 2, lastRing + 3, lastRing });

            mesh.vertices = points.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            meshRenderer.material.color = new Color(yarn.r / 255.0f, yarn.g / 255.0f, yarn.b / 255.0f, 1.0f);
        }
    }
}
