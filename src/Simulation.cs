/*
 * Builds a knitted-fabric simulation from a loaded project. For each guide bar on the active face
 * or faces, it walks the bar's chain-link courses and its threading repeat across the width, and
 * places HEAD, LEG and SLEG prefab instances on the grid cells (Octopus) of an OctopusSet.
 * StartSimulation picks the faces by project type, initializes each set, fills it with
 * InitOctopusData and then runs Optimize. Optimize mirrors leg links into MLEG entries, can relax
 * cell positions toward neighbour midpoints, and computes head_wideness. Render then passes each
 * filled set to SimulationRender. The context, the bar counts and both sets are shared state, so
 * for each face InitOctopusData must run after Initialize and before Optimize.
 */
using System.Collections.Generic;
using UnityEngine;
using DoubleRaschel;
/// <summary>
/// The bar counts below are set in StartSimulation and read by the Init* methods. pileBarCount is
/// the threshold that marks an element as pile.
/// </summary>
public class Simulation : MonoBehaviour
{
    [Header("[Octopus Set]")]
    public Transform octopusSetParent;
    public OctopusSet frontOctopusSet;
    public OctopusSet backOctopusSet;
    /// <summary>
    /// If nothing is assigned, StartSimulation creates this from project. It supplies the per-face
    /// arrWidth, nHeight, the realDistX/realDistY spacing, and the optimization and span_effect
    /// switches.
    /// </summary>
    public SimulationContext context;

    /// <summary>
    /// LoadData passes this by ref to DataManager.LoadData, so a load can replace the whole object.
    /// </summary>
    public Project project;

    [Header("Prefabs")]
    [SerializeField]
    private SLEG slegPrefab;
    [SerializeField]
    private LEG legPrefab;
    [SerializeField]
    private HEAD headPrefab;
    [SerializeField]
    private GameObject jacquard;

    private int frontBarCount;
    private int backBarCount;

    /// <summary>
    /// Half of pilebarList.Count with integer division: 5 entries give 2. Only the DoubleRaschel
    /// and Jacquard cases assign it. Any layer index below it is flagged as pile.
    /// </summary>
    private int pileBarCount;
    /// <summary>
    /// Loads the project first, because StartSimulation reads project and builds the context from
    /// it.
    /// </summary>
    public void InitializeData( string fileName)
    {
        LoadData(fileName);
        // The simulation only starts from here when UIManager.FileLoaded is true.
        if (UIManager.FileLoaded) StartSimulation();
    }

    /// <summary>
    /// Needs project to be loaded. Each face set must be initialized before InitOctopusData writes
    /// into it, and Optimize must follow once that face is filled.
    /// </summary>
    public void StartSimulation()
    {
        // An existing context is kept as it is, so a second call does not rebuild it from a newly
        // loaded project.
        if (context == null)
        {
            context = new SimulationContext(project);
        }
        switch(project.environment.type)
        {
            case ProjectType.ProjectTricot :
                // Centres the parent on the grid by taking half of width times spacing, scaled by
                // 0.01. Example: arrWidth 200 and realDistX 50 give x = 200*50*0.01*0.5 = 50;
                // nHeight 100 and realDistY 40 give y = 20.
                octopusSetParent.transform.position = new Vector3( context.arrWidth[(int)BarFace.FaceFront] * context.realDistX * 0.01f * 0.5f, context.nHeight * context.realDistY * 0.01f *0.5f,0);
                // The number of draw entries on the face is passed to Initialize as the layer
                // count.
                frontBarCount = project.guidebar.GetDrawEntries(BarFace.FaceFront).Count;
                frontOctopusSet.Initialize(project,context.arrWidth[(int)BarFace.FaceFront],context.nHeight,frontBarCount,context.realDistX,context.realDistY);
                InitOctopusData(BarFace.FaceFront);
                // Tricot uses only the front set, so only the front face is filled and optimized.
                Optimize(BarFace.FaceFront);
                break;
            
            case ProjectType.ProjectDoubleRaschel :
                octopusSetParent.transform.position = new Vector3(context.arrWidth[(int)BarFace.FaceFront] * context.realDistX * 0.01f * 0.5f, context.nHeight * context.realDistY * 0.01f * 0.5f,0);
                // Only the DoubleRaschel case resets the parent rotation.
                octopusSetParent.transform.rotation = Quaternion.Euler(Vector3.zero);
                frontBarCount = project.guidebar.GetDrawEntries(BarFace.FaceFront).Count;
                backBarCount = project.guidebar.GetDrawEntries(BarFace.FaceBack).Count;
                pileBarCount = project.guidebar.pilebarList.Count / 2;
                frontOctopusSet.Initialize(project,context.arrWidth[(int)BarFace.FaceFront],context.nHeight,frontBarCount,context.realDistX,context.realDistY);
                backOctopusSet.Initialize(project,context.arrWidth[(int)BarFace.FaceBack],context.nHeight,backBarCount,context.realDistX,context.realDistY);
                // Both faces are filled before either is optimized. Each face has its own
                // OctopusSet, so the order between them does not matter.
                InitOctopusData(BarFace.FaceFront);
                InitOctopusData(BarFace.FaceBack);
                Optimize(BarFace.FaceFront);
                Optimize(BarFace.FaceBack);
                break;
             case ProjectType.ProjectJacquard :
                // Jacquard uses only the back face. Both the centring and the grid width come from
                // the back face's arrWidth.
                octopusSetParent.transform.position = new Vector3(context.arrWidth[(int)BarFace.FaceBack] * context.realDistX * 0.01f * 0.5f, context.nHeight * context.realDistY * 0.01f *0.5f,0);
                backBarCount = project.guidebar.GetDrawEntries(BarFace.FaceBack).Count;
                pileBarCount = project.guidebar.pilebarList.Count / 2;
                backOctopusSet.Initialize(project,context.arrWidth[(int)BarFace.FaceBack],context.nHeight,backBarCount,context.realDistX,context.realDistY);
                InitOctopusData(BarFace.FaceBack);
                Optimize(BarFace.FaceBack);
                break;
        }
        // Runs after every branch. An unknown project type renders without any faces having been
        // built.
        Render();
    }

