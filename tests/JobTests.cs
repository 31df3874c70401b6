using System;
using System.IO;
using System.Linq;
using DoubleRaschel;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test a job of ../shared/JOBS.md, started as its user starts it.
/// </summary>
public class JobTests : GameTest
{
    /// <summary>
    /// Front, pile and back needle counts for the double raschel jobs; the back count of 4 differs
    /// so that the repeat width comes out at 24 instead of the plain 12.
    /// </summary>
    static readonly int[] DoubleRaschelNeedles = { 6, 6, 4 };

    [Fact]
    public void Job1_StartLoadsTheDesignAndOpensItsScreen()
    {
        // Six courses instead of the plain four, so the face height checks in Job4 read 12.
        Scene scene = Play("DoubleRaschel", 6, DoubleRaschelNeedles, Bars["DoubleRaschel"]);

        Project project = scene.simulation.project;
        Assert.Equal(ProjectType.ProjectDoubleRaschel, project.environment.type);
        Assert.Equal(6, project.environment.course);
        Assert.Equal(22.5f, project.environment.cpc);
        // The plain double raschel design has one front bar, four pile bars and one back bar, and
        // the written design holds one yarn.
        Assert.Equal(new[] { 1, 1, 4, 1 }, new[] { project.guidebar.frontbarList.Count, project.guidebar.backbarList.Count, project.guidebar.pilebarList.Count, project.yarns.yarnList.Count });
        Assert.False(scene.tricot.gameObject.activeSelf);
        Assert.True(scene.doubleRaschel.gameObject.activeSelf);
        Assert.False(scene.jacquard.gameObject.activeSelf);
        Assert.Equal("Screen shot saved this path : " + dataPath + "/Resources/", scene.debugMessage.text);
        Assert.True(scene.panel.activeSelf);
        byte[] capture = File.ReadAllBytes(Path.Combine(dataPath, "Resources", "simulation.png"));
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, capture.Take(4).ToArray());

