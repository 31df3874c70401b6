/*
 * Tricot panel. Like the jacquard panel, it uses an orthographic camera with slider zoom,
 * middle-button pan and front or back face presets. Each frame, Updated writes width, cpc and fuzz
 * from the input fields into the project. It also has an optimization toggle that sets a flag on
 * the simulation context, and a fabric toggle that clears and reruns the simulation at a larger or
 * smaller repeat count.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Tricot : UIParent
{
    [SerializeField] Slider zoom_slider;
    [SerializeField] Toggle[] toggle_Face;
    [SerializeField] InputField width;
    [SerializeField] InputField cpc;
    [SerializeField] InputField fuzz;
    [SerializeField] Toggle toggle_Optimize;
    [SerializeField] Toggle toggle_Fabric;

    private Vector2 camPos;
    private Vector3 originTouchPos;
    private bool bDrag;

    public override void Initialize(Vector2 camPos)
    {
        this.camPos = camPos;
        // At 0.5 the slider gives an orthographic size of 14 once Zoom runs in the next Updated.
        zoom_slider.value = 0.5f;
        UIManager.uiMgr.mainCam.orthographic = true;
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -10);

        // Only the face toggles are reset here. The fabric and optimization toggles keep whatever
        // state they had.
        toggle_Face[0].isOn = true;
        toggle_Face[1].isOn = false;

        width.text = ProgramManager.mgr.simulation.project.environment.width.ToString();
        cpc.text = ProgramManager.mgr.simulation.project.environment.cpc.ToString();
        fuzz.text = ProgramManager.mgr.simulation.project.simulationInfo.nFuzz.ToString();

        UIManager.uiMgr.DebugMessage("Tricot loading complete!");
    }

    public override void Updated()
    {
        // One scroll notch moves the slider by 0.05, and the slider limits the value to its own
        // range.
        if (Input.mouseScrollDelta.y >= 1)
        {
            zoom_slider.value += 0.05f;
        }
        else if (Input.mouseScrollDelta.y <= -1)
        {
            zoom_slider.value -= 0.05f;
        }

        // Parsed every frame. An empty or non-numeric field keeps the value it had.
        if (int.TryParse(width.text, out int nWidth))
            ProgramManager.mgr.simulation.project.environment.width = nWidth;
        // float.TryParse uses the current culture, so which decimal separator is accepted depends
        // on the locale.
        if (float.TryParse(cpc.text, out float fCpc))
            ProgramManager.mgr.simulation.project.environment.cpc = fCpc;
        if (int.TryParse(fuzz.text, out int nFuzz))
            ProgramManager.mgr.simulation.project.simulationInfo.nFuzz = nFuzz;


        MoveCamera();
        Zoom();
    }

    public void Set_FaceFront()
    {
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -10);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);
    }

    public void Set_FaceBack()
    {
        // The back view sits at z = +200 turned 180 degrees about the vertical, facing the fabric
        // from behind.
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, 200);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.up * 180);
    }

    public void Zoom()
    {
        // 26 - value × 24: 0 gives 26, 0.5 gives 14 and 1 gives 2.
        UIManager.uiMgr.mainCam.orthographicSize = 26f - zoom_slider.value * 24f;
    }

    public void MoveCamera()
    {
        if (Input.GetMouseButtonDown(2))
        {
            originTouchPos = Input.mousePosition;
            bDrag = true;
        }
        if (Input.GetMouseButtonUp(2))
        {
            bDrag = false;
        }

        if (bDrag)
        {
            Vector3 dragValue = Input.mousePosition - originTouchPos;
            // Normalizing makes the pan one world unit per frame in the mouse's direction.
            // Resetting the anchor afterward makes each frame use only the latest motion.
            dragValue = dragValue.normalized;
            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.right * -dragValue.x;
            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.up * -dragValue.y;
            originTouchPos = Input.mousePosition;
        }
    }

    // 최적화 토글
    public void Check_Optimize()
    {
        // Only stores the flag. It does not rerun the simulation; that happens in Check_Fabric.
        ProgramManager.mgr.simulation.context.optimization = toggle_Optimize.isOn;
    }

    // 원단으로 보기 토글
    public void Check_Fabric()
    {
        // Each change of the toggle rebuilds the simulation from scratch. On gives a 3 by 3 repeat
        // and off gives 1 by 1, and Clear always runs before the new count is set and the
        // simulation starts.
        if (toggle_Fabric.isOn)
        {
            ProgramManager.mgr.simulation.Clear();
            ProgramManager.mgr.simulation.context.Set_RepeatCount(3, 3);
            ProgramManager.mgr.simulation.StartSimulation();
        }
        else
        {
            ProgramManager.mgr.simulation.Clear();
            ProgramManager.mgr.simulation.context.Set_RepeatCount(1, 1);
            ProgramManager.mgr.simulation.StartSimulation();
        }
    }
}