    /// <summary>
    /// Walks every draw entry of the face as a layer. For each column whose threading is active, it
    /// decides course by course which Init* builder to call. Only FaceFront and FaceBack select an
    /// entry list; any other face leaves targetBarEntry null.
    /// </summary>
    void InitOctopusData(BarFace barFace)
    {
        List<int> targetBarEntry = null;
        if (barFace == BarFace.FaceFront)
        {
            targetBarEntry = context.frontBarEntry;
        }
        else if (barFace == BarFace.FaceBack)
        {
            targetBarEntry = context.backBarEntry;
        }

        int entryIndex = 0;
        bool isPile = true;

        // The loop counter doubles as the layer and entry index passed to GetDrawEntry and to the
        // builders.
        for (int i = 0; i < targetBarEntry.Count; i++)
        {
            // Once i reaches pileBarCount the flag stays false. With pileBarCount 2, entries 0 and
            // 1 are pile and entries from 2 on are not.
            if(i >= pileBarCount) isPile = false;
            entryIndex = i;
            Bar curBar = project.guidebar.GetDrawEntry(barFace,entryIndex);
            // A missing bar or chain link skips the entry, so no cells are marked for that layer.
            if (curBar == null) continue;
            Chainlink curChainLink = project.chainlinks.list_Chainlink[curBar.chainlink];
            if(curChainLink == null) continue;
            bool straight = true;
            // straight holds only when every course in the first nHeight courses, the chain
            // repeating, has x1 == x2. It decides whether InitChainLinear is used.
            for(int j=0;j<context.nHeight;j++)
            {
                Course curCourse = curChainLink.GetCourseClamp(j);
                if (curCourse.x1 != curCourse.x2)
                {
                    straight = false;
                    break;
                }
            }

            // isEach holds only when, for each course j, x1 equals both x1 and x2 of course j+1.
            // Example: (1,1),(1,1),(1,1) holds; (1,1),(1,2) fails. It is passed as the builders'
            // straight argument, where it forces C_SLEG types.
            bool isEach = true;
            // Course down 기준
            for (int j = 0; j < context.nHeight; j++)
            {
                Course curCourse = curChainLink.GetCourseClamp(j);
                Course nextCourse = curChainLink.GetCourseClamp(j + 1);
                if (curCourse.x1 != nextCourse.x1 || curCourse.x1 != nextCourse.x2)
                {
                    isEach = false;
                    break;
                }
            }

            // Expands the threading so that each entry appears count times. Threadings A(count 2)
            // and B(count 1) give [A, A, B] with a sum of 3. If every count is 0, the sum is 0 and
            // the modulo below throws DivideByZeroException.
            int nSumusedCnt = 0;
            ////position당 threading.count를 구하는 부분
            List<Threading> used_yarn_list = new List<Threading>();
            for (int yarn_index = 0; yarn_index < curBar.threadingList.Count; yarn_index++)
            {
                nSumusedCnt += curBar.threadingList[yarn_index].count;
                for (int count = 0; count < curBar.threadingList[yarn_index].count; count++)
                {
                    used_yarn_list.Add(curBar.threadingList[yarn_index]);
                }
            }
            //한 바에 몇개의 실로 구성되어 있는지를 이용하여 지네를 만들어낸다.
            for (int fixedX = 0; fixedX < context.arrWidth[(int)barFace]; fixedX++)
            {
                // Column 4 with the list [A, A, B] gives 4 % 3 = 1, which is A, so the threading
                // pattern repeats across the width.
                int xIndex = fixedX % nSumusedCnt;
                Threading yarnInfo = used_yarn_list[xIndex];

                // A threading whose type is false leaves its columns empty; no cell in that column
                // is marked by this layer.
                if (yarnInfo.type == false) continue;

                for (int fixedY = 0; fixedY < context.nHeight; fixedY++)
                {
                    // Despite the names, nextCourse is course fixedY and nextNextCourse is course
                    // fixedY+1.
                    Course nextNextCourse = curChainLink.GetCourseClamp(fixedY + 1);
                    Course nextCourse = curChainLink.GetCourseClamp(fixedY);

                    // When the course does not move and the chain is straight, InitChainLinear
                    // builds the whole column at once, and break ends the course loop. A
                    // non-moving course in a chain that is not straight creates nothing here.
                    if (nextCourse.x1 == nextCourse.x2)
                    {
                        if (straight)
                        {
                            Debug.Log("A");
                            InitChainLinear(project, barFace, entryIndex, curBar, fixedX, yarnInfo, isEach,isPile);
                            break;
                        }
                    }
                    else if (nextNextCourse.x1 == nextNextCourse.x2)
                    {
                        // The course moves, but the one after it stays still, so a head is placed
                        // and the still stretch is spanned with a leg or side legs.
                        InitChainNormalAndUpLinear(project, barFace, entryIndex, curBar, fixedX, yarnInfo, fixedY, isEach,isPile);
                    }
                    else
                    {
                        // Both this course and the next move: heads and legs run along the
                        // lapping, plus a final leg up to the next course.
                        InitChainNormalAndNormal(project, barFace, entryIndex, curBar,fixedX, yarnInfo, fixedY, isEach,isPile );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Any face other than front or back yields null, and every caller dereferences the result
    /// without a check.
    /// </summary>
    public OctopusSet GetOctopusSet(BarFace barFace)
    {
        switch (barFace)
        {
            case BarFace.FaceFront:
                return frontOctopusSet;
            case BarFace.FaceBack:
                return backOctopusSet;
        }
        return null;
    }

    /// <summary>
    /// Places one SLEG per course in column x, linking each to the next course's position. The
    /// straight argument here receives isEach from InitOctopusData.
    /// </summary>
    void InitChainLinear(Project project, BarFace barFace, int layer, Bar curBar, int x, Threading info, bool straight,bool isPile)
    {
        // An out-of-range yarnIndex leaves yarn null, and every element built below then carries a
        // null yarn.
        Yarn yarn = null;
        if (info.yarnIndex >= 0 && info.yarnIndex < project.yarns.yarnList.Count)
        {
            yarn = project.yarns.yarnList[info.yarnIndex];
        }
        Chainlink chainlink = project.chainlinks.list_Chainlink[curBar.chainlink];

        OctopusSet octopusSet = GetOctopusSet(barFace);

        int chainXStart = curBar.xStart;

        // Carries the last decided direction across courses. Ties, where the compared positions
        // are equal, reuse it: true gives R_SLEG and false gives L_SLEG.
        bool useSLeg1 = true;
        for (int i = 0; i < context.nHeight; i++)
        {
            POINT keyRow_cur_link = new POINT();
            POINT link = new POINT();
            Course prevCourse = chainlink.GetCourseClamp(i - 1);
            Course curCourse = chainlink.GetCourseClamp(i);
            Course nextCourse = chainlink.GetCourseClamp(i + 1);
            Course nextNextCourse = chainlink.GetCourseClamp(i + 2);
            // An absolute needle position is the course offset plus the column and the bar's
            // xStart.
            int current_prev_lx1 = prevCourse.x1 + x + chainXStart;
            int current_cur_lx1 = curCourse.x1 + x + chainXStart;
            int current_next_lx1 = nextCourse.x1 + x + chainXStart;
            int current_after_lx1 = nextNextCourse.x1 + x + chainXStart;

            int current_prev_lx2 = prevCourse.x2 + x + chainXStart;
            int current_cur_lx2 = curCourse.x2 + x + chainXStart;
            int current_next_lx2 = nextCourse.x2 + x + chainXStart;
            int current_after_lx2 = nextNextCourse.x2 + x + chainXStart;


            // Each pair is normalized by decrementing whichever member is larger; equal members
            // stay as they are. Example: x1 3 and x2 5 become 3 and 4; x1 5 and x2 3 become 4 and
            // 3.
            if (current_prev_lx1 > current_prev_lx2)
            {
                current_prev_lx1--;
            }
            if (current_prev_lx2 > current_prev_lx1)
            {
                current_prev_lx2--;
            }
            if (current_cur_lx1 > current_cur_lx2)
            {
                current_cur_lx1--;
            }
            if (current_cur_lx2 > current_cur_lx1)
            {
                current_cur_lx2--;
            }
            if (current_next_lx1 > current_next_lx2)
            {
                current_next_lx1--;
            }
            if (current_next_lx2 > current_next_lx1)
            {
                current_next_lx2--;
            }
            if (current_after_lx1 > current_after_lx2)
            {
                current_after_lx1--;
            }
            if (current_after_lx2 > current_after_lx1)
            {
                current_after_lx2--;
            }

            // The key cell comes from ClipXY of the current x1 position. The link is offset by the
            // x1 change to the next course and sits one row up. Example: current 10, next 12, key
            // (10,3) give link (12,4).
            keyRow_cur_link = octopusSet.ClipXY(current_cur_lx1, i);
            link.x = keyRow_cur_link.x + (current_next_lx1 - current_cur_lx1);
            link.y = keyRow_cur_link.y + 1;
            Octopus octopus = octopusSet.GetOctopus(keyRow_cur_link.x, keyRow_cur_link.y);
            // The initial position is the grid index times the spacing. Optimize may shift these
            // values later.
            octopus.posX = keyRow_cur_link.x * context.realDistX;
            octopus.posY = keyRow_cur_link.y * context.realDistY;

            octopus.used = true;

            SLEG slegClone = GameObject.Instantiate<SLEG>(slegPrefab);
            slegClone.Layer = layer;
            slegClone.yarn = yarn;
            slegClone.isTransParent = info.transparent;
            slegClone.link = link;
            slegClone.ls = LEG_STATE.NORMAL_LEG;
            // Show_PileLeg uses the pile flag to toggle these elements as a group.
            if(layer < pileBarCount)
            {
                slegClone.isPile = true;
            }
            // Both sides are set to C_SLEG, which Before_Optimize skips when it creates mirrored
            // MLEG entries.
            if (straight)
            {
                slegClone.slt1 = SLEG_TYPE.C_SLEG;
                slegClone.slt2 = SLEG_TYPE.C_SLEG;
            }
            else
            {

                // slt1 compares this course's x1 with the previous course's x2. A larger x1 gives
                // R, a smaller one gives L, and equal values fall back to useSLeg1.
                if (curCourse.x1 > prevCourse.x2)
                {
                    slegClone.slt1 = SLEG_TYPE.R_SLEG;
                }
                else if (curCourse.x1 < prevCourse.x2)
                {
                    slegClone.slt1 = SLEG_TYPE.L_SLEG;
                }
                else
                {
                    if (useSLeg1 == true)
                    {
                        slegClone.slt1 = SLEG_TYPE.R_SLEG;
                    }
                    else
                    {
                        slegClone.slt1 = SLEG_TYPE.L_SLEG;
                    }
                }

                // slt2 compares the next course's x1 with this course's x2, and it also updates
                // useSLeg1 for later ties.
                if (nextCourse.x1 > curCourse.x2)
                {
                    slegClone.slt2 = SLEG_TYPE.R_SLEG;
                    useSLeg1 = true;
                }
                else if (nextCourse.x1 < curCourse.x2)
                {
                    slegClone.slt2 = SLEG_TYPE.L_SLEG;
                    useSLeg1 = false;
                }
                else
                {
                    if (useSLeg1 == true)
                    {
                        slegClone.slt2 = SLEG_TYPE.R_SLEG;
                    }
                    else
                    {
                        slegClone.slt2 = SLEG_TYPE.L_SLEG;
                    }
                }
            }

            slegClone.ratio = curCourse.runin;

            octopus.ListOfSLeg.Add(slegClone);
            slegClone.transform.parent = octopus.transform;
            // These counters on the set are adjusted by Before_Optimize as well.
            octopusSet.m_nSLegCount++;
        }
    }
    /// <summary>
    /// Handles a course that moves, followed by one or more courses that stay still. It places a
    /// head at the x2 position, then either a single LEG spanning the still stretch or a run of
    /// SLEGs along it.
    /// </summary>
    void InitChainNormalAndUpLinear(Project project, BarFace barFace, int layer, Bar curBar, int x, Threading info, int course_index, bool straight,bool isPile)
    {
        Yarn yarn = null;
        if (info.yarnIndex >= 0 && info.yarnIndex < project.yarns.yarnList.Count)
        {
            yarn = project.yarns.yarnList[info.yarnIndex];
        }
        Chainlink chainlink = project.chainlinks.list_Chainlink[curBar.chainlink];
        OctopusSet octopusSet = GetOctopusSet(barFace);
        Course curCourse = chainlink.GetCourseClamp(course_index);
        Course nextCourse = chainlink.GetCourseClamp(course_index + 1);
        Course afterCourse = curCourse;

        int raiseOffset = 0;
        // lx1 holds the normalized x2 position and cx1 the x1 position. The head's key cell is
        // taken from lx1.
        int lx1 = curCourse.x2 + x + curBar.xStart;
        int cx1 = curCourse.x1 + x + curBar.xStart;
        if (lx1 > cx1)
        {
            lx1--;
        }
        if (cx1 > lx1)
        {
            cx1--;
        }

        // Looks for the first later course that moves. If course_index+3 is the first to move,
        // index ends at 3. If none moves within nHeight-1 steps, index ends at nHeight and
        // afterCourse is the last course read.
        int index = 1;
        for (; index < context.nHeight; index++)
        {
            afterCourse = chainlink.GetCourseClamp(course_index + index);
            if (afterCourse.x1 != afterCourse.x2)//중간에 change가 있으면 루프 탈출
            {
                break;
            }
        }

        // Only x1 is normalized here, dropping by one when it exceeds x2.
        int afterX1 = afterCourse.x1 + x + curBar.xStart;
        if (afterCourse.x1 > afterCourse.x2)
        {
            afterX1--;
        }
        POINT keyRow_cur_link = octopusSet.ClipXY(lx1, course_index);
        POINT link;
        // The link reaches index rows up, to the x1 position of the first moving course.
        link.x = keyRow_cur_link.x + (afterX1 - lx1);
        link.y = keyRow_cur_link.y + index;
        Octopus octopus = octopusSet.GetOctopus(keyRow_cur_link.x, keyRow_cur_link.y);
        octopus.posX = keyRow_cur_link.x * context.realDistX;
        octopus.posY = keyRow_cur_link.y * context.realDistY;
        // For pile layers, records this cell and the next course's key column (from
        // GetNextOctopusKeyX) on the cell. nextKeyY is course_index+1 and is not clipped.
        if (layer < pileBarCount)
        {
            OctopusData data = new OctopusData();
            data.Layer = layer;
            data.curKeyX = keyRow_cur_link.x;
            data.curKeyY = keyRow_cur_link.y;
            int nextKeyX = GetNextOctopusKeyX(nextCourse.x1, nextCourse.x2, x, curBar.xStart);
            int nextKeyY = course_index + 1;
            data.nextKeyX = nextKeyX;
            data.nextKeyY = nextKeyY;
            octopus.datas.Add(data);
        }
        octopus.used = true;
        // hasHead may be cleared again in Before_Optimize if the cell above is unused.
        octopus.hasHead = true;

        HEAD headClone = GameObject.Instantiate<HEAD>(headPrefab);
        headClone.Layer = layer;
        headClone.yarn = yarn;
        headClone.isTransParent = info.transparent;
        headClone.ratio = curCourse.runin;
        if(layer < pileBarCount)
        {
            headClone.isPile = true;
        }
        // The caller only arrives with x1 != x2, so one of the two branches always sets ht. Moving
        // right, the head is R_HEAD when the next x1 lies left of x2, and O_HEAD otherwise. Moving
        // left, it is L_HEAD when the next x1 lies right of x2.
        if (curCourse.x2 > curCourse.x1)
        {
            if (curCourse.x2 > nextCourse.x1)
            {
                headClone.ht = HEAD_TYPE.R_HEAD;
            }
            else
            {
                headClone.ht = HEAD_TYPE.O_HEAD;
            }
        }
        else if (curCourse.x2 < curCourse.x1)
        {
            if (curCourse.x2 < nextCourse.x1)
            {
                headClone.ht = HEAD_TYPE.L_HEAD;
            }
            else
            {
                headClone.ht = HEAD_TYPE.O_HEAD;
            }
        }

        octopus.ListOfHead.Add(headClone);
        headClone.transform.parent = octopus.transform;
        octopusSet.m_nHeadCount++;

        // Layer 0 gets a single bottom leg spanning to link. It is the _FORCE state when the next
        // course has isForce.
        if (layer == 0)
        {
            LEG legClone = GameObject.Instantiate<LEG>(legPrefab);
            legClone.Layer = layer;
            legClone.yarn = yarn;
            legClone.isTransParent = info.transparent;
            legClone.isTreated = false;
            legClone.link = link;
            if(layer < pileBarCount)
            {
                legClone.isPile = true;
            }
            bool isFirstForce = nextCourse.isForce;
            if (isFirstForce)
            {
                legClone.ls = LEG_STATE.BOTTOM_LEG_FORCE;
            }
            else
            {
                legClone.ls = LEG_STATE.BOTTOM_LEG;
            }

            // The leg type compares this course's x2 with the next course's x1: greater gives RL
            // and smaller gives LR. On a tie, RR is chosen when the course moves left, otherwise
            // LL. Example: x2 4 and next x1 3 give RL_LEG.
            if (curCourse.x2 > nextCourse.x1)
            {
                legClone.lt = LEG_TYPE.RL_LEG;
            }
            else if (curCourse.x2 < nextCourse.x1)
            {
                legClone.lt = LEG_TYPE.LR_LEG;
            }
            else if (curCourse.x2 < curCourse.x1)
            {
                legClone.lt = LEG_TYPE.RR_LEG;
            }
            else
            {
                legClone.lt = LEG_TYPE.LL_LEG;
            }
            legClone.ratio = curCourse.runin;
            octopus.ListOfLeg.Add(legClone);
            legClone.transform.parent = octopus.transform;
            octopusSet.m_nLegCount++;
        }
        else if (layer == raiseOffset - 1)
        {
            LEG legClone = GameObject.Instantiate<LEG>(legPrefab);
            if(layer < pileBarCount)
            {
                legClone.isPile = true;
            }
            legClone.Layer = layer;
            legClone.yarn = yarn;
            legClone.isTransParent = info.transparent;
            legClone.isTreated = false;
            legClone.link = link;

            bool isLastForce = nextCourse.isForce;
            if (isLastForce)
            {
                legClone.ls = LEG_STATE.TOP_LEG_FORCE;
            }
            else
            {
                legClone.ls = LEG_STATE.TOP_LEG;
            }

            if (curCourse.x2 > nextCourse.x1)
            {
                legClone.lt = LEG_TYPE.RL_LEG;
            }
            else if (curCourse.x2 < nextCourse.x1)
            {
                legClone.lt = LEG_TYPE.LR_LEG;
            }
            else if (curCourse.x2 < curCourse.x1)
            {
                legClone.lt = LEG_TYPE.RR_LEG;
            }
            else
            {
                legClone.lt = LEG_TYPE.LL_LEG;
            }
            legClone.ratio = curCourse.runin;
            octopus.ListOfLeg.Add(legClone);
            legClone.transform.parent = octopus.transform;
            octopusSet.m_nLegCount++;
        }
        else
        {
            // check stays true only if every course strictly between course_index and
            // course_index+index has isRaise. With index 1 the loop is empty and check is true.
            bool check = true;
            for (int i = course_index + 1; i < course_index + index; i++)
            {
                Course tempCourse = chainlink.GetCourseClamp(i);
                if (!tempCourse.isRaise)
                {
                    check = false;
                    break;
                }
            }

            // When the whole still stretch is raised, one TOP_LEG spans it from the head to link.
            if (check)
            {
                LEG legClone = GameObject.Instantiate<LEG>(legPrefab);
                if(layer < pileBarCount)
                {
                    legClone.isPile = true;
                }
                legClone.Layer = layer;
                legClone.yarn = yarn;
                legClone.isTransParent = info.transparent;
                legClone.isTreated = false;
                legClone.link = link;
                bool isLastForce = nextCourse.isForce;
                if (isLastForce)
                {
                    legClone.ls = LEG_STATE.TOP_LEG_FORCE;
                }
                else
                {
                    legClone.ls = LEG_STATE.TOP_LEG;
                }

                if (curCourse.x2 > nextCourse.x1)
                {
                    legClone.lt = LEG_TYPE.RL_LEG;
                }
                else if (curCourse.x2 < nextCourse.x1)
                {
                    legClone.lt = LEG_TYPE.LR_LEG;
                }
                else if (curCourse.x2 < curCourse.x1)
                {
                    legClone.lt = LEG_TYPE.RR_LEG;
                }
                else
                {
                    legClone.lt = LEG_TYPE.LL_LEG;
                }
                legClone.ratio = curCourse.runin;
                octopus.ListOfLeg.Add(legClone);
                legClone.transform.parent = octopus.transform;
                octopusSet.m_nLegCount++;
            }
            else
            {
                // Otherwise the still stretch is split into runs, with one SLEG per run. Example:
                // course_index 5, courses 6 and 7 still and raised, course 8 not raised:
                // currCourse2 ends at 8, the SLEG reaches three rows up, and i jumps so that the
                // next pass starts at course 8.
                for (int i = 0; i < context.nHeight; i++)
                {
                    Course curCourse1 = chainlink.GetCourseClamp(i + course_index);
                    // After the first step, reaching a course that moves ends the walk.
                    if ((i != 0) && (curCourse1.x1 != curCourse1.x2))
                    {
                        break;
                    }

                    int currCourse2 = course_index + i + 1;
                    // Advances past courses that are both raised and still, stopping at the first
                    // one that is not, or at course_index+nHeight.
                    for (; currCourse2 < course_index + context.nHeight; currCourse2++)
                    {
                        Course nextNCourse2 = chainlink.GetCourseClamp(currCourse2);
                        bool isRaise = nextNCourse2.isRaise;
                        if (!isRaise || (nextNCourse2.x1 != nextNCourse2.x2))
                        {
                            break;
                        }
                    }

                    Course prevRowCourse = chainlink.GetCourseClamp(course_index + i - 1);
                    Course rowCourse = chainlink.GetCourseClamp(course_index + i);
                    Course nextCourse2 = chainlink.GetCourseClamp(currCourse2);
                    Course afterCourse2 = chainlink.GetCourseClamp(currCourse2 + 1);

                    // As above, the lx values come from x2 and the cx values from x1, each
                    // normalized by decrementing the larger member of the pair.
                    int current_prev_lx1 = prevRowCourse.x2 + x + curBar.xStart;
                    int current_prev_cx1 = prevRowCourse.x1 + x + curBar.xStart;

                    int current_current_lx1 = rowCourse.x2 + x + curBar.xStart;
                    int current_current_cx1 = rowCourse.x1 + x + curBar.xStart;

                    int current_next_lx1 = nextCourse2.x2 + x + curBar.xStart;
                    int current_next_cx1 = nextCourse2.x1 + x + curBar.xStart;

                    int current_after_lx1 = afterCourse2.x2 + x + curBar.xStart;
                    int current_after_cx1 = afterCourse2.x1 + x + curBar.xStart;

                    if (current_prev_cx1 > current_prev_lx1)
                    {
                        current_prev_cx1--;
                    }
                    if (current_prev_lx1 > current_prev_cx1)
                    {
                        current_prev_lx1--;
                    }

                    if (current_current_cx1 > current_current_lx1)
                    {
                        current_current_cx1--;
                    }
                    if (current_current_lx1 > current_current_cx1)
                    {
                        current_current_lx1--;
                    }


                    if (current_next_cx1 > current_next_lx1)
                    {
                        current_next_cx1--;
                    }
                    if (current_next_lx1 > current_next_cx1)
                    {
                        current_next_lx1--;
                    }


                    if (current_after_cx1 > current_after_lx1)
                    {
                        current_after_cx1--;
                    }
                    if (current_after_lx1 > current_after_cx1)
                    {
                        current_after_lx1--;
                    }


                    // The SLEG sits at this row's x1 position. Its link goes to the x1 position of
                    // course currCourse2, the rows apart being currCourse2 minus the row.
                    POINT keyRow_rowCourse = octopusSet.ClipXY(current_current_cx1, course_index + i);
                    POINT pt0_link = new POINT();
                    pt0_link.x = keyRow_rowCourse.x + (current_next_cx1 - current_current_cx1);
                    pt0_link.y = keyRow_rowCourse.y + currCourse2 - (course_index + i);
                    Octopus octopus0 = octopusSet.GetOctopus(keyRow_rowCourse.x, keyRow_rowCourse.y);
                    octopus0.posX = keyRow_rowCourse.x * context.realDistX;
                    octopus0.posY = keyRow_rowCourse.y * context.realDistY;
                    // The data added to this row's cell repeats the head cell and the next key
                    // computed for course_index.
                    if (layer < pileBarCount)
                    {
                        OctopusData data = new OctopusData();
                        data.Layer = layer;
                        data.curKeyX = keyRow_cur_link.x;
                        data.curKeyY = keyRow_cur_link.y;
                        int nextKeyX = GetNextOctopusKeyX(nextCourse.x1, nextCourse.x2, x, curBar.xStart);
                        int nextKeyY = course_index + 1;
                        data.nextKeyX = nextKeyX;
                        data.nextKeyY = nextKeyY;
                        octopus0.datas.Add(data);
                    }
                    octopus0.used = true;
                    SLEG slegClone = GameObject.Instantiate<SLEG>(slegPrefab);
                    if(layer < pileBarCount)
                    {
                        slegClone.isPile = true;
                    }
                    slegClone.Layer = layer;
                    slegClone.yarn = yarn;
                    slegClone.isTransParent = info.transparent;
                    slegClone.link = pt0_link;
                    // A run of one course gives NORMAL_LEG. A longer run is a top leg, forced when
                    // the course after this row has isForce.
                    if (currCourse2 == (course_index + i + 1))
                    {
                        slegClone.ls = LEG_STATE.NORMAL_LEG;
                    }
                    else
                    {
                        bool isLastForce = chainlink.GetCourseClamp(course_index + i + 1).isForce;
                        if (isLastForce == true)
                        {
                            slegClone.ls = LEG_STATE.TOP_LEG_FORCE;
                        }
                        else
                        {
                            slegClone.ls = LEG_STATE.TOP_LEG;
                        }
                    }

                    if (straight)
                    {
                        slegClone.slt1 = SLEG_TYPE.C_SLEG;
                        slegClone.slt2 = SLEG_TYPE.C_SLEG;
                    }
                    else
                    {
                        // useSLeg1 is reset for each SLEG here, so a tie always resolves to
                        // R_SLEG.
                        bool useSLeg1 = true;
                        if (rowCourse.x1 > prevRowCourse.x2)
                        {
                            slegClone.slt1 = SLEG_TYPE.R_SLEG;
                        }
                        else if (rowCourse.x1 < prevRowCourse.x2)
                        {
                            slegClone.slt1 = SLEG_TYPE.L_SLEG;
                        }
                        else
                        {
                            if (useSLeg1 == true)
                            {
                                slegClone.slt1 = SLEG_TYPE.R_SLEG;
                            }
                            else
                            {
                                slegClone.slt1 = SLEG_TYPE.L_SLEG;
                            }
                        }

                        if (nextCourse2.x1 > rowCourse.x2)
                        {
                            slegClone.slt2 = SLEG_TYPE.R_SLEG;
                            useSLeg1 = true;
                        }
                        else if (nextCourse2.x1 < rowCourse.x2)
                        {
                            slegClone.slt2 = SLEG_TYPE.L_SLEG;
                            useSLeg1 = false;
                        }
                        else
                        {
                            if (useSLeg1 == true)
                            {
                                slegClone.slt2 = SLEG_TYPE.R_SLEG;
                            }
                            else
                            {
                                slegClone.slt2 = SLEG_TYPE.L_SLEG;
                            }
                        }

                        // Either end whose course moves is overridden to LL_SLEG, after the R/L
                        // choice above.
                        if (rowCourse.x2 != rowCourse.x1)
                        {
                            slegClone.slt1 = SLEG_TYPE.LL_SLEG;
                        }

                        if (nextCourse2.x1 != nextCourse2.x2)
                        {
                            slegClone.slt2 = SLEG_TYPE.LL_SLEG;
                        }
                    }

                    // The ratio comes from the course at course_index, not from the row's own
                    // course.
                    slegClone.ratio = curCourse.runin;
                    octopus0.ListOfSLeg.Add(slegClone);
                    slegClone.transform.parent = octopus0.transform;
                    octopusSet.m_nSLegCount++;

                    // Together with the loop increment, this resumes the walk at course
                    // currCourse2.
                    i = currCourse2 - course_index - 1;
                }
            }
        }
    }
    /// <summary>
    /// Handles a course that moves, followed by another moving course. One head plus a NORMAL_LEG
    /// is placed on each cell stepped across between the normalized x1 and x2 in this row, each
    /// linked to its neighbour. A final head and leg at x2 link up to the next course.
    /// </summary>
    void InitChainNormalAndNormal(Project project, BarFace barFace, int layer, Bar curBar, int x, Threading info, int course_index, bool straight, bool isPile)
    {
        Yarn yarn = null;
        if (info.yarnIndex >= 0 && info.yarnIndex < project.yarns.yarnList.Count)
        {
            yarn = project.yarns.yarnList[info.yarnIndex];
        }
        Chainlink chainlink = project.chainlinks.list_Chainlink[curBar.chainlink];
        OctopusSet octopusSet = GetOctopusSet(barFace);
        Course curCourse = chainlink.GetCourseClamp(course_index);
        Course nextCourse = chainlink.GetCourseClamp(course_index+1);
        int chainXStart = curBar.xStart;
        int current_cur_lx1 = curCourse.x1 + x + chainXStart;
        int current_cur_lx2 = curCourse.x2 + x + chainXStart;
        if (current_cur_lx1 > current_cur_lx2)
        {
            current_cur_lx1--;
        }
        if (current_cur_lx2 > current_cur_lx1)
        {
            current_cur_lx2--;
        }
        // Rightward lapping. Example: x1 2 and x2 5 (x and xStart 0) normalize to 2 and 4, so
        // cells 2 and 3 link to 3 and 4, and the final element sits at 4. Equal positions skip
        // both loops.
        if (current_cur_lx2 > current_cur_lx1)
        {
            for (int i = current_cur_lx1; i < current_cur_lx2; i++)
            {
                POINT keyRow_cur_link = octopusSet.ClipXY(i, course_index);
                POINT link;
                link.x = keyRow_cur_link.x + 1;
                link.y = keyRow_cur_link.y;
                Octopus octopus = octopusSet.GetOctopus(keyRow_cur_link.x, keyRow_cur_link.y);
                octopus.posX = keyRow_cur_link.x * context.realDistX;
                octopus.posY = keyRow_cur_link.y * context.realDistY;
                if (layer < pileBarCount)
                {
                    OctopusData data = new OctopusData();
                    data.Layer = layer;
                    data.curKeyX = keyRow_cur_link.x;
                    data.curKeyY = keyRow_cur_link.y;
                    int nextKeyX = GetNextOctopusKeyX(nextCourse.x1, nextCourse.x2, x, curBar.xStart);
                    int nextKeyY = course_index + 1;
                    data.nextKeyX = nextKeyX;
                    data.nextKeyY = nextKeyY;
                    octopus.datas.Add(data);
                }
                octopus.used = true;
                octopus.hasHead = true;
                HEAD headClone = GameObject.Instantiate<HEAD>(headPrefab);
                headClone.Layer = layer;
                headClone.yarn = yarn;
                headClone.isTransParent = info.transparent;
                headClone.ratio = curCourse.runin;
                if(layer < pileBarCount)
                {
                    headClone.isPile = true;
                }
                if (curCourse.x2 > curCourse.x1)
                {
                    if (curCourse.x2 > nextCourse.x1)
                    {
                        headClone.ht = HEAD_TYPE.R_HEAD;
                    }
                    else
                    {
                        headClone.ht = HEAD_TYPE.O_HEAD;
                    }
                }
                else if (curCourse.x1 > curCourse.x2)
                {
                    if (curCourse.x2 < nextCourse.x1)
                    {
                        headClone.ht = HEAD_TYPE.L_HEAD;
                    }
                    else
                    {
                        headClone.ht = HEAD_TYPE.O_HEAD;
                    }
                }

                octopus.ListOfHead.Add(headClone);
                headClone.transform.parent = octopus.transform;
                octopusSet.m_nHeadCount++;

                LEG legClone = GameObject.Instantiate<LEG>(legPrefab);
                if(layer < pileBarCount)
                {
                    legClone.isPile = true;
                }
                legClone.Layer = layer;
                legClone.yarn = yarn;
                legClone.isTransParent = info.transparent;
                legClone.isTreated = false;
                legClone.link = link;
                legClone.ls = LEG_STATE.NORMAL_LEG;
                legClone.ratio = curCourse.runin;
                if (curCourse.x2 > nextCourse.x1)
                {
                    legClone.lt = LEG_TYPE.RL_LEG;
                }
                else if (curCourse.x2 < nextCourse.x1)
                {
                    legClone.lt = LEG_TYPE.LR_LEG;
                }
                else if (curCourse.x2 < curCourse.x1)
                {
                    legClone.lt = LEG_TYPE.RR_LEG;
                }
                else
                {
                    legClone.lt = LEG_TYPE.LL_LEG;
                }
                octopus.ListOfLeg.Add(legClone);
                legClone.transform.parent = octopus.transform;
                octopusSet.m_nLegCount++;
            }
        }
        else if (current_cur_lx1 > current_cur_lx2)
        {
            // Leftward lapping. Example: x1 5 and x2 2 normalize to 4 and 2, so cells 4 and 3 link
            // to 3 and 2, and the final element sits at 2.
            for (int i = current_cur_lx1; i > current_cur_lx2; i--)
            {
                POINT keyRow_cur_link = octopusSet.ClipXY(i, course_index);
                POINT link;
                link.x = keyRow_cur_link.x - 1;
                link.y = keyRow_cur_link.y;
                Octopus octopus = octopusSet.GetOctopus(keyRow_cur_link.x, keyRow_cur_link.y);
                octopus.posX = keyRow_cur_link.x * context.realDistX;
                octopus.posY = keyRow_cur_link.y * context.realDistY;
                if (layer < pileBarCount)
                {
                    OctopusData data = new OctopusData();
                    data.Layer = layer;
                    data.curKeyX = keyRow_cur_link.x;
                    data.curKeyY = keyRow_cur_link.y;
                    int nextKeyX = GetNextOctopusKeyX(nextCourse.x1, nextCourse.x2, x, curBar.xStart);
                    int nextKeyY = course_index + 1;
                    data.nextKeyX = nextKeyX;
                    data.nextKeyY = nextKeyY;
                    octopus.datas.Add(data);
                }
                octopus.used = true;
                octopus.hasHead = true;
                HEAD headClone = GameObject.Instantiate<HEAD>(headPrefab);
                headClone.Layer = layer;
                headClone.yarn = yarn;
                headClone.isTransParent = info.transparent;
                headClone.ratio = curCourse.runin;
                if(layer < pileBarCount)
                {
                    headClone.isPile = true;
                }
                if (curCourse.x2 > curCourse.x1)
                {
                    if (curCourse.x2 > nextCourse.x1)
                    {
                        headClone.ht = HEAD_TYPE.R_HEAD;
                    }
                    else
                    {
                        headClone.ht = HEAD_TYPE.O_HEAD;
                    }
                }
                else if (curCourse.x2 < curCourse.x1)
                {
                    if (curCourse.x2 < nextCourse.x1)
                    {
                        headClone.ht = HEAD_TYPE.L_HEAD;
                    }
                    else
                    {
                        headClone.ht = HEAD_TYPE.O_HEAD;
                    }
                }

                octopus.ListOfHead.Add(headClone);
                headClone.transform.parent = octopus.transform;
                octopusSet.m_nHeadCount++;

                LEG legClone = GameObject.Instantiate<LEG>(legPrefab);
                if(layer < pileBarCount)
                {
                    legClone.isPile = true;
                }
                legClone.Layer = layer;
                legClone.yarn = yarn;
                legClone.isTransParent = info.transparent;
                legClone.isTreated = false;
                legClone.link = link;
                legClone.ratio = curCourse.runin;
                legClone.ls = LEG_STATE.NORMAL_LEG;
                if (curCourse.x2 > nextCourse.x1)
                {
                    legClone.lt = LEG_TYPE.RL_LEG;
                }
                else if (curCourse.x2 < nextCourse.x1)
                {
                    legClone.lt = LEG_TYPE.LR_LEG;
                }
                else if (curCourse.x2 < curCourse.x1)
                {
                    legClone.lt = LEG_TYPE.RR_LEG;
                }
                else
                {
                    legClone.lt = LEG_TYPE.LL_LEG;
                }
                octopus.ListOfLeg.Add(legClone);
                legClone.transform.parent = octopus.transform;
                octopusSet.m_nLegCount++;
            }
        }

        // Only the normalized next x1 is used, as the column the final leg reaches.
        int next_current_lx1 = nextCourse.x1 + x + chainXStart;
        int next_current_lx2 = nextCourse.x2 + x + chainXStart;
        if (next_current_lx1 > next_current_lx2)
        {
            next_current_lx1--;
        }
        if (next_current_lx2 > next_current_lx1)
        {
            next_current_lx2--;
        }

        // Final element at x2. Example: x2 at 4 and next x1 at 6 give a link two columns right and
        // one row up.
        POINT cur_linkRow_link = octopusSet.ClipXY(current_cur_lx2, course_index);
        POINT cur_next_link;
        cur_next_link.x = cur_linkRow_link.x + (next_current_lx1 - current_cur_lx2);
        cur_next_link.y = cur_linkRow_link.y + 1;
        Octopus octopus_cur = octopusSet.GetOctopus(cur_linkRow_link.x, cur_linkRow_link.y);
        octopus_cur.posX = cur_linkRow_link.x * context.realDistX;
        octopus_cur.posY = cur_linkRow_link.y * context.realDistY;
        if (layer < pileBarCount)
        {
            OctopusData data = new OctopusData();
            data.Layer = layer;
            data.curKeyX = cur_linkRow_link.x;
            data.curKeyY = cur_linkRow_link.y;
            int nextKeyX = GetNextOctopusKeyX(nextCourse.x1, nextCourse.x2, x, curBar.xStart);
            int nextKeyY = course_index + 1;
            data.nextKeyX = nextKeyX;
            data.nextKeyY = nextKeyY;
            octopus_cur.datas.Add(data);
        }
        octopus_cur.used = true;
        octopus_cur.hasHead = true;
        HEAD headClone_cur = GameObject.Instantiate<HEAD>(headPrefab);
        headClone_cur.Layer = layer;
        headClone_cur.isTransParent = info.transparent;
        headClone_cur.ratio = curCourse.runin;
        headClone_cur.yarn = yarn;
        if(layer < pileBarCount)
        {
            headClone_cur.isPile = true;
        }
        if (curCourse.x2 > curCourse.x1)
        {
            if (curCourse.x2 > nextCourse.x1)
            {
                headClone_cur.ht = HEAD_TYPE.R_HEAD;
            }
            else
            {
                headClone_cur.ht = HEAD_TYPE.O_HEAD;
            }
        }
        else if (curCourse.x2 < curCourse.x1)
        {
            if (curCourse.x2 < nextCourse.x1)
            {
                headClone_cur.ht = HEAD_TYPE.L_HEAD;
            }
            else
            {
                headClone_cur.ht = HEAD_TYPE.O_HEAD;
            }
        }

        octopus_cur.ListOfHead.Add(headClone_cur);
        headClone_cur.transform.parent = octopus_cur.transform;
        octopusSet.m_nHeadCount++;

        LEG curLegClone = GameObject.Instantiate<LEG>(legPrefab);
        if(layer < pileBarCount)
        {
            curLegClone.isPile = true;
        }
        curLegClone.Layer = layer;
        curLegClone.yarn = yarn;
        curLegClone.isTransParent = info.transparent;
        curLegClone.ratio = curCourse.runin;
        curLegClone.isTreated = false;
        curLegClone.link = cur_next_link;
        curLegClone.ls = LEG_STATE.NORMAL_LEG;
        if (curCourse.x2 > nextCourse.x1)
        {
            curLegClone.lt = LEG_TYPE.RL_LEG;
        }
        else if (curCourse.x2 < nextCourse.x1)
        {
            curLegClone.lt = LEG_TYPE.LR_LEG;
        }
        else if (curCourse.x2 < curCourse.x1)
        {
            curLegClone.lt = LEG_TYPE.RR_LEG;
        }
        else
        {
            curLegClone.lt = LEG_TYPE.LL_LEG;
        }
        octopus_cur.ListOfLeg.Add(curLegClone);
        curLegClone.transform.parent = octopus_cur.transform;
        octopusSet.m_nLegCount++;
    }

    /// <summary>
    /// Returns the normalized x2 position of a course, in the same coordinates used for the key
    /// cells. Example: x1 3, x2 5, x 10, xStart 0 give 15, reduced to 14. With x1 5 and x2 3, x2
    /// gives 13, and 13 is returned unchanged.
    /// </summary>
    int GetNextOctopusKeyX(int x1, int x2 , int x, int xStart)
    {
        int current_next_cx1 = x2 + x + xStart;
        int current_next_lx1 = x1 + x + xStart;
        if (current_next_cx1 > current_next_lx1)
        {
            current_next_cx1--;
        }
        if (current_next_lx1 > current_next_cx1)
        {
            current_next_lx1--;
        }
        return current_next_cx1;
    }

    /// <summary>
    /// Before_Optimize always runs first and After_Optimize always runs last. The relaxation in
    /// between runs only when context.optimization is set.
    /// </summary>
    void Optimize(BarFace barFace)
    {
        Before_Optimize(barFace);
        OctopusSet octopusSet = GetOctopusSet(barFace);
        int arrWidth = context.arrWidth[(int)barFace];
        int arrHeight = context.nHeight;

        if (context.optimization == true)
        {
            // Visits every cell 32 times in row order: x = i % arrWidth and y = (i / arrWidth) %
            // arrHeight. Example: with width 4 and height 3, i 13 gives x 1 and y 0, the second
            // pass over row 0.
            int recursiveCount = 32;
            for (int i = 0; i < arrWidth * arrHeight * recursiveCount; i++)
            {
                int x = i % arrWidth;
                int y = (i / arrWidth) % arrHeight;
                Octopus cur_octopus = octopusSet.GetOctopus(x, y);
                if (cur_octopus.used == false)
                {
                    continue;
                }
                Octopus nextSearch_octopus = null;
                float nextSearch_octopus_realpt_x = 0;
                float prevSearchRealPosX = 0;
                // Scans up to arrWidth cells to the right for the nearest used cell in the same
                // row. Its position is measured with FindRealPosX at the scanned column index.
                for (int j = 1; j <= arrWidth; j++)
                {
                    nextSearch_octopus = octopusSet.GetOctopus((x + j), y);
                    if (nextSearch_octopus.used == true)
                    {
                        nextSearch_octopus_realpt_x = octopusSet.FindRealPosX(nextSearch_octopus, x + j);
                        break;
                    }
                    else
                    {
                        nextSearch_octopus = null;
                    }
                }

                Octopus prevSearch_octopus = null;
                // The same scan runs to the left. prevSearch_octopus stays null if no used cell is
                // found.
                for (int j = 1; j <= arrWidth; j++)
                {
                    prevSearch_octopus = octopusSet.GetOctopus(x - j, y);
                    if (prevSearch_octopus.used == true)
                    {
                        prevSearchRealPosX = octopusSet.FindRealPosX(prevSearch_octopus, x - j);
                        break;
                    }
                    else
                    {
                        prevSearch_octopus = null;
                    }
                }

                float midPoint_x = octopusSet.FindMidPoint_X(cur_octopus, x, y, project.guidebar);

                // With span_effect on, posY is shifted by the gap between FindMidPoint_Y and the
                // cell's current FindRealPosY.
                if (context.span_effect == true)
                {
                    float midPoint_y = octopusSet.FindMidPoint_Y(cur_octopus, x, y, project.guidebar);
                    cur_octopus.posY = cur_octopus.posY + (midPoint_y - octopusSet.FindRealPosY(cur_octopus, y));
                }
                // x optimze 진행.
                int state = 0;
                if ((nextSearch_octopus != null) && (nextSearch_octopus.used == true)) state |= 1; //nextSearch_octopus가 유효
                if ((prevSearch_octopus != null) && (prevSearch_octopus.used == true)) state |= 2;// prevSearch_octopus가 유효
                if (cur_octopus.used == true) state |= 4;//cur_octopus가 유효
                if (state == 7)
                {
                    cur_octopus.posX = cur_octopus.posX + (midPoint_x - octopusSet.FindRealPosX(cur_octopus, x));
                }
                else if (state == 6)
                {
                    if (prevSearchRealPosX > midPoint_x)
                    {
                        cur_octopus.posX = cur_octopus.posX + (prevSearchRealPosX - octopusSet.FindRealPosX(cur_octopus, x));
                    }
                    else
                    {
                        cur_octopus.posX = cur_octopus.posX + (midPoint_x - octopusSet.FindRealPosX(cur_octopus, x));
                    }
                }
                else if (state == 5)
                {
                    if (nextSearch_octopus_realpt_x < midPoint_x)
                    {
                        cur_octopus.posX = cur_octopus.posX + (nextSearch_octopus_realpt_x - octopusSet.FindRealPosX(cur_octopus, x));
                    }
                    else
                    {
                        cur_octopus.posX = cur_octopus.posX + (midPoint_x - octopusSet.FindRealPosX(cur_octopus, x));
                    }
                }
                else
                {
                    cur_octopus.posX = cur_octopus.posX + (midPoint_x - octopusSet.FindRealPosX(cur_octopus, x));
                }
            }
        }
        After_Optimize(barFace);
    }

    /// <summary>
    /// Runs three passes over the used cells. The first clears hasHead where the cell above is
    /// unused. The second gives each LEG target a back-pointing MLEG. The third gives both anchors
    /// of each non-straight SLEG an MLEG.
    /// </summary>
    void Before_Optimize(BarFace barFace)
    {
        int arrWidth = context.arrWidth[(int)barFace];
        int arrHeight = context.nHeight;
        OctopusSet octopusSet = GetOctopusSet(barFace);

        for (int x = 0; x < arrWidth; x++)
        {
            for (int y = 0; y < arrHeight; y++)
            {
                Octopus octopus = octopusSet.GetOctopus(x, y);
                if (octopus.used == false) continue;
                // The heads stay in ListOfHead; only the flag and the set's head count change.
                Octopus nextOctopus = octopusSet.GetOctopus(x, y + 1);
                if (nextOctopus.used == false)
                {
                    octopus.hasHead = false;
                    octopusSet.m_nHeadCount -= octopus.ListOfHead.Count;
                }
            }
        }

        for (int x = 0; x < arrWidth; x++)
        {
            for (int y = 0; y < arrHeight; y++)
            {
                Octopus cur_octopus = octopusSet.GetOctopus(x, y);
                if (cur_octopus.used == false)
                {
                    continue;
                }
                // The MLEG goes on the cell the leg reaches, and its link points back to the
                // source cell, shifted by however much ClipXY moved the target. Example: source
                // (3,2) and link (5,3) with no clipping give an MLEG at (5,3) linking to (3,2).
                for (int i = 0; i < cur_octopus.ListOfLeg.Count; i++)
                {
                    LEG leg = cur_octopus.ListOfLeg[i];
                    // Legs with no link get no mirrored MLEG.
                    if (leg.ls == LEG_STATE.NO_LEG)
                    {
                        continue;
                    }

                    POINT fixed_link = octopusSet.ClipXY(leg.link.x, leg.link.y);
                    Octopus nextOctopus = octopusSet.GetOctopus(fixed_link.x, fixed_link.y);
                    MLEG fixedLeg = new MLEG();
                    fixedLeg.yarn = leg.yarn;
                    fixedLeg.ls = leg.ls;
                    fixedLeg.ratio = leg.ratio;
                    fixedLeg.link.x = x + fixed_link.x - leg.link.x;
                    fixedLeg.link.y = y + fixed_link.y - leg.link.y;
                    nextOctopus.ListOfMLeg.Add(fixedLeg);
                    octopusSet.m_nMLegCount++;
                }
            }
        }

        for (int x = 0; x < arrWidth; x++)
        {
            for (int y = 0; y < arrHeight; y++)
            {
                Octopus cur_octopus = octopusSet.GetOctopus(x, y);
                if (cur_octopus.used == false)
                {
                    continue;
                }
                for (int i = 0; i < cur_octopus.ListOfSLeg.Count; i++)
                {
                    Octopus sLeftFixedOcto = null;
                    Octopus sRightFixedOcto = null;
                    POINT left_link;
                    POINT right_link;

                    SLEG curSleg = cur_octopus.ListOfSLeg[i];
                    if (curSleg.ls == LEG_STATE.NO_LEG)
                    {
                        continue;
                    }

                    // A C_SLEG on either side means no MLEG for that SLEG.
                    if ((curSleg.slt1 == SLEG_TYPE.C_SLEG) || (curSleg.slt2 == SLEG_TYPE.C_SLEG))
                    {
                        continue;
                    }

                    // The left anchor is the previous column when slt1 is R_SLEG or slt2 is
                    // RR_SLEG; otherwise it is the current cell.
                    if ((curSleg.slt1 == SLEG_TYPE.R_SLEG) || (curSleg.slt2 == SLEG_TYPE.RR_SLEG))
                    {
                        sLeftFixedOcto = octopusSet.GetOctopus(x - 1, y);
                        left_link.x = x - 1;
                        left_link.y = y;
                    }
                    else
                    {
                        sLeftFixedOcto = cur_octopus;
                        left_link.x = x;
                        left_link.y = y;
                    }

                    // The right anchor is one column left of the link when slt2 is R_SLEG or
                    // RR_SLEG; otherwise it is the link cell.
                    if ((curSleg.slt2 == SLEG_TYPE.R_SLEG) || (curSleg.slt2 == SLEG_TYPE.RR_SLEG))
                    {
                        POINT keyRow_link = octopusSet.ClipXY(curSleg.link.x - 1, curSleg.link.y);
                        sRightFixedOcto = octopusSet.GetOctopus(keyRow_link);
                        right_link.x = curSleg.link.x - 1;
                        right_link.y = curSleg.link.y;
                    }
                    else
                    {
                        POINT keyRow_link = octopusSet.ClipXY(curSleg.link.x, curSleg.link.y);
                        sRightFixedOcto = octopusSet.GetOctopus(keyRow_link);
                        right_link.x = curSleg.link.x;
                        right_link.y = curSleg.link.y;                        
                    }

                    // fixedLeg first links toward the right anchor and is added to the left cell.
                    // Its link is then set toward the left anchor before it is added to the right
                    // cell, so the MLEG count rises by two.
                    MLEG fixedLeg = new MLEG();
                    POINT sleftOcto = octopusSet.ClipXY(left_link.x, left_link.y);
                    fixedLeg.yarn = curSleg.yarn;
                    fixedLeg.link.x = right_link.x + sleftOcto.x - left_link.x;
                    fixedLeg.link.y = right_link.y + sleftOcto.y - left_link.y;
                    fixedLeg.ls = curSleg.ls;
                    fixedLeg.ratio = curSleg.ratio;

                    sLeftFixedOcto.ListOfMLeg.Add(fixedLeg);
                    octopusSet.m_nMLegCount++;

                    POINT sRightOcto = octopusSet.ClipXY(right_link.x, right_link.y);

                    fixedLeg.link.x = left_link.x + sRightOcto.x - right_link.x;
                    fixedLeg.link.y = left_link.y + sRightOcto.y - right_link.y;
                    sRightFixedOcto.ListOfMLeg.Add(fixedLeg);
                    octopusSet.m_nMLegCount++;
                }
            }
        }
    }

    /// <summary>
    /// Sets head_wideness for each used cell that has a used cell directly above. The value comes
    /// from the head types above and the slope between the two cells.
    /// </summary>
    void After_Optimize(BarFace barFace)
    {
        int arrWidth = context.arrWidth[(int)barFace];
        int arrHeight = context.nHeight;
        OctopusSet octopusSet = GetOctopusSet(barFace);
        for (int x = 0; x < arrWidth; x++)
        {
            for (int y = 0; y < arrHeight; y++)
            {
                Octopus curOcto = octopusSet.GetOctopus(x, y);
                Octopus nextOcto = octopusSet.GetOctopus(x, y + 1);
                if ((curOcto.used == false) || (nextOcto.used == false))
                {
                    continue;
                } // 다음 옥토가 있을 때만..
                
                // Both x positions are measured with the same column index x; the y positions use
                // y and y+1.
                float lx = Mathf.Abs(octopusSet.FindRealPosX(curOcto, x) - octopusSet.FindRealPosX(nextOcto, x));
                float ly = Mathf.Abs(octopusSet.FindRealPosY(curOcto, y) - octopusSet.FindRealPosY(nextOcto,(y+1)));
                float span_effect_angle = 0;
                // Vertical alignment takes the right-angle value (about pi/2), which is the upper
                // end of the Atan range used below.
                if (lx == 0)
                {
                    span_effect_angle = 1.570795f;
                }
                else
                {
                    span_effect_angle = Mathf.Atan(ly / lx);
                }

                if (span_effect_angle < 0)
                {
                    span_effect_angle = span_effect_angle * -1;
                }

                // Head types above are weighted O_HEAD = 1, R_HEAD = 2 and L_HEAD = 0.
                int cnt1 = 0;
                for (int i = 0; i < nextOcto.ListOfHead.Count; i++)
                {
                    HEAD head = nextOcto.ListOfHead[i];
                    if (head.ht == HEAD_TYPE.O_HEAD)
                    {
                        cnt1 = cnt1 + 1;
                    }
                    else if (head.ht == HEAD_TYPE.R_HEAD)
                    {
                        cnt1 = cnt1 + 2;
                    }
                }
                if (curOcto.hasHead == true)
                {
                    if (nextOcto.ListOfHead.Count > 0)
                    {
                        // With n heads above and weight c, (2n - c)c / n^2 lies between 0 and 1.
                        // It is averaged with the normalized angle and then halved. Example: one O
                        // and one R give n 2 and c 3, so 0.75; a 45-degree angle gives 0.5, so
                        // (0.375 + 0.25) / 2 = 0.3125.
                        curOcto.head_wideness = (nextOcto.ListOfHead.Count * 2 - cnt1) * cnt1 / Mathf.Pow(nextOcto.ListOfHead.Count, 2);
                        curOcto.head_wideness = 0.5f * curOcto.head_wideness + 0.5f * (span_effect_angle / 1.570795f);
                        curOcto.head_wideness = curOcto.head_wideness / 2;
                    }
                    else
                    {
                        curOcto.head_wideness = 0;
                    }
                }
                //최대값에 대한 예외 처리
                if (curOcto.head_wideness < 0)
                {
                    curOcto.head_wideness = 0;
                }
                else if (curOcto.head_wideness > 1)
                {
                    curOcto.head_wideness = 1;
                }

            }
        }
    }

    /// <summary>
    /// Draws with a fresh SimulationRender for each face that the project type uses.
    /// </summary>
    public void Render()
    {
        if (project.environment.type == ProjectType.ProjectTricot)
        {
            SimulationRender sRender = new SimulationRender();
            sRender.Draw(frontOctopusSet,context,BarFace.FaceFront);
        }
        else if (project.environment.type == ProjectType.ProjectDoubleRaschel)
        {
           
            SimulationRender sRender = new SimulationRender();
            sRender.Draw(frontOctopusSet, context, BarFace.FaceFront);
             sRender = new SimulationRender();
            sRender.Draw(backOctopusSet, context, BarFace.FaceBack);
           
        }
        else if (project.environment.type == ProjectType.ProjectJacquard)
        {
           // 잭카드 임시 이미지 소환
            SimulationRender sRender = new SimulationRender();
            sRender.Draw(backOctopusSet, context, BarFace.FaceBack);

            // Adds a textured quad sized to the back face's width and to environment.course rows,
            // both scaled by 0.01. It is centred on the octopus parent and parented to it.
            GameObject jParent = GameObject.Instantiate(jacquard);
            jParent.GetComponent<MeshRenderer>().material.mainTexture = Resources.Load("1") as Texture2D;
            float w = context.realDistX * context.arrWidth[(int)BarFace.FaceBack] * 0.01f;
            float h = context.realDistY * project.environment.course * 0.01f;
            jParent.transform.localScale = new Vector3(w, h, 1);
            jParent.transform.position = octopusSetParent.transform.position;
            jParent.transform.parent = octopusSetParent.transform;
        }
    }

    /// <summary>
    /// DataManager.LoadData receives the project by ref and may replace it.
    /// </summary>
    void LoadData( string fileName)
    {
        DataManager.LoadData(ref project, fileName);
    }

    /// <summary>
    /// Toggles the active state of pile LEG and SLEG objects on both sets, whatever the project
    /// type. Heads and MLEG entries are left untouched.
    /// </summary>
    public void Show_PileLeg(bool isShow)
    {
        for (int i =0;i< frontOctopusSet.octopusList.Count;i++)
        {
            Octopus octopus = frontOctopusSet.octopusList[i];
            for(int j=0;j < octopus.ListOfLeg.Count;j++)
            {
                if(octopus.ListOfLeg[j].isPile)
                {
                    octopus.ListOfLeg[j].gameObject.SetActive(isShow);
                }
            }
            for(int j= 0;j < octopus.ListOfSLeg.Count;j++)
            {
                 if(octopus.ListOfSLeg[j].isPile)
                 {
                     octopus.ListOfSLeg[j].gameObject.SetActive(isShow);
                 }
            }
        }

        for(int i =0 ; i < backOctopusSet.octopusList.Count;i++)
        {
            Octopus octopus = backOctopusSet.octopusList[i];
            for(int j=0;j < octopus.ListOfLeg.Count;j++)
            {
               if(octopus.ListOfLeg[j].isPile)
               {
                   octopus.ListOfLeg[j].gameObject.SetActive(isShow);
               }
            }
            for(int j=0;j < octopus.ListOfSLeg.Count;j++)
            {
                 if(octopus.ListOfSLeg[j].isPile)
                 {
                     octopus.ListOfSLeg[j].gameObject.SetActive(isShow);
                 }                
            }
        }
    }

    /// <summary>
    /// Clears both face sets. The context, the bar counts and any jacquard quad under the parent
    /// stay as they are.
    /// </summary>
    public void Clear()
    {
        
        frontOctopusSet.Clear();
        backOctopusSet.Clear();
    }
}
