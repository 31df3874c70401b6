using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DoubleRaschel;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a fresh game: the statics reset, input cleared and a data folder of its own.
/// </summary>
public abstract class GameTest
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "knit-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// A plain design of each project type, as bars for WriteDesign.
    /// </summary>
    protected static readonly Dictionary<string, string[]> Bars = new Dictionary<string, string[]>
    {
        { "Tricot", new[] { "Front 1-0/1-2" } },
        { "DoubleRaschel", new[] { "Front 1-0/1-2", "Pile 1-0/1-2", "Pile 0-0/2-2", "Pile 1-2/1-0", "Pile 0-0/2-2", "Back 0-1/1-0" } },
        { "RaschelJacquard", new[] { "Pile 1-0/1-2", "Pile 1-2/1-0", "Back 0-1/1-0" } },
    };

    protected GameTest()
    {
        ProgramManager.mgr = null;
        UIManager.uiMgr = null;
        UIManager.FileLoaded = true;
        Input.EndFrame();
        Input.keysHeld.Clear();
        Input.mousePosition = Vector3.zero;
        Application.dataPath = dataPath;
        Directory.CreateDirectory(Path.Combine(dataPath, "Resources"));
    }

    /// <summary>
    /// Writes Resources/ja with CPC 22.5, one yarn (r 10, g 20, b 30) and needle counts front,
    /// pile, back. A bar is "Face lap [run-in]", such as "Front 1-0/1-2" or "Pile 0-0/3-3 60": bar
    /// i has index i + 1, chain i and every needle threaded.
    /// </summary>
    protected void WriteDesign(string type, int courses, int[] needles, params string[] bars)
    {
        StringBuilder xml = new StringBuilder("<design><environment>");
        xml.Append($"<Project_type v=\"{type}\"/><Course v=\"{courses}\"/><WPI v=\"28\"/><CPC v=\"22.5\"/><Width v=\"42\"/></environment>");
        xml.Append("<yarn><yarncolor><RGB b=\"30\" g=\"20\" r=\"10\"/></yarncolor><transparency>0</transparency><thickness>150</thickness>");
        xml.Append("<filaments>36</filaments><contraction>0</contraction><reflection>0</reflection><material>None</material><type>None</type></yarn>");
        xml.Append($"<guidebar><bar_info><f n=\"front\" c=\"{needles[0]}\"/><p n=\"pile\" c=\"{needles[1]}\"/><b n=\"back\" c=\"{needles[2]}\"/></bar_info>");
        for (int i = 0; i < bars.Length; i++)
        {
            xml.Append($"<bar n=\"GB{i + 1}\" index=\"{i + 1}\" face=\"{bars[i].Split(' ')[0]}\"><threading xStart=\"0\" chainlink=\"{i}\" unread=\"0\" count=\"1\">");
            xml.Append("<inout type=\"true\" count=\"1\" yarnIndex=\"0\" transparent=\"false\"/></threading></bar>");
        }
        xml.Append($"</guidebar><chainlinks count=\"{bars.Length}\" courses=\"2\">");
        for (int i = 0; i < bars.Length; i++)
        {
            string[] parts = bars[i].Split(' ');
            string runin = parts.Length > 2 ? parts[2] : "100";
            xml.Append($"<chainlink index=\"{i}\" autocalc=\"0\"><courses>");
            string[] laps = parts[1].Split('/');
            for (int y = 0; y < laps.Length; y++)
            {
                string[] lap = laps[y].Split('-');
                xml.Append($"<course l=\"true\" s=\"false\" f=\"false\" r=\"false\" d=\"0\" m=\"0\" runin=\"{runin}\" x2=\"{lap[1]}\" x1=\"{lap[0]}\" y=\"{y}\"/>");
            }
            xml.Append("</courses></chainlink>");
        }
        xml.Append("</chainlinks></design>");
        File.WriteAllText(Path.Combine(dataPath, "Resources", "ja"), xml.ToString());
    }

    /// <summary>
    /// Writes the design and starts the game on it: the player's scene, Awake and Start.
    /// </summary>
    protected Scene Play(string type, int courses, int[] needles, params string[] bars)
    {
        WriteDesign(type, courses, needles, bars);
        Scene scene = new Scene();
        Assert.Null(scene.Call("Awake"));
        Assert.Null(scene.Call("Start"));
        return scene;
    }

    /// <summary>
    /// The plain design of a project type: 4 courses, 6 needles on every bar.
    /// </summary>
    protected Scene Play(string type)
    {
        return Play(type, 4, new[] { 6, 6, 6 }, Bars[type]);
    }

    protected static T Field<T>(object target, string name)
    {
        return Scene.Get<T>(target, name);
    }

    /// <summary>
    /// Legs and sinker legs of a face; a leg is a sinker leg with a side type.
    /// </summary>
    protected static List<SLEG> Legs(OctopusSet octopusSet)
    {
        return octopusSet.octopusList.SelectMany(node => node.ListOfLeg.Cast<SLEG>().Concat(node.ListOfSLeg)).ToList();
    }

    protected static List<HEAD> Heads(OctopusSet octopusSet)
    {
        return octopusSet.octopusList.SelectMany(node => node.ListOfHead).ToList();
    }

    protected static Mesh MeshOf(Component piece)
    {
        return piece.GetComponent<MeshFilter>().mesh;
    }

    protected static float Depth(Component piece)
    {
        Vector3[] vertices = MeshOf(piece).vertices;
        return vertices.Max(v => v.z) - vertices.Min(v => v.z);
    }
}