        // A reloaded scene's managers take the place of the destroyed ones.
        Scene reloaded = new Scene();
        // The results of these calls are not asserted; the test needs only that the new scene's UI
        // manager becomes the static one.
        reloaded.Call("Awake");
        reloaded.Call("Start");
        Assert.Same(reloaded.uiManager, UIManager.uiMgr);
    }

    [Fact]
    public void Job2_AMissingDesignShowsThePopupOnUpdate()
    {
        // No design file is written, so Resources exists but holds no design for Awake and Start
        // to load.
        Scene scene = new Scene();
        scene.Call("Awake");
        scene.Call("Start");

        Assert.Null(scene.simulation.project);
        Assert.Empty(scene.simulation.frontOctopusSet.octopusList);
        Assert.False(scene.popup.activeSelf);
        // The popup stays hidden through Start and appears on the first frame.
        Assert.Null(scene.Update());
        Assert.True(scene.popup.activeSelf);
    }

    [Fact]
    public void Job3_TricotBuildsTheFrontGridFromItsBars()
    {
        // Two front bars: the first laps (its two courses move the guide), the second is an inlay
        // whose laps keep x1 equal to x2.
        Scene scene = Play("Tricot", 4, new[] { 4, 4, 4 }, "Front 1-0/1-2", "Front 0-0/3-3");

        OctopusSet front = scene.simulation.frontOctopusSet;
        // Four needles give a width of 4 and four courses double to a height of 8, so 4 by 8 makes
        // 32 nodes.
        Assert.Equal(new[] { 4, 8, 32 }, new[] { front.nWidth, front.nHeight, front.octopusList.Count });
        Assert.All(front.octopusList, node => Assert.True(node.used));
        // The lap bar makes a head and a leg on every node; the inlay bar a sinker leg.
        Assert.Equal(32, Heads(front).Count);
        Assert.Equal(32, front.octopusList.Sum(node => node.ListOfLeg.Count));
        Assert.Equal(32, front.octopusList.Sum(node => node.ListOfSLeg.Count));
        // The inlay is the second bar, so its sinker legs carry layer 1.
        Assert.All(front.octopusList.SelectMany(node => node.ListOfSLeg), sleg => Assert.Equal(1, sleg.Layer));
        // The yarn written by WriteDesign is r 10, g 20, b 30, scaled to 0 to 1 with full alpha.
        Color yarnColor = new Color(10 / 255f, 20 / 255f, 30 / 255f, 1);
        // A head's mesh holds both halves: five rings of four corners each.
        Assert.All(Heads(front), head => Assert.Equal(40, MeshOf(head).vertices.Length));
        Assert.All(Heads(front).Cast<Component>().Concat(Legs(front)), piece =>
        {
            Assert.NotEmpty(MeshOf(piece).vertices);
            Assert.Equal(yarnColor, piece.GetComponent<MeshRenderer>().material.color);
        });
    }

    [Fact]
    public void Job4_DoubleRaschelBuildsBothFacesWithPileRisingBetweenThem()
    {
        Scene scene = Play("DoubleRaschel", 6, DoubleRaschelNeedles, Bars["DoubleRaschel"]);

        foreach (OctopusSet face in new[] { scene.simulation.frontOctopusSet, scene.simulation.backOctopusSet })
        {
            // 6, 6 and 4 needles repeat together every 12, doubled as 12 or less; 6 courses doubled.
            Assert.Equal(new[] { 24, 12 }, new[] { face.nWidth, face.nHeight });
            // Each face draws two pile bars, its first entries (a lap and an inlay), then its own
            // ground bar. A drawn leg's layer holds its depth, 100 more on the back.
            Assert.Equal(new[] { 0, 2 }, Heads(face).Select(head => head.Layer).Distinct().OrderBy(layer => layer));
            // At least one node on each face holds a pile sinker leg.
            Assert.Contains(face.octopusList, node => node.ListOfSLeg.Any(sleg => sleg.isPile));
            Assert.All(Heads(face), head => Assert.Equal(head.Layer == 0, head.isPile));
            Assert.All(Legs(face), leg =>
            {
                // Pile legs cross between the faces, so their meshes span more than 5 units of
                // depth; ground legs stay within 1.
                Assert.Equal(leg.Layer % 100 < 2, leg.isPile);
                Assert.True(leg.isPile ? Depth(leg) > 5 : Depth(leg) < 1);
            });
        }
    }

    [Fact]
    public void Job5_JacquardBuildsTheBackGridAndItsPreview()
    {
        // Only the four PNG signature bytes are written; the test checks the preview texture by
        // its name "1", taken from this file.
        File.WriteAllBytes(Path.Combine(dataPath, "Resources", "1.png"), new byte[] { 137, 80, 78, 71 });
        Scene scene = Play("RaschelJacquard", 4, new[] { 4, 4, 6 }, Bars["RaschelJacquard"]);

        OctopusSet back = scene.simulation.backOctopusSet;
        // The back needle count of 6 sets the width; four courses double to 8.
        Assert.Equal(new[] { 6, 8 }, new[] { back.nWidth, back.nHeight });
        Assert.NotEmpty(Heads(back));
        // A jacquard builds only the back face, leaving the front list empty.
        Assert.Empty(scene.simulation.frontOctopusSet.octopusList);
        // Exactly one child of the fabric carries a renderer, and that child is the preview.
        MeshRenderer preview = scene.fabric.transform.Cast<Transform>().Select(child => child.GetComponent<MeshRenderer>()).Single(renderer => renderer != null);
        Assert.Equal("1", preview.material.mainTexture.name);
        SimulationContext context = scene.simulation.context;
        // The preview spans 6 needles by 4 courses, each scaled by the node spacing and by 0.01,
        // with depth 1.
        Assert.Equal(new Vector3(context.realDistX * 6 * 0.01f, context.realDistY * 4 * 0.01f, 1), preview.transform.localScale);
    }

    [Fact]
    public void Job6_OptimisationRelaxesTheNodesOffTheGrid()
    {
        Scene scene = Play("Tricot", 4, new[] { 4, 4, 4 }, "Front 1-0/1-2", "Front 0-1/1-0");
        OctopusSet front = scene.simulation.frontOctopusSet;
        float distX = scene.simulation.context.realDistX;
        // Distance of node i from its grid column: i % nWidth is the column, so a node of column 2
        // should sit at 2 × distX.
        Func<int, float> offGrid = i => Math.Abs(front.octopusList[i].posX - i % front.nWidth * distX);
        // Before optimisation every node lies on its column within three decimals.
        Assert.All(Enumerable.Range(0, front.octopusList.Count), i => Assert.Equal(0, offGrid(i), 3));

        Field<Toggle>(scene.tricot, "toggle_Optimize").isOn = true;
        scene.tricot.Check_Optimize();
        // The optimise setting takes effect only when the simulation is built again.
        scene.uiManager.Button_Simulation();

        // At least one node moves more than a unit off its column, while every position stays
        // finite.
        Assert.Contains(Enumerable.Range(0, front.octopusList.Count), i => offGrid(i) > 1);
        Assert.All(front.octopusList, node =>
        {
            Assert.True(float.IsFinite(node.posX) && float.IsFinite(node.posY));
            Assert.InRange(node.head_wideness, 0, 1);
        });
    }

    [Fact]
    public void Job7_TricotFabricViewRepeatsTheGridThreeTimesAndBack()
    {
        Scene scene = Play("Tricot", 4, new[] { 4, 4, 4 }, "Front 1-0/1-2", "Front 0-0/3-3");
        OctopusSet front = scene.simulation.frontOctopusSet;
        Toggle fabric = Field<Toggle>(scene.tricot, "toggle_Fabric");

        fabric.isOn = true;
        scene.tricot.Check_Fabric();
        // The fabric view repeats the grid three times each way: 4 × 3 = 12 by 8 × 3 = 24 gives
        // 288 nodes, and the face has exactly as many children, so nodes of the smaller grid do
        // not stay under it.
        Assert.Equal(new[] { 12, 24, 288, 288 }, new[] { front.nWidth, front.nHeight, front.octopusList.Count, front.transform.Cast<Transform>().Count() });
        Assert.Equal(288, front.octopusList.Sum(node => node.ListOfSLeg.Count));

        fabric.isOn = false;
        scene.tricot.Check_Fabric();
        // Turning the view off goes back to the 4 by 8 grid with 32 children.
        Assert.Equal(new[] { 4, 8, 32, 32 }, new[] { front.nWidth, front.nHeight, front.octopusList.Count, front.transform.Cast<Transform>().Count() });
    }

    [Fact]
    public void Job7_DoubleRaschelFabricViewRepeatsBothFacesAndBack()
    {
        Scene scene = Play("DoubleRaschel");
        // By the calls below, the toggles' entries 0, 1 and 2 go with the 2D, 3D and fabric views.
        Toggle[] dimension = Field<Toggle[]>(scene.doubleRaschel, "toggle_Demention");
        OctopusSet back = scene.simulation.backOctopusSet;

        dimension[0].isOn = false;
        dimension[2].isOn = true;
        scene.doubleRaschel.Set_Fabric();
        // With the plain 6, 6, 6 needles both faces are 12 by 8 in 2D, and the fabric view triples
        // them to 36 by 24.
        Assert.Equal(new[] { 36, 24, 36, 24 }, new[] { scene.simulation.frontOctopusSet.nWidth, scene.simulation.frontOctopusSet.nHeight, back.nWidth, back.nHeight });
        Assert.Equal("Fabric Mode Loading complete!", scene.debugMessage.text);

        dimension[2].isOn = false;
        dimension[0].isOn = true;
        scene.doubleRaschel.Set_2D();
        Assert.Equal(new[] { 12, 8, 12, 8 }, new[] { scene.simulation.frontOctopusSet.nWidth, scene.simulation.frontOctopusSet.nHeight, back.nWidth, back.nHeight });
        // Back to 2D gives 12 × 8 = 96 back nodes.
        Assert.Equal(96, back.octopusList.Count);
    }

    [Fact]
    public void Job8_DoubleRaschelViewsMoveTheCameraAndTheFabric()
    {
        Scene scene = Play("DoubleRaschel");
        Camera cam = scene.mainCam;
        Toggle[] dimension = Field<Toggle[]>(scene.doubleRaschel, "toggle_Demention");
        dimension[0].isOn = false;
        dimension[1].isOn = true;
        scene.doubleRaschel.Set_3D();
        Assert.False(cam.orthographic);
        // The 3D view switches to a perspective camera with a 35 degree field of view, 100 units
        // in front of the fabric.
        Assert.Equal(new[] { 35f, -100f }, new[] { cam.fieldOfView, cam.transform.position.z });

        Input.mouseScrollDelta = new Vector2(0, 1);
        scene.Update();
        // One scroll step moves the camera 5 units closer, from -100 to -95.
        Assert.Equal(-95f, cam.transform.position.z, 3);

        // A right-drag of 100 pixels turns the camera 10 degrees.
        Input.buttonsPressed.Add(1);
        // Button 1 is pressed at the mouse origin, set by the base class; the move to x 100 and
        // the release come in the next frames.
        scene.Update();
        Input.mousePosition = new Vector3(100, 0, 0);
        scene.Update();
        Input.buttonsReleased.Add(1);
        scene.Update();
        Assert.Equal(10f, cam.transform.rotation.eulerAngles.y, 3);

        Input.keysHeld.Add(KeyCode.Q);
        scene.Update();
        Input.keysHeld.Clear();
        // One frame with Q held turns the fabric by 80/30, about 2.667 degrees.
        Assert.Equal(80f / 30, scene.fabric.transform.rotation.eulerAngles.y, 3);

        Input.keysPressed.Add(KeyCode.Alpha2);
        scene.Update();
        // Key 2 puts the camera behind the fabric at z 100, facing back, and undoes the fabric's
        // turn.
        Assert.Equal(100f, cam.transform.position.z);
        Assert.Equal(180f, cam.transform.rotation.eulerAngles.y, 3);
        Assert.Equal(0f, scene.fabric.transform.rotation.eulerAngles.y, 3);

        Input.keysPressed.Add(KeyCode.Alpha3);
        scene.Update();
        // Key 3 moves the camera to the side at x -180, turned 90 degrees; the angle is rounded so
        // that the array compare can be exact.
        Assert.Equal(new[] { -180f, 90f }, new[] { cam.transform.position.x, (float)Math.Round(cam.transform.rotation.eulerAngles.y, 3) });

        dimension[1].isOn = false;
        dimension[0].isOn = true;
        scene.doubleRaschel.Set_2D();
        Assert.True(cam.orthographic);
        // The 2D view is orthographic again, 10 units in front.
        Assert.Equal(-10f, cam.transform.position.z);
        Input.mouseScrollDelta = new Vector2(0, 1);
        scene.Update();
        // In 2D the scroll sets the size from 26: 26 - (0.05 × 26 - 2) = 26 - (1.3 - 2) = 26.7.
        Assert.Equal(26f - (0.05f * 26f - 2), cam.orthographicSize, 3);
    }

    [Theory]
    [InlineData("Tricot")]
    [InlineData("RaschelJacquard")]
    public void Job9_FaceButtonsZoomAndPanMoveTheCamera(string type)
    {
        Scene scene = Play(type);
        // The two screens are different types with the same face handlers, so the calls below bind
        // at run time.
        dynamic screen = type == "Tricot" ? scene.tricot : scene.jacquard;
        Transform cam = scene.mainCam.transform;
        Vector3 fabric = scene.fabric.transform.position;

        screen.Set_FaceBack();
        // The back face view puts the camera level with the fabric at z 200, turned 180 degrees.
        Assert.Equal(new Vector3(fabric.x, fabric.y, 200), cam.position);
        Assert.Equal(180f, cam.rotation.eulerAngles.y, 3);
        screen.Set_FaceFront();
        Assert.Equal(new Vector3(fabric.x, fabric.y, -10), cam.position);

        scene.Update();
        // The first frame sets the orthographic size to 14.
        Assert.Equal(14f, scene.mainCam.orthographicSize, 3);
        Input.mouseScrollDelta = new Vector2(0, 1);
        scene.Update();
        // One scroll step gives 26 - 0.55 × 24 = 12.8.
        Assert.Equal(26f - 0.55f * 24f, scene.mainCam.orthographicSize, 3);

        // A middle-drag to the right pans the camera one unit to the left a frame.
        Input.buttonsPressed.Add(2);
        // The drag spans three frames: press at x 0, move to 30, then release while moving to 60.
        scene.Update();
        Input.mousePosition = new Vector3(30, 0, 0);
        scene.Update();
        Input.buttonsReleased.Add(2);
        Input.mousePosition = new Vector3(60, 0, 0);
        scene.Update();
        // Over the whole drag the camera ends one unit left of the fabric.
        Assert.Equal(fabric.x - 1, cam.position.x, 3);
    }

    [Fact]
    public void Job10_YarnTogglesHideAndShowOnlyTheirParts()
    {
        Scene scene = Play("DoubleRaschel");
        UI_DoubleRaschel screen = scene.doubleRaschel;
        // By the handlers called, the yarn toggles' entries 0, 1 and 2 go with the front, back and
        // pile yarns.
        Toggle[] yarn = Field<Toggle[]>(screen, "toggle_Yarn");
        OctopusSet front = scene.simulation.frontOctopusSet;
        OctopusSet back = scene.simulation.backOctopusSet;

        yarn[0].isOn = false;
        screen.Click_Front();
        // Hiding front yarn leaves only the pile pieces on the front face; the back face is
        // untouched.
        AssertShown(front, (pile, head) => pile);
        AssertShown(back, (pile, head) => true);
        yarn[0].isOn = true;
        // Each change is undone by turning the toggle on and calling the handler again, so the
        // next check starts from a fully shown fabric.
        screen.Click_Front();
        yarn[1].isOn = false;
        screen.Click_Back();
        AssertShown(front, (pile, head) => true);
        AssertShown(back, (pile, head) => pile);
        yarn[1].isOn = true;
        screen.Click_Back();

        yarn[2].isOn = false;
        screen.Click_Pile();
        // Hiding pile yarn hides pile heads and legs on both faces, leaving ground pieces.
        AssertShown(front, (pile, head) => !pile);
        AssertShown(back, (pile, head) => !pile);
        yarn[2].isOn = true;
        screen.Click_Pile();

        Field<Toggle>(screen, "toggle_ShowLeg").isOn = false;
        screen.Show_PileLeg();
        // With pile legs off, pile heads stay shown while pile legs are hidden.
        AssertShown(front, (pile, head) => !pile || head);
        AssertShown(back, (pile, head) => !pile || head);
    }

    /// <summary>
    /// Checks every head and leg of a face against shown(isPile, isHead), the second argument being
    /// true for heads and false for legs.
    /// </summary>
    static void AssertShown(OctopusSet face, Func<bool, bool, bool> shown)
    {
        Assert.All(Heads(face), head => Assert.Equal(shown(head.isPile, true), head.gameObject.activeSelf));
        Assert.All(Legs(face), leg => Assert.Equal(shown(leg.isPile, false), leg.gameObject.activeSelf));
    }

    [Fact]
    public void Job11_BackgroundTakesTheSlidersColour()
    {
        Scene scene = Play("Tricot");
        Field<Slider>(scene.uiManager, "r").value = 0.25f;
        Field<Slider>(scene.uiManager, "g").value = 0.5f;
        Field<Slider>(scene.uiManager, "b").value = 0.75f;

        scene.uiManager.SetColor();

        // The sliders' values become the camera background's red, green and blue.
        Assert.Equal(new Color(0.25f, 0.5f, 0.75f), scene.mainCam.backgroundColor);
    }

    [Fact]
    public void Job12_ScreenshotIsSavedUnderTheDesignsName()
    {
        Scene scene = Play("Tricot");
        // Stamps taken before and after the call bracket the file's stamp; fixed-width
        // yyMMddHHmmss digits sort in time order, so an ordinal compare works.
        string before = DateTime.Now.ToString("yyMMddHHmmss");
        scene.uiManager.Button_Screenshot();
        string after = DateTime.Now.ToString("yyMMddHHmmss");

        // Shots go under a folder named after the design file, ja.
        string folder = dataPath + "/ScreenShot/ja";
        string shot = Path.GetFileName(Directory.GetFiles(folder).Single());
        Assert.Matches("^SavedScreen_[0-9]{12}\\.Png$", shot);
        // "SavedScreen_" is 12 characters, so the stamp is the 12 characters after it.
        string stamp = shot.Substring(12, 12);
        Assert.True(string.CompareOrdinal(before, stamp) <= 0 && string.CompareOrdinal(stamp, after) <= 0, stamp);
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(Path.Combine(folder, shot)).Take(4).ToArray());
        Assert.Equal("Screen shot saved this path : " + folder, scene.debugMessage.text);
        Assert.True(scene.panel.activeSelf);
    }

    [Fact]
    public void Job13_NewSimulationBuildsTheFabricAgain()
    {
        Scene scene = Play("Tricot");
        OctopusSet front = scene.simulation.frontOctopusSet;
        Octopus[] first = front.octopusList.ToArray();
        // Cleared so that the check below proves the rebuild writes the message again.
        scene.debugMessage.text = "";

        scene.uiManager.Button_Simulation();

        Assert.Equal(first.Length, front.octopusList.Count);
        // The rebuild makes new nodes, shares none with the old list, and turns every old node
        // off.
        Assert.Empty(front.octopusList.Intersect(first));
        Assert.All(first, node => Assert.False(node.gameObject.activeSelf));
        // The face's child count equals the new node count, so old nodes are no longer its
        // children.
        Assert.Equal(first.Length, front.transform.Cast<Transform>().Count());
        Assert.NotEmpty(Heads(front));
        Assert.Equal("Tricot loading complete!", scene.debugMessage.text);
    }

    [Fact]
    public void Job14_EscapeHidesAndShowsTheUI()
    {
        Scene scene = Play("Tricot");

        // Each Escape press flips the panel, so two presses restore it.
        Input.keysPressed.Add(KeyCode.Escape);
        scene.Update();
        Assert.False(scene.panel.activeSelf);
        Input.keysPressed.Add(KeyCode.Escape);
        scene.Update();
        Assert.True(scene.panel.activeSelf);
    }

    [Theory]
    [InlineData("Tricot")]
    [InlineData("DoubleRaschel")]
    [InlineData("RaschelJacquard")]
    public void Job15_SettingsFieldsAreWrittenIntoTheProject(string type)
    {
        Scene scene = Play(type);
        // Only the screen of the design's project type is active.
        UIParent screen = new UIParent[] { scene.tricot, scene.doubleRaschel, scene.jacquard }.Single(ui => ui.gameObject.activeSelf);
        // The design's CPC, 22.5, is read back from its field each frame.
        Assert.Equal("22.5", Field<InputField>(screen, "cpc").text);
        // The frame must finish without error before the fields are changed.
        Assert.Null(scene.Update());

        Field<InputField>(screen, "width").text = "30";
        Field<InputField>(screen, "cpc").text = "18.5";
        Field<InputField>(screen, "fuzz").text = "2";
        // One frame copies the width, CPC and fuzz fields into the project.
        Assert.Null(scene.Update());

        Project project = scene.simulation.project;
        Assert.Equal(30, project.environment.width);
        Assert.Equal(18.5f, project.environment.cpc);
        Assert.Equal(2, project.simulationInfo.nFuzz);

        // A field cleared to type a new value keeps the old one, and the frame goes on.
        Field<InputField>(screen, "width").text = "";
        // The frame still ends without error and the width stays at 30.
        Assert.Null(scene.Update());
        Assert.Equal(30, project.environment.width);
    }

    [Fact]
    public void Job16_WebPageAndQuitReachTheApplication()
    {
        Scene scene = Play("Tricot");
        // Application state is static and outlives each test, so it is reset before the calls.
        Application.openedURL = null;
        Application.quitRequested = false;

        scene.uiManager.Open_URL();
        scene.uiManager.ExitSimulation();

        // Open_URL hands a fixed page address to the application, and ExitSimulation requests
        // quit.
        Assert.Equal("http://www.vendor.example/", Application.openedURL);
        Assert.True(Application.quitRequested);
    }
}
