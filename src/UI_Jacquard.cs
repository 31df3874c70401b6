/*
 * Jacquard panel that controls an orthographic main camera. Each frame, Updated moves a zoom
 * slider with the scroll wheel, writes width, cpc and fuzz from the input fields into the project,
 * pans on middle-button drag and sets the orthographic size from the slider. The two face handlers
 * move the camera in front of or behind the fabric.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Jacquard : UIParent
{
    [SerializeField] Slider zoom_slider;
    [SerializeField] Toggle[] toggle_Face;
    [SerializeField] InputField width;
    [SerializeField] InputField cpc;
    [SerializeField] InputField fuzz;

    private Vector2 camPos;
    private Vector3 originTouchPos;
    private bool bDrag;

    public override void Initialize(Vector2 camPos)
    {
        this.camPos = camPos;
        // With the slider at 0.5, Zoom gives an orthographic size of 26 - 12 = 14.
        zoom_slider.value = 0.5f;
        UIManager.uiMgr.mainCam.orthographic = true;
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -10);

        toggle_Face[0].isOn = true;
        toggle_Face[1].isOn = false;

        width.text = ProgramManager.mgr.simulation.project.environment.width.ToString();
        cpc.text = ProgramManager.mgr.simulation.project.environment.cpc.ToString();
        fuzz.text = ProgramManager.mgr.simulation.project.simulationInfo.nFuzz.ToString();

        UIManager.uiMgr.DebugMessage("Jacquard loading complete!");
    }

    public override void Updated()
    {
        // The slider limits the value to its own range, so repeated scrolling stops at its ends.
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
        // The back view sits at z = +200 turned 180 degrees about the vertical, so it looks back
        // toward the fabric from behind.
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, 200);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.up * 180);
    }

    public void Zoom()
    {
        // The size falls by 24 for each whole unit of slider value: 0 gives 26, 0.5 gives 14 and 1
        // gives 2.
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
            // Normalizing moves the camera one world unit per frame in the drag direction,
            // whatever the mouse distance. The anchor is then reset to the current position.
            dragValue = dragValue.normalized;
            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.right * -dragValue.x;
            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.up * -dragValue.y;
            originTouchPos = Input.mousePosition;
        }
    }
}
