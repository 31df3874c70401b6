/*
 * Drives the on-screen UI for a loaded design. Initialize registers this instance, shows only the
 * panel whose array position equals the project type's numeric value, resets the background to
 * black and saves a first capture of the simulation area. Updated is called every frame by
 * ProgramManager and forwards to that panel, or shows the popup when the design failed to load.
 * Capture and New_Simulation run as coroutines so the UI can be hidden or a message drawn before
 * the work happens.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using DoubleRaschel;

public class UIManager : MonoBehaviour
{
    public static UIManager uiMgr;
    public static bool FileLoaded = true;

    [SerializeField] private GameObject uiObjectParent;
    [SerializeField] private UIParent[] uiObjects;
    [SerializeField] private Text debugMessage;
    [SerializeField] private Slider r;
    [SerializeField] private Slider g;
    [SerializeField] private Slider b;
    [SerializeField] private GameObject popupObject;

    public Camera mainCam;
    private int curIndex;
    private Texture2D screenCap;
    private Vector2 camPos;

    public void Initialize(ProjectType type, Vector2 camPos)
    {
        if (uiMgr == null)
        {
            uiMgr = this;
        }
        else if (uiMgr != this)
        {
            Destroy(uiMgr.gameObject);
            uiMgr = this;
        }

        
        this.camPos = camPos;
    
        // For example, a type with value 1 activates uiObjects[1] and disables the rest; a value
        // outside the array activates nothing and leaves curIndex as it was.
        for (int i = 0; i < uiObjects.Length; i++)
        {
            if (i == (int)type)
            {
                curIndex = i;
                uiObjects[i].gameObject.SetActive(true);
                uiObjects[i].Initialize(camPos);
            }
            else
            {
                uiObjects[i].gameObject.SetActive(false);
            }
        }

        mainCam.backgroundColor = Color.black;
        r.value = 0f;
        g.value = 0f;
        b.value = 0f;
        
        // The first capture is saved as simulation.png in the same Resources folder the design is
        // read from, overwriting any earlier one.
        StartCoroutine(Capture(new Rect(72.5f, 54.25f, 994, 503), 994, 503, 75, 108, Application.dataPath + "/Resources/", "simulation.png"));
    }

    public void Updated()
    {
        // When the design file could not be read, the popup stays up and no other UI is updated.
        if(!FileLoaded)
        {
            popupObject.SetActive(true);
        }
        else
        {
            uiObjects[curIndex].Updated();
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                uiObjectParent.SetActive(!uiObjectParent.activeInHierarchy);
            }
        }
    }

    public void Open_URL()
    {
        Application.OpenURL("http://www.vendor.example/");
    }

    public void DebugMessage(string msg)
    {
        debugMessage.text = msg;
    }

    public void SetColor()
    {
        mainCam.backgroundColor = new Color(r.value, g.value, b.value);
    }

    public IEnumerator Capture(Rect rect, int pixelWidth, int pixelHeight, int destX, int destY, string path, string fileName)
    {
        // The UI is hidden and the end of the frame awaited so the pixels read back hold the
        // rendered scene without the UI; ReadPixels copies them to the texture's origin.
        uiObjectParent.SetActive(false);
        yield return new WaitForEndOfFrame();

        screenCap = new Texture2D(pixelWidth, pixelHeight);
        screenCap.ReadPixels(rect, 0, 0);
        screenCap.Apply();
        byte[] bytes = screenCap.EncodeToPNG();
        // The texture is destroyed once encoded, since a new one is made on every capture.
        Destroy(screenCap);

        DirectoryInfo di = new DirectoryInfo(path);
        if (!di.Exists)
        {
            di.Create();
        }
        File.WriteAllBytes(path + fileName, bytes);

        uiObjectParent.SetActive(true);

        DebugMessage("Screen shot saved this path : " + path);
    }

    public void Button_Simulation()
    {
        StartCoroutine(New_Simulation());
    }

    public void Button_Screenshot()
    {
        // The timestamp has one-second resolution, so two shots in the same second write the same
        // file.
        StartCoroutine(Capture(new Rect(0, 0, 1280, 720), 1280, 720, 0, 0, Application.dataPath + "/ScreenShot/" + ProgramManager.fileName , "/SavedScreen_" + System.DateTime.Now.ToString("yyMMddHHmmss") + ".Png"));
    }

    public void ExitSimulation()
    {
        Application.Quit();
    }

    public IEnumerator New_Simulation()
    {
        ProgramManager.mgr.simulation.Clear();
        DebugMessage("Loading... Please wait");
        // The short wait lets the loading message be drawn before the simulation restarts.
        yield return new WaitForSeconds(0.1f);
        ProgramManager.mgr.simulation.StartSimulation();

        uiObjects[curIndex].Initialize(camPos);
    }
}
