/*
 * Keeps a wrapping grid of Octopus objects, nWidth columns by nHeight rows, and moves their
 * rendered positions toward the cells they are linked to. Initialize must run first: it stores the
 * grid size and the render spacing per cell and instantiates one prefab copy per cell, and Clear
 * destroys them and zeroes the counts. Every lookup wraps coordinates through ClipX and ClipY, so
 * a link past an edge reaches the cell on the opposite side. FindRealPosX and FindRealPosY then
 * add whole grid widths or heights so that such a cell still renders beyond the edge.
 * FindMidPoint_X and FindMidPoint_Y use these to compute one cell's new position from its links.
 */
using DoubleRaschel;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DoubleRaschel
{
    public class OctopusSet : MonoBehaviour
    {
        [Header("[Prefab]")]
        [SerializeField] private Octopus octopusPrefab = null;

        /// <summary>
        /// Cells in row-major order: the cell at column x, row y sits at index y * nWidth + x, so
        /// the list length must stay nWidth * nHeight for GetOctopus to index correctly.
        /// </summary>
        public List<Octopus> octopusList = new List<Octopus>();

        public BarFace barFace;
        public int nWidth;
        public int nHeight;

        public int m_nHeadCount;
        public int m_nLegCount;
        public int m_nSLegCount;
        public int m_nMLegCount;

        public int m_nBarMax;

        /// <summary>
        /// Rendered distance between neighbouring cells; FindRealPos multiplies it by the grid size
        /// to shift a wrapped cell by whole repeats, and FindMidPoint divides by it to work in cell
        /// spacings.
        /// </summary>
        float m_nRenderDist_X;
        float m_nRenderDist_Y;

        /// <summary>
        /// コンストラクション構造体初期化
        /// </summary>
        /// <param name="project"></param>
        /// <param name="nWidth">プロジェクトの幅</param>
        /// <param name="nHeight">コンストラクションダイアグラムの高さ</param>
        /// <param name="barCount">バー数</param>
        public void Initialize(Project project, int nWidth, int nHeight, int barCount, float nRealDistX, float nRealDistY)
        {
            this.nWidth = nWidth;
            this.nHeight = nHeight;

            this.m_nBarMax = barCount;

            this.m_nRenderDist_X = nRealDistX;
            this.m_nRenderDist_Y = nRealDistY;

            // Creates one instance per cell, named by its list index and parented under this
            // object; the list is appended to, so Clear must run before a second Initialize to
            // keep the length at nWidth * nHeight.
            for (int i = 0; i < nHeight * nWidth; ++i)
            {
                Octopus octo = Instantiate(octopusPrefab);
                octo.name = "Octopus_" + i;
                octo.transform.parent = this.transform;
                octopusList.Add(octo);
            }
        }

        public void Clear()
        {
            // Destroys each cell's GameObject before emptying the list; with width and height
            // zeroed afterwards, ClipX and ClipY would divide by zero until Initialize runs again.
            for (int i = 0; i < octopusList.Count; i++)
            {
                GameObject.Destroy(octopusList[i].gameObject);
            }
            octopusList.Clear();

            nWidth = 0;
            nHeight = 0;

            m_nHeadCount = 0;
            m_nLegCount = 0;
            m_nSLegCount = 0;
            m_nMLegCount = 0;

            m_nBarMax = 0;
        }

        public int ClipX(int x)
        {
            // C# % keeps the sign of the dividend, so a negative remainder is moved up by one
            // width: with nWidth 10, -3 stays -3 and becomes 7, while 23 gives 3.
            x = x % nWidth;
            if (x < 0)
            {
                x += nWidth;
            }
            return x;
        }

        public int ClipY(int y)
        {
            // Same wrap as ClipX, along rows with nHeight.
            y = y % nHeight;
            if (y < 0)
            {
                y += nHeight;
            }
            return y;
        }

        public POINT ClipXY(int x, int y)
        {
            POINT p;
            p.x = ClipX(x);
            p.y = ClipY(y);
            return p;
        }

        public Octopus GetOctopus(int x, int y)
        {
            // Wraps both coordinates before indexing, so any integer pair is accepted: x 12, y -1
            // on a 10 by 4 grid reads column 2 of row 3, index 32.
            return octopusList[ClipY(y) * nWidth + ClipX(x)];
        }

        public Octopus GetOctopus(POINT p)
        {
            return GetOctopus(p.x, p.y);
        }

        public float FindRealPosX(Octopus octo, int x)
        {
            float render_x = octo.posX;
            // div is the floor of x / nWidth; integer division truncates toward zero, so negatives
            // use (x + 1) / nWidth - 1: with nWidth 10, -1 gives -1, -10 gives -1 and -11 gives
            // -2.
            int div = x >= 0 ? x / nWidth : (x + 1) / nWidth - 1;
            if (div != 0)
            {
                // Shifts the cell's own posX by that many whole grid widths: x 23, nWidth 10,
                // spacing 5 adds 2 * 5 * 10 = 100.
                render_x += div * m_nRenderDist_X * nWidth;
            }
            return render_x;
        }

        public float FindRealPosY(Octopus octo, int y)
        {
            float render_y = octo.posY;
            // Same floor division and shift as FindRealPosX, by rows with m_nRenderDist_Y.
            int div = y >= 0 ? y / nHeight : (y + 1) / nHeight - 1;
            if (div != 0)
            {
                render_y += div * m_nRenderDist_Y * nHeight;
            }
            return render_y;
        }

        /// <summary>
        /// Returns a new horizontal render position for the cell at (x, y). Each link gives an
        /// offset d from this cell in cell spacings and a weight w; the result solves for the z
        /// where the weighted sum of (z - d)^3 is zero, converts it back to render units and blends
        /// toward it.
        /// </summary>
        public float FindMidPoint_X(Octopus octo, int x, int y, Guidebar guideBar)
        {
            // alpha is the share of the solved position in the result, beta the base leg weight
            // before distance falloff, gamma the base weight of a vertical neighbour, and delta
            // the extra weight of a forced leg.
            const float alpha = 0.8f;
            const float beta = 1.0f;        //触手力
            const float gamma = 20.0f;       //触手力
            const float delta = 70.0f;      //ピード力

            // zr collects the total weight and c1, c2, c3 the weighted -3d, 3d^2 and -d^3 terms,
            // so after dividing by zr the cubic z^3 + c1 z^2 + c2 z + c3 equals the weighted mean
            // of (z - d)^3.
            float zr = 0;
            float c1 = 0;
            float c2 = 0;
            float c3 = 0;

            LEG leg = null;
            Octopus nextOcto = null;

            float prevRenderX = FindRealPosX(octo, x);

            //触手---
            for (int i = 0; i < octo.ListOfLeg.Count; ++i)
            {
                leg = octo.ListOfLeg[i];

                //結んでいない触手は剛体とみなす
                if (leg.ls == LEG_STATE.NO_LEG)
                {
                    continue;
                }

                // The link may point outside the grid; GetOctopus wraps it, while FindRealPosX
                // takes the unwrapped column so the neighbour's position stays on the side the
                // link points to.
                nextOcto = GetOctopus(leg.link.x, leg.link.y);

                float nextRenderX = FindRealPosX(nextOcto, leg.link.x);

                float nPower = beta;
                // The gap is the column distance to the linked cell, at least 1 so the cube below
                // never divides by zero; the base weight falls off with that cube.
                int nGap = Mathf.Max(Mathf.Abs(x - leg.link.x), 1);
                nextRenderX = (nextRenderX - prevRenderX) / m_nRenderDist_X;

                nPower /= (nGap * nGap * nGap);

                //速編小密結編時、触手はより強く引力が働く
                if (leg.ls == LEG_STATE.BOTTOM_LEG_FORCE || leg.ls == LEG_STATE.TOP_LEG_FORCE)
                {
                    nPower += delta;
                }

                // A ratio below 100 adds its shortfall to the weight. Example: gap 2, ratio 80,
                // not forced gives 1/8 + 20 = 20.125.
                if (leg.ratio < 100)
                {
                    nPower += (100 - leg.ratio);
                }

                zr += nPower;

                c1 -= 3.0f * (nPower * nextRenderX);
                c2 += 3.0f * (nPower * nextRenderX * nextRenderX);
                c3 -= (nPower * nextRenderX * nextRenderX * nextRenderX);
            }

            // MLeg links are weighted the same way as legs, but none is skipped by its state.
            for (int i = 0; i < octo.ListOfMLeg.Count; ++i)
            {
                MLEG mLeg = octo.ListOfMLeg[i];
                Octopus otherOcto = GetOctopus(mLeg.link.x, mLeg.link.y);
                float renderX = FindRealPosX(otherOcto, mLeg.link.x);
                float nPower = beta;

                renderX = (renderX - prevRenderX) / m_nRenderDist_X;

                int nGap = Mathf.Max(Mathf.Abs(x - mLeg.link.x), 1);

                nPower = nPower / (nGap * nGap * nGap);
                if (mLeg.ls == LEG_STATE.BOTTOM_LEG_FORCE || mLeg.ls == LEG_STATE.TOP_LEG_FORCE)
                {
                    nPower += delta;
                }

                if (mLeg.ratio < 100)
                {
                    nPower += (100 - mLeg.ratio);
                }

                zr += nPower;

                c1 -= 3.0f * (nPower * renderX);
                c2 += 3.0f * (nPower * renderX * renderX);
                c3 -= (nPower * renderX * renderX * renderX);
            }

            // 現在のステッチと上段（or下段）ステッチを比較し
            // それが違う認識の場合、ステッチの水平位置は
            // オーバーラップされる。
            // この処理は、作りが違うことを認識せず　水平位置が同じになることを防ぐ。

            nextOcto = GetOctopus(x, y + 1);
            // The cell above (row y + 1, wrapped) pulls with weight gamma when this cell has a
            // head or the cell above is used; the lowest of this cell's own head ratios adds its
            // shortfall from 100.
            if (octo.hasHead || nextOcto.used)
            {
                bool isTopForced = false;

                int minRatio1 = 100;
                for (int i = 0; i < octo.ListOfHead.Count; ++i)
                {
                    HEAD head = octo.ListOfHead[i];
                    if (head.ratio < minRatio1) minRatio1 = head.ratio;
                }

                // Column x is passed unwrapped, so the neighbour gets the same repeat shift as
                // this cell.
                float nextRenderX = FindRealPosX(nextOcto, x);
                float fParam = gamma;
                nextRenderX = (nextRenderX - prevRenderX) / m_nRenderDist_X;

                if (isTopForced)
                {
                    fParam += delta;
                }

                if (minRatio1 < 100)
                {
                    fParam += (100 - minRatio1);
                }

                zr += fParam;

                c1 -= 3.0f * (fParam * nextRenderX);
                c2 += 3.0f * (fParam * nextRenderX * nextRenderX);
                c3 -= (fParam * nextRenderX * nextRenderX * nextRenderX);
            }


            //結合力-----------------------
            nextOcto = GetOctopus(x, y - 1);
            // The cell below pulls only when it both has a head and is used, and its weight comes
            // from its own lowest head ratio.
            if (nextOcto.hasHead && nextOcto.used)
            {
                bool isBottomForced = false;

                int minRatio2 = 100;
                for (int i = 0; i < nextOcto.ListOfHead.Count; ++i)
                {
                    HEAD head = nextOcto.ListOfHead[i];
                    if (head.ratio < minRatio2) minRatio2 = head.ratio;
                }

                float nextRenderX = FindRealPosX(nextOcto, x);
                float fParam = gamma;
                nextRenderX = (nextRenderX - prevRenderX) / m_nRenderDist_X;

                if (isBottomForced)
                {
                    fParam += delta;
                }

                if (minRatio2 < 100)
                {
                    fParam += (100 - minRatio2);
                }

                zr += fParam;

                c1 -= 3.0f * (fParam * nextRenderX);
                c2 += 3.0f * (fParam * nextRenderX * nextRenderX);
                c3 -= (fParam * nextRenderX * nextRenderX * nextRenderX);
            }

            //方程式計算

            float midPoint = 0;
            // No link carried any weight, so there is no equation to solve and the position is
            // returned unchanged.
            if (zr == 0)
            {
                return prevRenderX;
            }
            c1 /= zr;
            c2 /= zr;
            c3 /= zr;

            // q and r are the standard reduced quantities for solving the monic cubic z^3 + c1 z^2
            // + c2 z + c3 = 0.
            float q = (c1 * c1 - 3 * c2) / 9;
            float r = (2 * c1 * c1 * c1 - 9 * c1 * c2 + 27 * c3) / 54;

            float s = 0;
            float t = 0;

            // When r^2 < q^3 the trigonometric form gives a real root; otherwise Cardano's form
            // gives the real root from the cube root s and t = q / s, with t set to 0 when s is 0
            // so nothing divides by zero.
            if (r * r < q * q * q)
            {
                float d = Mathf.Acos(r / Mathf.Sqrt(q * q * q));
                midPoint = -2 * Mathf.Sqrt(q) * Mathf.Cos(d / 3) - c1 / 3;
            }
            else
            {
                float l = Mathf.Sqrt(r * r - q * q * q);
                // Mathf.Pow gives NaN for a negative base, so the sign of r is moved outside the
                // cube root: in this branch both r + l and -r + l are non-negative.
                if (r > 0)
                {
                    s = -Mathf.Pow(r + l, 0.33333334f);
                }
                else
                {
                    s = Mathf.Pow(-r + l, 0.33333334f);
                }

                if (s == 0)
                {
                    t = 0;
                }
                else
                {
                    t = q / s;
                }

                // Example: one link at d = 1 gives c1 -3, c2 3, c3 -1 whatever its weight, so q =
                // 0 and r = 0; this branch yields s = t = 0 and midPoint = 1, one spacing toward
                // the link.
                midPoint = s + t - c1 / 3;
            }
            float midRealPosX = prevRenderX + midPoint * m_nRenderDist_X;
            // Blends 20 percent of the old position with 80 percent of the solved one, so the
            // example above moves the cell 0.8 of a spacing.
            return prevRenderX * (1 - alpha) + midRealPosX * alpha;
        }

        /// <summary>
        /// Vertical counterpart of FindMidPoint_X with the same weighting and cubic, except that
        /// legs start from beta 0.5, offsets come from FindRealPosY and m_nRenderDist_Y, and the
        /// neighbours above and below are placed at rows y + 1 and y - 1.
        /// </summary>
        public float FindMidPoint_Y(Octopus octo, int x, int y, Guidebar guideBar)
        {
            const float alpha = 0.8f;
            const float beta = 0.5f;        //触手力
            const float gamma = 20f;        //触手力
            const float delta = 70.0f;      //ピード力

            float zr = 0;
            float c1 = 0;
            float c2 = 0;
            float c3 = 0;

            LEG leg = null;
            Octopus nextOcto = null;

            float prevRenderY = FindRealPosY(octo, y);

            //触手
            for (int i = 0; i < octo.ListOfLeg.Count; ++i)
            {
                leg = octo.ListOfLeg[i];

                //結んでいない触手は剛体とみなす
                if (leg.ls == LEG_STATE.NO_LEG)
                {
                    continue;
                }

                nextOcto = GetOctopus(leg.link.x, leg.link.y);

                float nextRenderY = FindRealPosY(nextOcto, leg.link.y);

                float nPower = beta;
                // As in FindMidPoint_X, the gap is the column distance to the link, not the row
                // distance.
                int nGap = Mathf.Max(Mathf.Abs(x - leg.link.x), 1);
                nextRenderY = (nextRenderY - prevRenderY) / m_nRenderDist_Y;

                nPower /= (nGap * nGap * nGap);

                //速編小密結編時、触手はより強く引力が働く
                if (leg.ls == LEG_STATE.BOTTOM_LEG_FORCE || leg.ls == LEG_STATE.TOP_LEG_FORCE)
                {
                    nPower += delta;
                }

                if (leg.ratio < 100)
                {
                    nPower += (100 - leg.ratio);
                }

                zr += nPower;

                c1 -= 3.0f * (nPower * nextRenderY);
                c2 += 3.0f * (nPower * nextRenderY * nextRenderY);
                c3 -= (nPower * nextRenderY * nextRenderY * nextRenderY);
            }

            for (int i = 0; i < octo.ListOfMLeg.Count; ++i)
            {
                MLEG mLeg = octo.ListOfMLeg[i];
                Octopus otherOcto = GetOctopus(mLeg.link.x, mLeg.link.y);
                float renderY = FindRealPosY(otherOcto, mLeg.link.y);
                float nPower = beta;

                int nGap = Mathf.Max(Mathf.Abs(x - mLeg.link.x), 1);

                renderY = (renderY - prevRenderY) / m_nRenderDist_Y;

                nPower = nPower / (nGap * nGap * nGap);
                if (mLeg.ls == LEG_STATE.BOTTOM_LEG_FORCE || mLeg.ls == LEG_STATE.TOP_LEG_FORCE)
                {
                    nPower += delta;
                }

                if (mLeg.ratio < 100)
                {
                    nPower += (100 - mLeg.ratio);
                }

                zr += nPower;

                c1 -= 3.0f * (nPower * renderY);
                c2 += 3.0f * (nPower * renderY * renderY);
                c3 -= (nPower * renderY * renderY * renderY);
            }

            // 現在のステッチと上段（or下段）ステッチを比較し
            // それが違う認識の場合、ステッチの水平位置は
            // オーバーラップされる。
            // この処理は、作りが違うことを認識せず　水平位置が同じになることを防ぐ。

            nextOcto = GetOctopus(x, y + 1);
            if (octo.hasHead || nextOcto.used)
            {
                bool isTopForced = false;

                int minRatio1 = 100;
                for (int i = 0; i < octo.ListOfHead.Count; ++i)
                {
                    HEAD head = octo.ListOfHead[i];
                    if (head.ratio < minRatio1) minRatio1 = head.ratio;
                }

                // The unwrapped row y + 1 lets FindRealPosY add a full grid height when the top
                // row wraps to row 0.
                float nextRenderY = FindRealPosY(nextOcto, y + 1);
                float fParam = gamma;
                nextRenderY = (nextRenderY - prevRenderY) / m_nRenderDist_Y;

                if (isTopForced)
                {
                    fParam += delta;
                }

                if (minRatio1 < 100)
                {
                    fParam += (100 - minRatio1);
                }

                zr += fParam;

                c1 -= 3.0f * (fParam * nextRenderY);
                c2 += 3.0f * (fParam * nextRenderY * nextRenderY);
                c3 -= (fParam * nextRenderY * nextRenderY * nextRenderY);
            }


            //引力
            nextOcto = GetOctopus(x, y - 1);
            if (nextOcto.hasHead && nextOcto.used)
            {
                bool isBottomForced = false;

                int minRatio2 = 100;
                for (int i = 0; i < nextOcto.ListOfHead.Count; ++i)
                {
                    HEAD head = nextOcto.ListOfHead[i];
                    if (head.ratio < minRatio2) minRatio2 = head.ratio;
                }

                float nextRenderY = FindRealPosY(nextOcto, y - 1);
                float fParam = gamma;
                nextRenderY = (nextRenderY - prevRenderY) / m_nRenderDist_Y;

                if (isBottomForced)
                {
                    fParam += delta;
                }

                if (minRatio2 < 100)
                {
                    fParam += (100 - minRatio2);
                }

                zr += fParam;

                c1 -= 3.0f * (fParam * nextRenderY);
                c2 += 3.0f * (fParam * nextRenderY * nextRenderY);
                c3 -= (fParam * nextRenderY * nextRenderY * nextRenderY);
            }

            //方程式計算
            float midPoint = 0;
            if (zr == 0)
            {
                return prevRenderY;
            }
            c1 /= zr;
            c2 /= zr;
            c3 /= zr;

            float q = (c1 * c1 - 3 * c2) / 9;
            float r = (2 * c1 * c1 * c1 - 9 * c1 * c2 + 27 * c3) / 54;

            float s = 0;
            float t = 0;

            if (r * r < q * q * q)
            {
                float d = Mathf.Acos(r / Mathf.Sqrt(q * q * q));
                midPoint = -2 * Mathf.Sqrt(q) * Mathf.Cos(d / 3) - c1 / 3;
            }
            else
            {
                float l = Mathf.Sqrt(r * r - q * q * q);
                if (r > 0)
                {
                    s = -Mathf.Pow(r + l, 0.33333334f);
                }
                else
                {
                    s = Mathf.Pow(-r + l, 0.33333334f);
                }

                if (s == 0)
                {
                    t = 0;
                }
                else
                {
                    t = q / s;
                }

                midPoint = s + t - c1 / 3;
            }
            float midRealPosY = prevRenderY + midPoint * m_nRenderDist_Y;
            return prevRenderY * (1 - alpha) + midRealPosY * alpha;
        }
    }
}
