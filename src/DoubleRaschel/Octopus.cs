using System.Collections.Generic;
using UnityEngine;

namespace DoubleRaschel
{
    /// <summary>
    /// A leg mirrored onto the node that it links to, so that the optimiser pulls both ends.
    /// </summary>
    public struct MLEG
    {
        public Yarn yarn;
        public POINT link;
        public LEG_STATE ls;
        public int ratio;
    }

    /// <summary>
    /// A pile bar's key cell on one course and its key cell on the next.
    /// </summary>
    public class OctopusData
    {
        public int Layer;
        public int curKeyX;
        public int curKeyY;
        public int nextKeyX;
        public int nextKeyY;
    }

    /// <summary>
    /// One node of the stitch grid: its position, the heads, legs and sinker legs that start here,
    /// and the legs mirrored onto it.
    /// </summary>
    public class Octopus : MonoBehaviour
    {
        public float posX;
        public float posY;
        /// <summary>
        /// Offset from the position to the right side of a loop; the left side is minus it.
        /// </summary>
        public float plusX;
        public float plusY;
        public float head_wideness;

        public bool used;
        public bool hasHead;

        public List<HEAD> ListOfHead = new List<HEAD>();
        public List<LEG> ListOfLeg = new List<LEG>();
        public List<SLEG> ListOfSLeg = new List<SLEG>();
        public List<MLEG> ListOfMLeg = new List<MLEG>();
        public List<OctopusData> datas = new List<OctopusData>();

        public void Render_Head(HEAD head, List<LINE3D> lines, Yarn yarn, bool secondHalf, int stack)
        {
            head.Initialize(lines, yarn, secondHalf, stack);
        }

        public void Render_Leg(LEG leg, List<LINE3D> lines, Yarn yarn, int layer, BarFace barFace)
        {
            Render_SLeg(leg, lines, yarn, layer, barFace);
        }

        public void Render_SLeg(SLEG sleg, List<LINE3D> lines, Yarn yarn, int layer, BarFace barFace)
        {
            sleg.Initialize(lines, yarn, layer, barFace);
        }
    }
}
