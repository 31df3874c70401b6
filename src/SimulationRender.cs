/*
 * Turns a grid of octopus cells into yarn polylines for rendering. Draw first walks every used
 * cell and sets its sideways offset (plusX, plusY), perpendicular to the link from the cell at row
 * j-1. It then walks the grid again and maps each used cell; the second pass reads neighbours'
 * offsets, so it must come after the first. MappingOctopus picks endpoints for heads, legs and
 * S-legs, and three builders turn them into LINE3D chains sized by DenierToDiameter and pass them
 * to the cell's render methods. barFace and plusZ are state set by Draw and read by every builder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DoubleRaschel;







public class SimulationRender
{
    /// <summary>
    /// One pattern repeat: grid size times the context's real spacing, set on each Draw.
    /// </summary>
    public int m_nOneRepeatWidth;
    public int m_nOneRepeatHeight;
    /// <summary>
    /// Scales the random jitter that Draw adds to neighbour positions.
    /// </summary>
    public int m_nFuzz;
    /// <summary>
    /// Integer zoom, used both in the jitter range and to turn yarn diameter into drawing units.
    /// </summary>
    public int m_nZoom;
    public bool m_bColoronColor;
    public bool m_bRandomness;

    public int m_nTempMaxLayer;

    public int total_line;
    public int current_line;

    /// <summary>
    /// Bar face of the current Draw call, passed on to leg and S-leg rendering.
    /// </summary>
    private BarFace barFace;
    /// <summary>
    /// Z offset added to every rendered head, leg and S-leg. It grows by 100 on each Draw with
    /// FaceBack and is never reset, so a second back-face draw stacks at 200.
    /// </summary>
    private int plusZ;

    /// <summary>
    /// Returns the segment from (sx, sy) to (x, y) turned 90 degrees and not normalised: (0,0) to
    /// (3,4) gives (-4, 3), as long as the segment itself.
    /// </summary>
    private void FindNormalVector(float sx, float sy, float x, float y, ref float rx, ref float ry)
    {
        float dx, dy;

        dx = x - sx;
        dy = y - sy;

        rx = -dy;
        ry = dx;
    }

    public void Draw(OctopusSet OctoSet, SimulationContext context, BarFace barFace)
    {
        this.barFace = barFace;
        if(barFace == BarFace.FaceBack)
        {
            plusZ += 100;
        }

        // The int cast drops any fractional part of the spacing before multiplying.
        m_nOneRepeatWidth = OctoSet.nWidth * (int)context.realDistX;
        m_nOneRepeatHeight = OctoSet.nHeight * (int)context.realDistY;
        // Truncates: zoom 2 with sub-zoom 7 gives 2.7 and then 2.
        m_nZoom = (int)(context.nZoom + context.nSubZoom / 10.0f);
        m_nFuzz = context.nFuzz;


        m_bColoronColor = true;

        m_nTempMaxLayer = OctoSet.m_nBarMax;


        int OctoSet_width = OctoSet.nWidth;
        int OctoSet_height = OctoSet.nHeight;

        // First pass: each used cell whose row j-1 neighbour is used gets an offset; other cells
        // keep whatever plusX and plusY they already had.
        for (int i = 0; i < OctoSet_width; i++)
        {
            for (int j = 0; j < OctoSet_height; j++)
            {
                Octopus now = OctoSet.GetOctopus(i, j);
                Octopus lastOne = OctoSet.GetOctopus(i, j - 1);
                if (!now.used) continue;

                float fnowX = OctoSet.FindRealPosX(now, i);
                float fnowY = OctoSet.FindRealPosY(now, j);

                if (!lastOne.used) continue;

                // The second Range argument is a float, so the float overload is used and jitter
                // is never negative. With zoom 1 and fuzz 2, temp × fuzz is 24.6, (int)25.6 is 25,
                // and 25 minus 12.3 is 12.7, giving 0 to 0.127 after dividing by 100; even fuzz 0
                // leaves 0 to 0.01.
                float temp = 12.3f * m_nZoom;
                float fLastX = OctoSet.FindRealPosX(lastOne, i) + UnityEngine.Random.Range(0, (int)(1 + temp * m_nFuzz) - (temp * m_nFuzz / 2)) / 100.0f;
                float fLastY = OctoSet.FindRealPosY(lastOne, j - 1) + UnityEngine.Random.Range(0, (int)(1 + temp * m_nFuzz) - (temp * m_nFuzz / 2)) / 100.0f;

                float fX = 0, fY = 0;
                FindNormalVector(fLastX, fLastY, fnowX, fnowY, ref fX, ref fY);

                // Offset length is the row-to-row distance times 0.05 + 0.2 × the previous cell's
                // head_wideness: a wideness of 0 gives 5 percent and a wideness of 1 gives 25
                // percent.
                now.plusX = fX * (0.05f + 0.2f * lastOne.head_wideness);
                now.plusY = fY * (0.05f + 0.2f * lastOne.head_wideness);
            }
        }

        // Second pass. It runs only after all offsets exist, because mapping reads plusX and plusY
        // of linked cells.
        for (int i = 0; i < OctoSet_width; i++)
        {
            for (int j = 0; j < OctoSet_height; j++)
            {
                Octopus o = OctoSet.GetOctopus(i, j);
                if (!o.used) continue;
                MappingOctopus(OctoSet, o, i, j);
            }
        }
    }

    /// <summary>
    /// Maps one used cell at (i, j). Heads reach to the cell at (i, j+1), and legs and S-legs reach
    /// to the cell named by their link. S-legs also blend each end with the cell at x - 1.
    /// </summary>
    private void MappingOctopus(OctopusSet OctoSet, Octopus octo, int i, int j)
    {
        LEG l = null;
        HEAD h = null;

        float fnowX = OctoSet.FindRealPosX(octo, i);
        float fnowY = OctoSet.FindRealPosY(octo, j);

        // heightColor gives each distinct head layer a rank starting at 1, in first-seen order,
        // with 0 meaning unseen. Each head's Layer must be below m_nBarMax or the list indexer
        // throws.
        int maxColor = 0;
        List<int> heightColor = new List<int>();

        for (int i3 = 0; i3 < OctoSet.m_nBarMax; i3++)
        {
            heightColor.Add(0);
        }

        if (octo.hasHead)
        {
            for (int i2 = 0; i2 < octo.ListOfHead.Count; i2++)
            {
                h = octo.ListOfHead[i2];

                if (heightColor[h.Layer] == 0)
                {
                    maxColor++;
                    heightColor[h.Layer] = maxColor;
                }
            }

            // Heads on layers 3, 1, 3 get ranks 1, 2, 1 and stacks 0, 1, 0. Transparent heads are
            // ranked above but are not drawn.
            for (int i2 = 0; i2 < octo.ListOfHead.Count; i2++)
            {
                h = octo.ListOfHead[i2];
                if (h.isTransParent) continue;

                // The head runs between this cell and the cell at row j+1 and is skipped when that
                // cell is unused. x1 and x2 are that cell's minus and plus offset sides; x3 and x4
                // are this cell's.
                Octopus lastOne = OctoSet.GetOctopus(i, j + 1);
                float fLastX = OctoSet.FindRealPosX(lastOne, i);
                float fLastY = OctoSet.FindRealPosY(lastOne, j + 1);
                if (lastOne.used)
                {
                    MappingHead(
                        octo,
                        h,

                        fLastX - lastOne.plusX, fLastY - lastOne.plusY,
                        fLastX + lastOne.plusX, fLastY + lastOne.plusY,
                        fnowX - octo.plusX, fnowY - octo.plusY,
                        fnowX + octo.plusX, fnowY + octo.plusY,

                        h.Layer,
                        h.yarn,
                        h.ht,
                        heightColor[h.Layer] - 1
                    );
                }
            }
        }

        // NO_LEG and transparent legs are skipped; every other leg runs from this cell to its
        // linked cell.
        for (int i2 = 0; i2 < octo.ListOfLeg.Count; i2++)
        {
            l = octo.ListOfLeg[i2];
            if (l.ls == LEG_STATE.NO_LEG) continue;
            if (l.isTransParent) continue;
            Octopus lastOne = OctoSet.GetOctopus(l.link.x, l.link.y);
            float fLastX = OctoSet.FindRealPosX(lastOne, l.link.x);
            float fLastY = OctoSet.FindRealPosY(lastOne, l.link.y);

            // The first letter of the type picks this cell's side (R adds the offset, L subtracts
            // it) and the second letter picks the linked cell's side; any other type draws
            // nothing.
            switch (l.lt)
            {
                case LEG_TYPE.RR_LEG:
                    MappingLeg(
                        octo,
                        l,
                        fnowX + octo.plusX, fnowY + octo.plusY,
                        fLastX + lastOne.plusX, fLastY + lastOne.plusY,
                        l.Layer, l.yarn, l.ls
                        );
                    break;

                case LEG_TYPE.RL_LEG:
                    MappingLeg(
                        octo,
                        l,
                        fnowX + octo.plusX, fnowY + octo.plusY,
                        fLastX - lastOne.plusX, fLastY - lastOne.plusY,
                        l.Layer, l.yarn, l.ls
                        );
                    break;

                case LEG_TYPE.LR_LEG:
                    MappingLeg(
                        octo,
                        l,
                        fnowX - octo.plusX, fnowY - octo.plusY,
                        fLastX + lastOne.plusX, fLastY + lastOne.plusY,
                        l.Layer, l.yarn, l.ls
                        );
                    break;

                case LEG_TYPE.LL_LEG:
                    MappingLeg(
                        octo,
                        l,
                        fnowX - octo.plusX, fnowY - octo.plusY,
                        fLastX - lastOne.plusX, fLastY - lastOne.plusY,
                        l.Layer, l.yarn, l.ls
                        );
                    break;
            }
        }

        // nowO is fetched with the same (i, j) as octo. If the cell at i-1 is unused, both ends
        // collapse onto this cell, so every S-leg type gives the same start point.
        Octopus nowO = OctoSet.GetOctopus(i, j);
        Octopus beforeO = OctoSet.GetOctopus(i - 1, j);

        float nowOfirst = 0.0f;
        float beforeOfirst = 0.0f;
        float nowOsecond = 0.0f;
        float beforeOsecond = 0.0f;

        if (beforeO.used)
        {
            nowOfirst = OctoSet.FindRealPosX(nowO, i);
            nowOsecond = OctoSet.FindRealPosY(nowO, j);
            beforeOfirst = OctoSet.FindRealPosX(beforeO, i-1);
            beforeOsecond = OctoSet.FindRealPosY(beforeO, j);
        }
        else
        {
            nowOfirst = OctoSet.FindRealPosX(nowO, i);
            nowOsecond = OctoSet.FindRealPosY(nowO, j);
            beforeOfirst = nowOfirst;
            beforeOsecond = nowOsecond;
        }

        //s leg
        for (int i4 = 0; i4 < octo.ListOfSLeg.Count; i4++)
        {
            SLEG now = octo.ListOfSLeg[i4];
            if (now.ls == LEG_STATE.NO_LEG) continue;
            if (now.isTransParent) continue;
            Octopus lastOne = OctoSet.GetOctopus(now.link.x, now.link.y);
            Octopus lastOneBefore = OctoSet.GetOctopus(now.link.x - 1, now.link.y);

            float fLastX, fLastY, beforefLastX, beforefLastY;

            // Same fallback at the linked end: an unused neighbour at x - 1 makes every S-leg type
            // land on the linked cell itself. Unlike legs, S-leg ends ignore the plusX and plusY
            // offsets.
            if (lastOneBefore.used)
            {
                fLastX = OctoSet.FindRealPosX(lastOne, now.link.x);
                fLastY = OctoSet.FindRealPosY(lastOne, now.link.y);
                beforefLastX = OctoSet.FindRealPosX(lastOneBefore, now.link.x - 1);
                beforefLastY = OctoSet.FindRealPosY(lastOneBefore, now.link.y);
            }
            else
            {
                fLastX = OctoSet.FindRealPosX(lastOne, now.link.x);
                fLastY = OctoSet.FindRealPosY(lastOne, now.link.y);
                beforefLastX = fLastX;
                beforefLastY = fLastY;
            }

            float fparamx1 = 0, fparamx2 = 0, fparamy1 = 0, fparamy2 = 0;

            // slt1 places the start between this cell and its i-1 neighbour: LL is this cell, L is
            // 80/20, C is the midpoint, R is 20/80 and RR is the neighbour. With x values of 10
            // and 0 that gives 10, 8, 5, 2 and 0; any other type leaves 0.
            switch(now.slt1)
            {
                case SLEG_TYPE.LL_SLEG:
                    fparamx1 = nowOfirst;
                    fparamy1 = nowOsecond;
                    break;
                case SLEG_TYPE.L_SLEG:
                    fparamx1 = 0.8f * nowOfirst + 0.2f * beforeOfirst;
                    fparamy1 = 0.8f * nowOsecond + 0.2f * beforeOsecond;
                    break;
                case SLEG_TYPE.C_SLEG:
                    fparamx1 = (nowOfirst + beforeOfirst) * 0.5f;
                    fparamy1 = (nowOsecond + beforeOsecond) * 0.5f;
                    break;
                case SLEG_TYPE.R_SLEG:
                    fparamx1 = 0.2f * nowOfirst + 0.8f * beforeOfirst;
                    fparamy1 = 0.2f * nowOsecond + 0.8f * beforeOsecond;
                    break;
                case SLEG_TYPE.RR_SLEG:
                    fparamx1 = beforeOfirst;
                    fparamy1 = beforeOsecond;
                    break;
            }

            // slt2 applies the same five weights at the linked cell and its x - 1 neighbour.
            switch(now.slt2)
            {
                case SLEG_TYPE.LL_SLEG:
                    fparamx2 = fLastX;
                    fparamy2 = fLastY;
                    break;
                case SLEG_TYPE.L_SLEG:
                    fparamx2 = 0.8f * fLastX + 0.2f * beforefLastX;
                    fparamy2 = 0.8f * fLastY + 0.2f * beforefLastY;
                    break;
                case SLEG_TYPE.C_SLEG:
                    fparamx2 = (fLastX + beforefLastX) * 0.5f;
                    fparamy2 = (fLastY + beforefLastY) * 0.5f;
                    break;
                case SLEG_TYPE.R_SLEG:
                    fparamx2 = 0.2f * fLastX + 0.8f * beforefLastX;
                    fparamy2 = 0.2f * fLastY + 0.8f * beforefLastY;
                    break;
                case SLEG_TYPE.RR_SLEG:
                    fparamx2 = beforefLastX;
                    fparamy2 = beforefLastY;
                    break;
            }

            MappingSLeg(
                octo,
                now,
                fparamx1, fparamy1,
                fparamx2, fparamy2,
                now.Layer, now.yarn, now.ls
                );
        }
    }

    /// <summary>
    /// Builds a head as two four-line chains. They share a start point beyond the linked cell,
    /// swing out to opposite sides, and end at this cell's two offset points.
    /// </summary>
    private void MappingHead(
        Octopus Octo,
        HEAD head,
        float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4,
        int Layer, DoubleRaschel.Yarn yarn, HEAD_TYPE ht, int head_stack)
    {
        List<LINE3D> tempLines = new List<LINE3D>();
        List<LINE3D> lines = new List<LINE3D>();

        LINE3D line;

        // Yarn diameter in drawing units: the DenierToDiameter result times DOT_PER_CM times the
        // integer zoom.
        float D = DenierToDiameter(yarn.thickness, yarn.filaments) * Common.DOT_PER_CM * m_nZoom;

        // Layer scale for the loop: layer 0 gives 0.8, layer 1 gives 1.0 and layer 2 gives 1.2, so
        // heads on higher layers are drawn larger.
        float UL = (0.8f + 0.2f * Layer);

        switch(ht)
        {
            // R_HEAD moves both ends onto this cell's plus side (x4, y4) and L_HEAD moves both
            // onto the minus side (x3, y3); other types keep both ends.
            case HEAD_TYPE.R_HEAD:
                x3 = x4;
                y3 = y4;
                break;
            case HEAD_TYPE.L_HEAD:
                x4 = x3;
                y4 = y3;
                break;
            default:
                break;
        }

        // fpx, fpy runs from this cell's midpoint to the linked cell's midpoint. fddx, fddy is
        // half of the linked cell's span between its offset sides and points toward its minus
        // side.
        float fpx = 0.5f * (x1 + x2) - 0.5f * (x3 + x4);
        float fpy = 0.5f * (y1 + y2) - 0.5f * (y3 + y4);

        float fddx = 0.5f * (x1 - x2);
        float fddy = 0.5f * (y1 - y2);

        // Vectors from x3 and from x4 to the linked cell's midpoint; halving them later places a
        // bend near halfway between ox and each end point.
        float temp_x = 0.5f * (x1 + x2) - x3;
        float temp_y = 0.5f * (y1 + y2) - y3;
        float temp_x2 = 0.5f * (x1 + x2) - x4;
        float temp_y2 = 0.5f * (y1 + y2) - y4;


        // ox, oy is the linked cell's midpoint. A zero offset gives len 0, so the unit vector is
        // set to zero instead of dividing by zero, and the diameter terms drop out.
        float ox = (x2 + fddx);
        float oy = (y2 + fddy);
        float len = Mathf.Sqrt(fddx * fddx + fddy * fddy);
        float unitX, unitY;
        if (len == 0)
        {
            unitX = 0;
            unitY = 0;
        }
        else
        {
            unitX = fddx / len;
            unitY = fddy / len;
        }

        // First chain, toward the plus side. It starts at the shared point and bends at 0.8 × UL
        // of the half span. Its widest point is at UL of the half span, pushed out by 0.3 D. It
        // then passes a point near halfway to x4 and ends at x4.
        line = new LINE3D();
        line.Layer = Layer;
        line.D = D;
        line.p1x = ox + fpx * 0.2f * UL;
        line.p1y = oy + fpy * 0.2f * UL;
        line.p2x = ox + fpx * 0.1f * UL - fddx * 0.8f * UL - 0.2f * D * unitX * UL;
        line.p2y = oy + fpy * 0.1f * UL - fddy * 0.8f * UL - 0.2f * D * unitY * UL;
        line.yarn = yarn;
        tempLines.Add(line);


        line = new LINE3D();
        line.Layer = Layer;
        line.D = D;
        line.p1x = ox + fpx * 0.1f * UL - fddx * 0.8f * UL - 0.2f * D * unitX * UL;
        line.p1y = oy + fpy * 0.1f * UL - fddy * 0.8f * UL - 0.2f * D * unitY * UL;
        line.p2x = ox - fddx * UL - 0.3f * D * unitX * UL;
        line.p2y = oy - fddy * UL - 0.3f * D * unitY * UL;
        line.yarn = yarn;
        tempLines.Add(line);

        line = new LINE3D();
        line.Layer = Layer;
        line.D = D;
        line.p1x = ox - fddx * UL - 0.3f * D * unitX * UL;
        line.p1y = oy - fddy * UL - 0.3f * D * unitY * UL;
        line.p2x = ox - temp_x2 * 0.5f - fddx * 0.5f * UL - 0.2f * D * unitX * UL;
        line.p2y = oy - temp_y2 * 0.5f - fddy * 0.5f * UL - 0.2f * D * unitY * UL;
        line.yarn = yarn;
        tempLines.Add(line);

        line = new LINE3D();
        line.Layer = Layer;
        line.D = D;
        line.p1x = ox - temp_x2 * 0.5f - fddx * 0.5f * UL - 0.2f * D * unitX * UL;
        line.p1y = oy - temp_y2 * 0.5f - fddy * 0.5f * UL - 0.2f * D * unitY * UL;
        line.p2x = x4;
        line.p2y = y4;
        line.yarn = yarn;
        tempLines.Add(line);

        // The two Render_Head calls differ only in the boolean. Both pass head_stack plus plusZ as
        // depth.
        Octo.Render_Head(head, tempLines, yarn, false, head_stack+plusZ);

        // Second chain, the mirror of the first toward the minus side, ending at x3.
        line = new LINE3D();
        line.Layer = Layer;
        line.D = D;
        line.p1x = ox + fpx * 0.2f * UL;
        line.p1y = oy + fpy * 0.2f * UL;
        line.p2x = ox + fpx * 0.1f * UL + fddx * 0.8f * UL + 0.2f * D * unitX * UL;
        line.p2y = oy + fpy * 0.1f * UL + fddy * 0.8f * UL + 0.2f * D * unitY * UL;
        line.yarn = yarn;
        lines.Add(line);

        line = new LINE3D();
        line.Layer = Layer;
        line.D = D;
        line.p1x = ox + fpx * 0.1f * UL + fddx * 0.8f * UL + 0.2f * D * unitX * UL;
        line.p1y = oy + fpy * 0.1f * UL + fddy * 0.8f * UL + 0.2f * D * unitY * UL;
        line.p2x = ox + fddx * UL + 0.3f * D * unitX * UL;
        line.p2y = oy + fddy * UL + 0.3f * D * unitY * UL;
        line.yarn = yarn;
        lines.Add(line);

        line = new LINE3D();
        line.Layer = Layer;
        line.D = D;
        line.p1x = ox + fddx * UL + 0.3f * D * unitX * UL;
        line.p1y = oy + fddy * UL + 0.3f * D * unitY * UL;
        line.p2x = ox - temp_x * 0.5f + fddx * 0.5f * UL + 0.2f * D * unitX * UL;
        line.p2y = oy - temp_y * 0.5f + fddy * 0.5f * UL + 0.2f * D * unitY * UL;
        line.yarn = yarn;
        lines.Add(line);

        line = new LINE3D();
        line.Layer = Layer;
        line.D = D;
        line.p1x = ox - temp_x * 0.5f + fddx * 0.5f * UL + 0.2f * D * unitX * UL;
        line.p1y = oy - temp_y * 0.5f + fddy * 0.5f * UL + 0.2f * D * unitY * UL;
        line.p2x = x3;
        line.p2y = y3;
        line.yarn = yarn;
        lines.Add(line);

        Octo.Render_Head(head, lines, yarn, true, head_stack+plusZ);
    }

    /// <summary>
    /// Builds a three-line leg from (ox, oy) to (sx, sy), split at 10 and 90 percent: ox 0 and sx
    /// 100 give segments 0 to 10, 10 to 90 and 90 to 100.
    /// </summary>
    private void MappingLeg(
        Octopus Octo, LEG leg,
        float ox, float oy, float sx, float sy,
        int layer, Yarn yarn, LEG_STATE ls)
    {
        List<LINE3D> lines = new List<LINE3D>();

        LINE3D line;

        float D = DenierToDiameter(yarn.thickness, yarn.filaments) * Common.DOT_PER_CM * m_nZoom;

        line = new LINE3D();
        line.Layer = layer;
        line.D = D;
        line.p1x = ox;
        line.p1y = oy;
        line.p2x = sx * 0.1f + ox * 0.9f;
        line.p2y = sy * 0.1f + oy * 0.9f;
        line.yarn = yarn;

        lines.Add(line);

        // All three leg-state branches build the same middle segment, so ls changes no coordinate
        // here.
        if (ls == LEG_STATE.TOP_LEG || ls == LEG_STATE.TOP_LEG_FORCE)
        {
            line = new LINE3D();
            line.Layer = layer;
            line.D = D;
            line.p1x = sx * 0.1f + ox * 0.9f;
            line.p1y = sy * 0.1f + oy * 0.9f;
            line.p2x = ox * 0.1f + sx * 0.9f;
            line.p2y = oy * 0.1f + sy * 0.9f;
            line.yarn = yarn;

            lines.Add(line);
        }
        else if (ls == LEG_STATE.BOTTOM_LEG || ls == LEG_STATE.BOTTOM_LEG_FORCE)
        {
            line = new LINE3D();
            line.Layer = layer;
            line.D = D;
            line.p1x = sx * 0.1f + ox * 0.9f;
            line.p1y = sy * 0.1f + oy * 0.9f;
            line.p2x = ox * 0.1f + sx * 0.9f;
            line.p2y = oy * 0.1f + sy * 0.9f;
            line.yarn = yarn;

            lines.Add(line);
        }
        else
        {
            line = new LINE3D();
            line.Layer = layer;
            line.D = D;
            line.p1x = sx * 0.1f + ox * 0.9f;
            line.p1y = sy * 0.1f + oy * 0.9f;
            line.p2x = ox * 0.1f + sx * 0.9f;
            line.p2y = oy * 0.1f + sy * 0.9f;
            line.yarn = yarn;

            lines.Add(line);
        }

        line = new LINE3D();
        line.Layer = layer;
        line.D = D;
        line.p1x = ox * 0.1f + sx * 0.9f;
        line.p1y = oy * 0.1f + sy * 0.9f;
        line.p2x = sx;
        line.p2y = sy;
        line.yarn = yarn;
        lines.Add(line);

        // Depth passed on is layer + plusZ, along with the bar face of the current Draw.
        Octo.Render_Leg(leg, lines, yarn, layer+plusZ, barFace);
    }

    /// <summary>
    /// Same 10/80/10 split as MappingLeg, handed to Render_SLeg instead.
    /// </summary>
    private void MappingSLeg(
       Octopus Octo, SLEG Sleg,
       float ox, float oy, float sx, float sy,
       int layer, Yarn yarn, LEG_STATE ls)
    {
        List<LINE3D> lines = new List<LINE3D>();

        LINE3D line;

        float D = DenierToDiameter(yarn.thickness, yarn.filaments) * Common.DOT_PER_CM * m_nZoom;

        line = new LINE3D();
        line.Layer = layer;
        line.D = D;
        line.p1x = ox;
        line.p1y = oy;
        line.p2x = sx * 0.1f + ox * 0.9f;
        line.p2y = sy * 0.1f + oy * 0.9f;
        line.yarn = yarn;

        lines.Add(line);

        // As in MappingLeg, every state branch yields the same middle segment.
        if (ls == LEG_STATE.TOP_LEG || ls == LEG_STATE.TOP_LEG_FORCE)
        {
            line = new LINE3D();
            line.Layer = layer;
            line.D = D;
            line.p1x = sx * 0.1f + ox * 0.9f;
            line.p1y = sy * 0.1f + oy * 0.9f;
            line.p2x = ox * 0.1f + sx * 0.9f;
            line.p2y = oy * 0.1f + sy * 0.9f;
            line.yarn = yarn;

            lines.Add(line);
        }
        else if (ls == LEG_STATE.BOTTOM_LEG || ls == LEG_STATE.BOTTOM_LEG_FORCE)
        {
            line = new LINE3D();
            line.Layer = layer;
            line.D = D;
            line.p1x = sx * 0.1f + ox * 0.9f;
            line.p1y = sy * 0.1f + oy * 0.9f;
            line.p2x = ox * 0.1f + sx * 0.9f;
            line.p2y = oy * 0.1f + sy * 0.9f;
            line.yarn = yarn;

            lines.Add(line);
        }
        else
        {
            line = new LINE3D();
            line.Layer = layer;
            line.D = D;
            line.p1x = sx * 0.1f + ox * 0.9f;
            line.p1y = sy * 0.1f + oy * 0.9f;
            line.p2x = ox * 0.1f + sx * 0.9f;
            line.p2y = oy * 0.1f + sy * 0.9f;
            line.yarn = yarn;

            lines.Add(line);
        }

        line = new LINE3D();
        line.Layer = layer;
        line.D = D;
        line.p1x = ox * 0.1f + sx * 0.9f;
        line.p1y = oy * 0.1f + sy * 0.9f;
        line.p2x = sx;
        line.p2y = sy;
        line.yarn = yarn;
        lines.Add(line);

        Octo.Render_SLeg(Sleg, lines, yarn, layer+plusZ, barFace);
    }

    /// <summary>
    /// Estimates diameter from denier and filament count as 2 × sqrt(denier × (2 + 3 ln filaments)
    /// / (1.38 × 3.14 × 9000 × 100)). For 50 denier in one filament, x is 2 and the result is about
    /// 0.0101.
    /// </summary>
    public float DenierToDiameter(float denier, int filament)
    {
        float density = 1.38f;

        float x = Mathf.Log(filament);
        // Filament 0 makes the log negative infinity; this clamps it to 0, the same as a single
        // filament.
        if (x < 0.0f) x = 0.0f;   // naive approach
        // More filaments make a thicker yarn: 10 filaments give 2 + 3 × 2.303, about 8.9, against
        // 2 for one filament.
        x = (2.0f + 3.0f * x);

        float yarnDiameter = 2.0f * Mathf.Sqrt(denier * x / (density * 3.14f * 9000.0f * 100.0f));

        return yarnDiameter;
    }
}
