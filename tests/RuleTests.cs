/*
 * Checks the rules under the simulation jobs: reading a written design into a project, ordering
 * bars into per-face draw lists, wrapping chain and grid indices, sizing the simulation context,
 * and the head, leg, run-in and yarn-diameter results. Most tests build objects directly, while
 * the rest write a design and play it through the managers. The managers are static, so a test
 * that plays twice clears them between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DoubleRaschel;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests : GameTest
{
    [Fact]
    public void DataManagerReadsAttributesByPosition()
    {
        // The bar strings give a face, a lap and an optional run-in, and each slash-separated pair
        // becomes one course.
        WriteDesign("Tricot", 4, new[] { 5, 7, 9 }, "Front 3-1/2-4 60", "Middle 1-0/1-2", "Back 0-1/1-0");
        Project project = null;

        // The project goes in null by reference and comes back filled, so it is read only after
        // this call.
        DataManager.LoadData(ref project, "ja");

        Yarn yarn = project.yarns.yarnList.Single();
        Assert.Equal(new[] { 10, 20, 30 }, new[] { yarn.r, yarn.g, yarn.b });
        Assert.Equal(new[] { 5, 7, 9 }, new[] { project.guidebar.complete_needle_front, project.guidebar.complete_needle_pile, project.guidebar.complete_needle_back });
        // A bar of an unknown face lands in no list.
        Assert.Equal(new[] { 1, 0, 1 }, new[] { project.guidebar.frontbarList.Count, project.guidebar.pilebarList.Count, project.guidebar.backbarList.Count });
        // The back bar is the third bar written, so it keeps index 3 and chainlink 2 even though
        // the unknown Middle bar sits before it.
        Assert.Equal(new[] { 3, 2 }, new[] { project.guidebar.backbarList[0].index, project.guidebar.backbarList[0].chainlink });
        Course[] courses = project.chainlinks.list_Chainlink[0].courseList.ToArray();
        // The run-in of 60 written once on the bar is expected on both of its courses.
        Assert.Equal(new[] { 3, 1, 0, 60 }, new[] { courses[0].x1, courses[0].x2, courses[0].y, courses[0].runin });
        Assert.Equal(new[] { 2, 4, 1, 60 }, new[] { courses[1].x1, courses[1].x2, courses[1].y, courses[1].runin });
    }

    [Fact]
    public void DrawEntriesAreOrderedByIndexWithPileBarsFirstAndSplitBetweenTheFaces()
    {
        Guidebar guidebar = new Guidebar();
        foreach (int index in new[] { 9, 7, 8 })
        {
            guidebar.pilebarList.Add(new Bar { index = index });
        }
        foreach (int index in new[] { 3, 1 })
        {
            guidebar.frontbarList.Add(new Bar { index = index });
        }
        guidebar.backbarList.Add(new Bar { index = 5 });

        // The draw entries below depend on this sort: the pile bars go 7, 8, 9 and the front bars
        // 1, 3.
        guidebar.OrderingBar();

        // With three pile bars, the front gets pile bar 7 before its own bars and the back gets 8
        // and 9 before bar 5.
        Assert.Equal(new[] { 7, 1, 3 }, guidebar.GetDrawEntries(BarFace.FaceFront).Select(bar => bar.index));
        Assert.Equal(new[] { 8, 9, 5 }, guidebar.GetDrawEntries(BarFace.FaceBack).Select(bar => bar.index));
        Assert.Equal(3, guidebar.GetDrawEntry(BarFace.FaceFront, 2).index);
        // Position 3 is one past the three front entries, so null is expected rather than an
        // exception.
        Assert.Null(guidebar.GetDrawEntry(BarFace.FaceFront, 3));
    }

    [Fact]
    public void ChainWrapsBothWays()
    {
        Chainlink chain = new Chainlink();
        for (int y = 0; y < 3; y++)
        {
            chain.courseList.Add(new Course { y = y });
        }

        // Indices wrap modulo three with a non-negative result: 4 gives 1, -1 gives 2, -4 gives 2
        // and -6 gives 0.
        Assert.Equal(new[] { 1, 0, 1, 2, 2, 0 }, new[] { 1, 3, 4, -1, -4, -6 }.Select(i => chain.GetCourseClamp(i).y));
    }

    [Fact]
    public void LcdIsTheLeastCommonMultiple()
    {
        // Each pair gives its least common multiple, and equal inputs such as 6 and 6 give the
        // value itself.
        Assert.Equal(new[] { 12, 6, 35, 12 }, new[] { DRMath.lcd(4, 6), DRMath.lcd(6, 6), DRMath.lcd(5, 7), DRMath.lcd(12, 4) });
    }

    [Fact]
    public void GridWrapsAndUnwrapsAcrossTheSeam()
    {
        OctopusSet grid = new Scene().simulation.frontOctopusSet;
        grid.Initialize(null, 10, 16, 1, 2f, 3f);
        Octopus node = grid.GetOctopus(3, 5);
        node.posX = 5;
        node.posY = 7;

        // X wraps modulo the width of 10, so -3 gives 7, 23 gives 3 and -11 gives 9.
        Assert.Equal(new[] { 7, 0, 3, 9 }, new[] { grid.ClipX(-3), grid.ClipX(10), grid.ClipX(23), grid.ClipX(-11) });
        Assert.Equal(new[] { 15, 0, 1 }, new[] { grid.ClipY(-1), grid.ClipY(16), grid.ClipY(33) });
        // -7 and 21 clip to 3 and 5, so the lookup returns the node that was moved above.
        Assert.Same(node, grid.GetOctopus(-7, 21));
        // One tile is 10 x 2 wide and 16 x 3 high.
        Assert.Equal(new[] { 5f, -15f, -15f, -35f, 25f }, new[] { 5, -1, -10, -11, 10 }.Select(x => grid.FindRealPosX(node, x)));
        // The height works the same way with a tile of 48: -1 gives 7 - 48 and 16 gives 7 + 48.
        Assert.Equal(new[] { 7f, -41f, 55f }, new[] { 15, -1, 16 }.Select(y => grid.FindRealPosY(node, y)));
    }

    [Fact]
    public void ContextDoublesSmallRepeatsAndRepeatsThereAndBack()
    {
        Project project = new Project(ProjectType.ProjectDoubleRaschel);
        project.guidebar.complete_needle_front = 4;
        project.guidebar.complete_needle_pile = 6;
        project.guidebar.complete_needle_back = 4;
        project.environment.course = 8;
        SimulationContext context = new SimulationContext(project);
        // Widths 4, 6, 4 share 12 and 8 courses are given, yet 24 and 16 are expected, so a small
        // repeat is doubled.
        Assert.Equal(new[] { 24, 24, 24, 16 }, context.arrWidth.Append(context.nHeight));

        context.Set_RepeatCount(3, 3);
        Assert.Equal(new[] { 72, 72, 72, 48 }, context.arrWidth.Append(context.nHeight));
        context.Set_RepeatCount(1, 1);
        // Going back to one repeat restores 24 and 16, so the count multiplies the base size and
        // not the last result.
        Assert.Equal(new[] { 24, 24, 24, 16 }, context.arrWidth.Append(context.nHeight));

        project = new Project(ProjectType.ProjectDoubleRaschel);
        project.guidebar.complete_needle_front = 13;
        project.guidebar.complete_needle_pile = 13;
        project.guidebar.complete_needle_back = 13;
        project.environment.course = 13;
        context = new SimulationContext(project);
        // A shared width of 13 and 13 courses stay unchanged.
        Assert.Equal(new[] { 13, 13, 13, 13 }, context.arrWidth.Append(context.nHeight));

        project = new Project(ProjectType.ProjectTricot);
        project.guidebar.complete_needle_front = 5;
        project.guidebar.frontbarList.Add(new Bar());
        context = new SimulationContext(project);
        // Only the front width is set for Tricot, and the pile and back widths stay zero.
        Assert.Equal(new[] { 5, 0, 0, 16 }, context.arrWidth.Append(context.nHeight));
        Assert.Single(context.frontBarEntry);
    }

    /// <summary>
    /// Per row of a one-bar Tricot fabric: the head type, the leg type and state, and the head
    /// width that After_Optimize gives on the raw grid (a quarter, plus a quarter for an O head
    /// above).
    /// </summary>
    [Theory]
    [InlineData("1-0/1-2", "L_HEAD LR_LEG NORMAL_LEG 0.25|R_HEAD RL_LEG NORMAL_LEG 0.25")]
    [InlineData("1-0/0-1", "O_HEAD RR_LEG NORMAL_LEG 0.5|O_HEAD LL_LEG NORMAL_LEG 0.5")]
    [InlineData("1-0/0-0", "O_HEAD RR_LEG BOTTOM_LEG 0|")]
    [InlineData("0-2/1-1", "R_HEAD RL_LEG BOTTOM_LEG 0|")]
    public void ChainBuildersPickHeadAndLegTypesAndHeadWidths(string lap, string rows)
    {
        Scene scene = Play("Tricot", 4, new[] { 4, 4, 4 }, "Front " + lap);
        OctopusSet front = scene.simulation.frontOctopusSet;

        // Heads and legs are paired by position, and Distinct folds identical nodes across a row,
        // so an empty part after "|" means no node in row 1 has a pair.
        string[] found = Enumerable.Range(0, 2).Select(y => string.Join(",", Enumerable.Range(0, front.nWidth)
            .Select(x => front.GetOctopus(x, y))
            .SelectMany(node => node.ListOfHead.Zip(node.ListOfLeg, (head, leg) => head.ht + " " + leg.lt + " " + leg.ls + " " + node.head_wideness))
            .Distinct())).ToArray();

        Assert.Equal(rows, string.Join("|", found));
    }

    [Fact]
    public void RunInBelowHundredPullsTheOptimisedNodes()
    {
        float[] normal = OptimisedPositions("Front 1-0/1-2", "Front 0-0/2-2");
        ProgramManager.mgr = null;
        // The static managers are cleared so the second play starts without state from the first.
        UIManager.uiMgr = null;
        float[] pulled = OptimisedPositions("Front 1-0/1-2", "Front 0-0/2-2 60");

        // Only a difference is asserted: a run-in of 60 must move at least one optimised node.
        Assert.NotEqual(normal, pulled);
    }

    float[] OptimisedPositions(params string[] bars)
    {
        Scene scene = Play("Tricot", 4, new[] { 4, 4, 4 }, bars);
        // The toggle is set before Check_Optimize reads it, and the simulation then runs with
        // optimisation on.
        Field<Toggle>(scene.tricot, "toggle_Optimize").isOn = true;
        scene.tricot.Check_Optimize();
        scene.uiManager.Button_Simulation();
        return scene.simulation.frontOctopusSet.octopusList.Select(node => node.posX).ToArray();
    }

    [Fact]
    public void DiameterGrowsWithDenierAndTheLogOfFilaments()
    {
        SimulationRender render = new SimulationRender();
        // Expected diameter: 2 * sqrt(denier * bulk / (1.38 * 3.14 * 9000 * 100)), where bulk is 2
        // plus 3 times the natural log of the filament count.
        Func<double, double> diameter = bulk => 2 * Math.Sqrt(150 * bulk / (1.38 * 3.14 * 9000 * 100));

        Assert.Equal(diameter(2), render.DenierToDiameter(150, 1), 5);
        // No filaments count as one: the log is kept from going below zero.
        Assert.Equal(diameter(2), render.DenierToDiameter(150, 0), 5);
        // For 36 filaments the bulk is 2 + 3 * ln 36, about 12.75, checked to five decimal places.
        Assert.Equal(diameter(2 + 3 * Math.Log(36)), render.DenierToDiameter(150, 36), 5);
    }
}
