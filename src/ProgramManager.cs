using UnityEngine;
using DoubleRaschel;

public class ProgramManager : MonoBehaviour
{
    public static ProgramManager mgr;
    /// <summary>
    /// Also names the screenshot subfolder, so it must be a valid directory name.
    /// </summary>
    public static string fileName = "ja";

    [Header("Simulation")]
    public Simulation simulation;

    [Header("[UI Manager]")]
    [SerializeField] 
    private UIManager uiMgr;

    private void Awake()
    {
        // Fixed 30 fps and a 1280x720 window match the full-screen rectangle used by the
        // screenshot button.
        Application.targetFrameRate = 30;
        Screen.SetResolution(1280, 720, false);
        
        if (mgr == null)
        {
            mgr = this;
        }
        else if (mgr != this)
        {
            // The existing instance's object is destroyed and this manager takes its place.
            Destroy(mgr.gameObject);
            mgr = this;
        }
    }

    private void Start()
    {
        simulation.InitializeData(fileName);
        
        // Only a loaded design gets the UI built for its project type.
        if (UIManager.FileLoaded)
            uiMgr.Initialize(simulation.project.environment.type, simulation.octopusSetParent.transform.position);                
    }

    private void Update()
    {
        uiMgr.Updated();
    }
}
