/*
 * Holds a knitting project's settings: Environment carries the project type with default course,
 * gauge, density and width values, SimulationInfo the texture defaults used by the simulation, and
 * Project creates one of each together with new yarn, guide bar and chain link objects.
 */
namespace DoubleRaschel
{
    public class Environment
    {
        public ProjectType type;    //プロジェクトの種類
        public int course;          //コース数
        public int wpi;             //ゲージ [WPI]
        public float cpc;           //編み目密度 [CPC]
        public int width;           //横ステッチ数
        /// <summary>
        /// Only the type comes from the caller; the defaults are 8 courses, 28 WPI, 28.0 CPC and 42
        /// stitches across.
        /// </summary>
        public Environment(ProjectType _type)
        {
            type = _type;
            course = 8;
            wpi = 28;
            cpc = 28.0f;
            width = 42;
        }
    }

    public class SimulationInfo
    {
        public float fTexWidth;
        public float fTexCPC;
        public float fTexZoom;
        public int nFuzz;

        /// <summary>
        /// SimulationContext reads fTexWidth, fTexCPC and nFuzz from here.
        /// </summary>
        public SimulationInfo()
        {
            fTexWidth = 54;
            fTexCPC = 20;
            fTexZoom = 4;
            nFuzz = 0;
        }
    }

    public class Project
    {
        public Environment environment;        //環境設定
        public SimulationInfo simulationInfo;       //シミュレーションについての設定
        public Yarns yarns;                 //使用する糸配列情報
        public Guidebar guidebar;               //ガイドバー構成情報
        public Chainlinks chainlinks;             //鎖編み繰り返し情報

        /// <summary>
        /// プロジェクトタイプを引数に初期化
        /// </summary>
        /// <param name="type"></param>
        public Project(ProjectType type)
        {
            environment = new Environment(type);
            simulationInfo = new SimulationInfo();
            yarns = new Yarns();
            guidebar = new Guidebar();
            chainlinks = new Chainlinks();
        }
    }
}
