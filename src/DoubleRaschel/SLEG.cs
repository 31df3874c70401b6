/*
 * Builds the tube mesh for one S-leg yarn segment and colours it from its yarn. Initialize stores
 * layer, yarn and bar face, then CreateMesh reads them, together with isPile and the project type,
 * to pick four cubic Bezier control points from the given lines. The curve is sampled into ten
 * segments. Each sample gets a square ring of four vertices that is stitched to the next ring, and
 * both ends are capped.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace DoubleRaschel
{
    public class SLEG : MonoBehaviour
    {
        public int Layer;
        public Yarn yarn;
        public POINT link;
        public LEG_STATE ls;
        public SLEG_TYPE slt1, slt2;
        public int ratio;

        public bool isTransParent;

        /// <summary>
        /// Initialize writes to both, so they must be assigned before it runs.
        /// </summary>
        [SerializeField] MeshFilter meshFilter;
        [SerializeField] MeshRenderer meshRenderer;

        /// <summary>
        /// Read only inside CreateMesh, so it must be set before Initialize to choose the pile
        /// branch.
        /// </summary>
        public bool isPile;
        private BarFace barFace;

        /// <summary>
        /// barFace is stored before CreateMesh because the pile branch reads it; the colour's alpha
        /// is fixed at 1.
        /// </summary>
        public void Initialize(List<LINE3D> lines, Yarn yarn, int layer, BarFace barFace)
        {
            this.Layer = layer;
            this.yarn = yarn;
            this.barFace = barFace;

            meshFilter.mesh = CreateMesh(lines, 10, this.Layer);
            meshRenderer.material.color = new Color(yarn.r / 255.0f, yarn.g / 255.0f, yarn.b / 255.0f, 1.0f);
        }

        Mesh CreateMesh(List<LINE3D> lines, int numPoints, int layer)
        {
            Mesh mesh = new Mesh();
            mesh.Clear();

            float inflationRate = 0.3f;
            // lines[0].D times 0.001: a D of 100 gives a half width of 0.1, on the same scale as
            // the control points after their 0.01 factor.
            float halfyarnwidth = lines[0].D * 0.1f * 0.01f;

            List<Vector3> points = new List<Vector3>();

            List<int> triangles = new List<int>();
            List<Vector2> uvs = new List<Vector2>();

            // Second axis of each ring; the other axis is the cross product of flag with the curve
            // tangent.
            Vector3 flag = new Vector3(0, 0, -1);
            Vector3 p0 = Vector3.zero;
            Vector3 p1 = Vector3.zero;
            Vector3 p2 = Vector3.zero;
            Vector3 p3 = Vector3.zero;

            if (!isPile)
            {
                p0 = new Vector3(lines[0].p1x, lines[0].p1y, layer * 10);
                p1 = new Vector3(lines[1].p1x, lines[1].p1y, layer * 10);
                p2 = new Vector3(lines[2].p1x, lines[2].p1y, layer * 10);
                p3 = new Vector3(lines[2].p2x, lines[2].p2y, layer * 10);
            }
            else
            {
                // For Jacquard projects, or a bar face that is neither front nor back, p0 to p3
                // stay at zero and the mesh collapses at the origin.
                if (ProgramManager.mgr.simulation.project.environment.type != ProjectType.ProjectJacquard)
                {
                    flag = new Vector3(0, -1, 0);
                    // Integer Range excludes its upper bound, so the drop is 30 to 99 units, drawn
                    // again for each mesh.
                    int randomDrop = UnityEngine.Random.Range(30, 100);
                    if (this.barFace == BarFace.FaceFront)
                    {
                        p0 = new Vector3(lines[0].p1x, lines[0].p1y, 0);
                        p1 = new Vector3(lines[0].p1x, lines[0].p1y - randomDrop, 0);
                        p2 = new Vector3(lines[0].p1x, lines[0].p1y - randomDrop - 10, (layer + 100) * 10);
                        p3 = new Vector3(lines[0].p1x, lines[0].p1y, (layer + 100) * 10);
                    }
                    else if (this.barFace == BarFace.FaceBack)
                    {
                        p0 = new Vector3(lines[0].p1x, lines[0].p1y, layer * 10);
                        p1 = new Vector3(lines[0].p1x, lines[0].p1y - randomDrop, layer * 10);
                        p2 = new Vector3(lines[2].p1x, lines[2].p1y - randomDrop - 10, 0);
                        p3 = new Vector3(lines[2].p1x, lines[2].p1y, 0);
                    }
                }
            }

            // Cap over the first ring, whose vertices are 0 to 3.
            triangles.AddRange(new int[] { 2, 1, 0, 0, 3, 2 });
            for (int i = 0; i < numPoints; i++)
            {
                // With ten points, t runs from 0 to 0.9 and t2 from 0.1 to 1.0, so point2 of the
                // last step is the curve's end.
                float t = (float)i / numPoints;
                float t2 = (i + 1.0f) / numPoints;
                Vector3 point1 = DRMath.CalculateCubicBezierPoint(t, p0*0.01f, p1*0.01f, p2*0.01f, p3*0.01f);
                Vector3 point2 = DRMath.CalculateCubicBezierPoint(t2, p0 * 0.01f, p1 * 0.01f, p2 * 0.01f, p3 * 0.01f);

                Vector3 tangent = point2 - point1;
                tangent.Normalize();
                // Perpendicular to both flag and the tangent, then scaled to half the yarn width.
                Vector3 normal = Vector3.Cross(flag, tangent);
                normal *= halfyarnwidth;

                // Shifts all four corners toward the +normal side by 0.15 of the half width; a
                // half width of 0.1 gives 0.015.
                var inflationVector = normal.normalized * (halfyarnwidth / 2.0f) * inflationRate;

                // Corners of a square cross-section, 2 × half width on a side: NO and NI lie on
                // the +normal side and RO and RI on the -normal side, while NO and RO are offset
                // along +flag and NI and RI along -flag.
                Vector3 NO = normal + flag * halfyarnwidth + inflationVector;
                Vector3 NI = normal + flag * -halfyarnwidth + inflationVector;
                Vector3 RO = -normal + flag * halfyarnwidth + inflationVector;
                Vector3 RI = -normal + flag * -halfyarnwidth + inflationVector;

                // Index of this ring's first vertex. The quads below join it (offsets 0 to 3) to
                // the next ring (offsets 4 to 7), which the next step or the closing block
                // appends.
                int triangleIndex = points.Count;
                points.AddRange(new Vector3[] { point1 + NO, point1 + RO, point1 + RI, point1 + NI });
                uvs.AddRange(new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1,1), new Vector2(1,1) });

                triangles.AddRange(new int[]
                {

                //left
                    triangleIndex + 6, triangleIndex+5, triangleIndex + 1,
                    triangleIndex + 1, triangleIndex+ 2, triangleIndex+ 6,

                // center
                    triangleIndex + 7, triangleIndex + 3, triangleIndex,
                    triangleIndex, triangleIndex + 4, triangleIndex+ 7,

                // right
                    triangleIndex + 1, triangleIndex+ 5, triangleIndex+ 4,
                    triangleIndex + 4, triangleIndex, triangleIndex + 1,

                // bottom
                    triangleIndex+ 3, triangleIndex + 7, triangleIndex + 6,
                    triangleIndex + 6, triangleIndex+ 2, triangleIndex + 3,
                });

                // Last step: appends the end ring that the quads above already point to, plus its
                // cap, for 4 × (numPoints + 1) vertices, which is 44 for ten points.
                if(i == numPoints-1)
                {
                    triangleIndex = points.Count;
                    points.AddRange(new Vector3[] { point2 + NO, point2 + RO, point2 + RI, point2 + NI });
                    uvs.AddRange(new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 1) });
                    triangles.AddRange(new int[] {triangleIndex, triangleIndex+1, triangleIndex+2, triangleIndex+2, triangleIndex+3, triangleIndex });
                }
            }

            mesh.vertices = points.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.uv = uvs.ToArray();
            // Normals are derived from the triangles, so the winding of the index lists above
            // decides which faces point outward.
            mesh.RecalculateNormals();

            mesh.RecalculateBounds();

            return mesh;
        }

    }
}
