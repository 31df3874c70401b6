/*
 * Holds one yarn's physical and display properties, plus a plain list wrapper for several yarns.
 * The r, g and b fields are 0 to 255 colour channels: SLEG divides each by 255 when it colours its
 * mesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DoubleRaschel
{
    public class Yarn
    {
        public float thickness;
        public int filaments;
        public int r;
        public int g;
        public int b;
        public float contraction;
        public float reflection;
        public float transparency;

        public YarnMaterial material;
        public YarnType type;

        /// <summary>
        /// Every input, including unknown strings and null, sets YarnMaterial_None, since both
        /// branches assign it.
        /// </summary>
        public void Set_YarnMaterial(string value)
        {
            switch (value)
            {
                case "None":
                    material = YarnMaterial.YarnMaterial_None;
                    break;

                default:
                    material = YarnMaterial.YarnMaterial_None;
                    break;
            }
        }

        /// <summary>
        /// Same mapping as Set_YarnMaterial: every string ends in YarnType_None.
        /// </summary>
        public void Set_YarnType(string value)
        {
            switch (value)
            {
                case "None":
                    type = YarnType.YarnType_None;
                    break;

                default:
                    type = YarnType.YarnType_None;
                    break;
            }
        }
    }

    public class Yarns
    {
        public List<Yarn> yarnList = new List<Yarn>();
    }
}
