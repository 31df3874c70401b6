// Does the Unity player's part, with the stand-in for the engine: builds the scene's objects as
// the scene file would, then calls ProgramManager's Awake, Start and Update as the engine does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using DoubleRaschel;

/// <summary>
/// The scene: a main camera, the fabric's parent with a front and a back OctopusSet, the
/// Simulation with its prefabs, ProgramManager, and the UI (UIManager, its panel with the three
/// screens, and a popup).
/// </summary>
public class Scene
{
    public readonly List<GameObject> roots = new List<GameObject>();
    public Camera mainCam;
    public GameObject fabric;
    public Simulation simulation;
    public ProgramManager programManager;
    public UIManager uiManager;
    public GameObject panel;
    public GameObject popup;
    public Text debugMessage;
    public UI_Tricot tricot;
    public UI_DoubleRaschel doubleRaschel;
    public UI_Jacquard jacquard;

    public Scene()
    {
        mainCam = Root("Main Camera").AddComponent<Camera>();

        fabric = Root("OctopusSetParent");
        simulation = Root("Simulation").AddComponent<Simulation>();
        simulation.octopusSetParent = fabric.transform;
        Octopus octopusPrefab = new GameObject("Octopus").AddComponent<Octopus>();
        simulation.frontOctopusSet = Face(BarFace.FaceFront, octopusPrefab);
        simulation.backOctopusSet = Face(BarFace.FaceBack, octopusPrefab);
        Set(simulation, "slegPrefab", Piece<SLEG>("SLEG"));
        Set(simulation, "legPrefab", Piece<LEG>("LEG"));
        Set(simulation, "headPrefab", Piece<HEAD>("HEAD"));
        GameObject quad = new GameObject("Jacquard");
        quad.AddComponent<MeshFilter>();
        quad.AddComponent<MeshRenderer>();
        Set(simulation, "jacquard", quad);

        programManager = Root("ProgramManager").AddComponent<ProgramManager>();
        programManager.simulation = simulation;

        GameObject canvas = Root("Canvas");
        uiManager = canvas.AddComponent<UIManager>();
        uiManager.mainCam = mainCam;
        Set(programManager, "uiMgr", uiManager);
        panel = Child(canvas, "Panel");
        tricot = AddScreen<UI_Tricot>(2);
        doubleRaschel = AddScreen<UI_DoubleRaschel>(3);
        jacquard = AddScreen<UI_Jacquard>(2);
        Get<Toggle[]>(doubleRaschel, "toggle_Demention")[0].isOn = true;
        Get<Toggle>(doubleRaschel, "toggle_ShowLeg").isOn = true;
        Set(doubleRaschel, "obj", fabric);
        debugMessage = Child(panel, "DebugMessage").AddComponent<Text>();
        popup = Child(canvas, "Popup");
        popup.SetActive(false);

        Set(uiManager, "uiObjectParent", panel);
        Set(uiManager, "uiObjects", new UIParent[] { tricot, doubleRaschel, jacquard });
        Set(uiManager, "debugMessage", debugMessage);
        Set(uiManager, "r", Child(panel, "R").AddComponent<Slider>());
        Set(uiManager, "g", Child(panel, "G").AddComponent<Slider>());
        Set(uiManager, "b", Child(panel, "B").AddComponent<Slider>());
        Set(uiManager, "popupObject", popup);
    }

    /// <summary>
    /// Calls one of ProgramManager's engine messages; an exception is logged and returned, and the
    /// game goes on, as under Unity.
    /// </summary>
    public Exception Call(string message)
    {
        try
        {
            typeof(ProgramManager).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(programManager, null);
            return null;
        }
        catch (TargetInvocationException e)
        {
            Debug.Log(e.InnerException);
            return e.InnerException;
        }
    }

    /// <summary>
    /// One frame: Update with the input set for it, which then ends.
    /// </summary>
    public Exception Update()
    {
        Time.deltaTime = 1f / Application.targetFrameRate;
        Exception error = Call("Update");
        Input.EndFrame();
        return error;
    }

