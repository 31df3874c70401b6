/*
 * Shared data definitions for the simulation, with no behaviour of their own. LINE3D sits outside
 * the namespace and holds a layer, a float D, two 2D endpoints and a yarn reference. Inside
 * DoubleRaschel are one integer constant, small value structs for points, movements, courses and
 * threading, and enums for project, yarn, bar, face, head and leg kinds.
 */
using System;

public struct LINE3D
{
    public int Layer;
    public float D;
    public float p1x;
    public float p1y;
    public float p2x;
    public float p2y;
    /// <summary>
    /// Written as DoubleRaschel.Yarn because LINE3D is declared outside the namespace, where the
    /// short name would not resolve.
    /// </summary>
    public DoubleRaschel.Yarn yarn;
}

namespace DoubleRaschel
{
    using UnityEngine;

    public static class Common
    {
        /// <summary>
        /// The constant is public and fixed at compile time, so code that reads it gets 41 baked
        /// in.
        /// </summary>
        public const int DOT_PER_CM = 41;
    }

    public struct Movement
    {
        public float x, y, ox, oy;
    }

    public struct POINT
    {
        public int x, y;
    }

    public struct Course
    {
        public int y, x1, x2;
        public bool isLoop;
        public bool isSharding;
        public bool isForce;
        public bool isRaise;
        public int runin;
        public int defmmrack;
        public int mmarack;
    }

    public struct Threading
    {
        public bool type;       //inlay/weft = 0, knit/warp = 1
        public int count;
        public int yarnIndex;
        public bool transparent;
    }

    public enum ProjectType
    {
        /// <summary>
        /// The members after this one take the next values in order, so ProjectDoubleRaschel is 1
        /// and ProjectJacquard is 2.
        /// </summary>
        ProjectTricot = 0,
        ProjectDoubleRaschel,
        ProjectJacquard,
    }

    public enum YarnMaterial
    {
        /// <summary>
        /// None is 0, so an unassigned YarnMaterial field or a default struct reads as None.
        /// </summary>
        YarnMaterial_None = 0,

        YarnMaterial_P,
        YarnMaterial_N,

        YarnMaterial_Spandex,
        YarnMaterial_Cotton,
    }

    public enum YarnType
    {
        YarnType_None = 0,

        YarnType_SD,        // Single       단사 (Z ply)  SD
        YarnType_FD,        // FoldedDouble 접사 (S ply)  FD
        YarnType_CD,        // CableDouble  연사 (S ply)  INT
        YarnType_SPK,       // SpallDouble  스팔연사 (SS ply)  INT
        YarnType_BRT,       // BarretDouble 노벨리연사 (ZS ply) INT
        YarnType_PDD,       // PhizzDouble  피찌연사 (SS ply)  INT
        YarnType_SDY,       //              약호연사 (ZZ ply)  INT
        YarnType_AMT,       //              가마연사 (ZS ply)  INT
    }

    public enum BarType
    {
        /// <summary>
        /// No explicit values are given, so BarTricot is 0 and BarGroup is 4.
        /// </summary>
        BarTricot,
        BarRaschel,
        BarPile,
        BarJacquard,
        BarGroup,
    };

    public enum BarFace
    {
        FaceFront = 0,
        FacePile,
        FaceBack,
        /// <summary>
        /// FaceMax has the value 3, one past FaceBack.
        /// </summary>
        FaceMax,
    }

    public enum HEAD_TYPE
    {
        L_HEAD = 0,
        O_HEAD,
        R_HEAD,
    }

    public enum LEG_TYPE
    {
        LL_LEG = 0,
        LR_LEG,
        RL_LEG,
        RR_LEG
    }

    public enum SLEG_TYPE
    {
        LL_SLEG = 0,
        L_SLEG,
        C_SLEG,
        R_SLEG,
        RR_SLEG,
    }

    public enum LEG_STATE
    {
        NO_LEG = 0,
        NORMAL_LEG,
        TOP_LEG,
        BOTTOM_LEG,
        TOP_LEG_FORCE,
        BOTTOM_LEG_FORCE,
    }
}