    public string Report()
    {
        int meshes = 0;
        int vertices = 0;
        foreach (GameObject root in roots)
        {
            CountMeshes(root.transform, ref meshes, ref vertices);
        }
        return debugMessage.text + (popup.activeSelf ? "\npopup" : "") + "\nmeshes: " + meshes + ", vertices: " + vertices;
    }

    static void CountMeshes(Transform node, ref int meshes, ref int vertices)
    {
        MeshFilter filter = node.GetComponent<MeshFilter>();
        if (filter != null && filter.mesh.vertices.Length > 0)
        {
            meshes++;
            vertices += filter.mesh.vertices.Length;
        }
        foreach (Transform child in node)
        {
            CountMeshes(child, ref meshes, ref vertices);
        }
    }

    GameObject Root(string name)
    {
        GameObject root = new GameObject(name);
        roots.Add(root);
        return root;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    OctopusSet Face(BarFace barFace, Octopus octopusPrefab)
    {
        OctopusSet octopusSet = Child(fabric, barFace.ToString()).AddComponent<OctopusSet>();
        octopusSet.barFace = barFace;
        Set(octopusSet, "octopusPrefab", octopusPrefab);
        return octopusSet;
    }

    static T Piece<T>(string name) where T : MonoBehaviour, new()
    {
        GameObject prefab = new GameObject(name);
        T piece = prefab.AddComponent<T>();
        Set(piece, "meshFilter", prefab.AddComponent<MeshFilter>());
        Set(piece, "meshRenderer", prefab.AddComponent<MeshRenderer>());
        return piece;
    }

    /// <summary>
    /// A screen on the panel with a control of its own, named after the field, for each of its
    /// Slider, Toggle and InputField fields, and groupSize toggles for each toggle group.
    /// </summary>
    T AddScreen<T>(int groupSize) where T : UIParent, new()
    {
        T screen = Child(panel, typeof(T).Name).AddComponent<T>();
        foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            if (field.FieldType == typeof(Toggle[]))
            {
                Toggle[] group = new Toggle[groupSize];
                for (int i = 0; i < groupSize; i++)
                {
                    group[i] = Child(screen.gameObject, field.Name + i).AddComponent<Toggle>();
                }
                field.SetValue(screen, group);
            }
            else if (field.FieldType == typeof(Toggle))
            {
                field.SetValue(screen, Child(screen.gameObject, field.Name).AddComponent<Toggle>());
            }
            else if (field.FieldType == typeof(Slider))
            {
                field.SetValue(screen, Child(screen.gameObject, field.Name).AddComponent<Slider>());
            }
            else if (field.FieldType == typeof(InputField))
            {
                field.SetValue(screen, Child(screen.gameObject, field.Name).AddComponent<InputField>());
            }
        }
        return screen;
    }

    /// <summary>
    /// A field of target or of its base classes, public or not, as the scene file sets it.
    /// </summary>
    static FieldInfo Field(object target, string name)
    {
        for (Type type = target.GetType(); ; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null)
            {
                return field;
            }
        }
    }

    public static void Set(object target, string name, object value)
    {
        Field(target, name).SetValue(target, value);
    }

    public static T Get<T>(object target, string name)
    {
        return (T)Field(target, name).GetValue(target);
    }
}

public static class Program
{
    /// <summary>
    /// Starts the game on the data folder given first (default Assets), runs a few frames and
    /// prints the debug message, "popup" when the popup shows, and the meshes in the scene.
    /// </summary>
    public static void Main(string[] args)
    {
        Application.dataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "Assets");
        Scene scene = new Scene();
        scene.Call("Awake");
        scene.Call("Start");
        for (int frame = 0; frame < 3; frame++)
        {
            scene.Update();
        }
        Console.WriteLine(scene.Report());
    }
}
