/*
 * Drives the double raschel view through the shared main camera and the project settings.
 * Initialize sets up the camera for the current mode and copies width, cpc and fuzz into the input
 * fields. Each frame, Updated writes the parsed fields back and then runs zoom, camera movement
 * and shortcut keys. The Set_ handlers start coroutines that place the camera and, when moving
 * into or out of fabric mode, clear and rerun the simulation with a different repeat count. The
 * Click_ methods then show or hide front, back and pile pieces, and curState and is2D record the
 * mode for the camera handlers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DoubleRaschel;

public class UI_DoubleRaschel : UIParent
{
    /// <summary>
    /// Since DEMENTION_2 is the first member, it is the default value of curState.
    /// </summary>
    public enum MODE
    {
        DEMENTION_2,
        DEMENTION_3,
        FABRIC,
    }

    [SerializeField] Toggle[] toggle_Yarn;
    [SerializeField] Toggle[] toggle_Demention;
    [SerializeField] InputField width;
    [SerializeField] InputField cpc;
    [SerializeField] InputField fuzz;
    [SerializeField] Toggle toggle_Optimize;
    [SerializeField] Toggle toggle_ShowLeg;

    /// <summary>
    /// Never assigned before the first Initialize, so that call takes the 2D branch. The Load_
    /// coroutines compare it with FABRIC to decide whether the simulation must be rebuilt.
    /// </summary>
    private MODE curState;

    private Vector2 camPos;
    [SerializeField] private GameObject obj;
    /// <summary>
    /// In 2D and fabric mode this value sets the orthographic size through Zoom. In 3D the scroll
    /// wheel moves the camera instead and this value is not used.
    /// </summary>
    private float zoomValue;
    private float maxZoomValue;

    /// <summary>
    /// Holds the mouse position at the start of a right-button rotate, or the position from the
    /// previous frame during a middle-button pan.
    /// </summary>
    private Vector3 originTouchPos;
    private Quaternion originObjRot;
    /// <summary>
    /// bTouch is true while the right button is held for rotation, and bDrag is true while the
    /// middle button is held for panning.
    /// </summary>
    private bool bTouch;
    private bool bDrag;

    /// <summary>
    /// When true, orthographic zoom is used and the rotation keys, right-drag and number-key views
    /// are turned off.
    /// </summary>
    private bool is2D;

    public override void Initialize(Vector2 camPos)
    {
        this.camPos = camPos;
        this.maxZoomValue = 26f;

        // Applies the current pile-leg toggle to whatever objects the simulation holds.
        ProgramManager.mgr.simulation.Show_PileLeg(toggle_ShowLeg.isOn);

        // 2D and fabric share the same orthographic view at z = -10. A zoomValue of 0.5 gives an
        // orthographic size of 26 - (13 - 2) = 15.
        if (curState == MODE.DEMENTION_2 || curState == MODE.FABRIC)
        {
            UIManager.uiMgr.mainCam.orthographic = true;
            UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -10);
            zoomValue = 0.5f;
            is2D = true;
        }
        else if (curState == MODE.DEMENTION_3)
        {
            // 3D uses a perspective camera set back at z = -100 with a 35 degree field of view.
            // zoomValue is reset to 0 here but has no effect in 3D.
            UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -100);
            UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);
            UIManager.uiMgr.mainCam.orthographic = false;
            UIManager.uiMgr.mainCam.fieldOfView = 35;
            zoomValue = 0f;
        }

        toggle_Yarn[0].isOn = true;
        toggle_Yarn[1].isOn = true;
        toggle_Yarn[2].isOn = true;

        // Filling the fields from the project means the per-frame parse in Updated writes back the
        // same values until the user edits a field.
        width.text = ProgramManager.mgr.simulation.project.environment.width.ToString();
        cpc.text = ProgramManager.mgr.simulation.project.environment.cpc.ToString();
        fuzz.text = ProgramManager.mgr.simulation.project.simulationInfo.nFuzz.ToString();

        UIManager.uiMgr.DebugMessage("DoubleRaschel loading complete!");
    }

    public override void Updated()
    {
        // Each scroll notch changes the value by 0.05. The checks run before the step, so the
        // value can end one step past 1 or reach -0.05, which gives sizes from about 0.7 up to
        // 29.3. A scroll delta whose size is below 1 is ignored.
        if (Input.mouseScrollDelta.y >= 1 && zoomValue < 1f)
        {
            zoomValue += 0.05f;
        }
        else if (Input.mouseScrollDelta.y <= -1 && zoomValue >= 0f)
        {
            zoomValue -= 0.05f;
        }

        // This runs every frame. A field left empty or holding no number while the user types
        // keeps the value it had, so the rest of the frame still runs.
        if (int.TryParse(width.text, out int nWidth))
            ProgramManager.mgr.simulation.project.environment.width = nWidth;
        // float.TryParse uses the current culture, so the decimal separator the field accepts
        // depends on the system locale.
        if (float.TryParse(cpc.text, out float fCpc))
            ProgramManager.mgr.simulation.project.environment.cpc = fCpc;
        if (int.TryParse(fuzz.text, out int nFuzz))
            ProgramManager.mgr.simulation.project.simulationInfo.nFuzz = nFuzz;

        // Zoom runs after this frame's zoomValue change and uses the new value.
        Zoom();
        MoveCamera();
        ShortKey();
    }

    public void Zoom()
    {
        if (is2D)
        {
            // The size is 28 - 26 × zoomValue with maxZoomValue at 26. For example, 0 gives 28
            // (widest), 0.5 gives 15 and 1 gives 2.
            UIManager.uiMgr.mainCam.orthographicSize = maxZoomValue - ((zoomValue * maxZoomValue) -2);
        }
        else
        {
            // Each notch moves the camera 5 world units along its own forward axis, so zooming
            // follows the direction the camera is turned.
            if(Input.mouseScrollDelta.y >= 1)
            {
                UIManager.uiMgr.mainCam.transform.Translate(UIManager.uiMgr.mainCam.transform.forward * 5, Space.World);
            }
            else if (Input.mouseScrollDelta.y <= -1)
            {
                UIManager.uiMgr.mainCam.transform.Translate(UIManager.uiMgr.mainCam.transform.forward * (-5), Space.World);
            }
        }
    }

    public void MoveCamera()
    {
        if (!is2D)
        {
            // The model turns about its own up axis at 80 degrees per second, scaled by frame
            // time. If both keys are held, E wins.
            if (Input.GetKey(KeyCode.E))
            {
                obj.transform.Rotate(obj.transform.up, -80 * Time.deltaTime);
            }
            else if (Input.GetKey(KeyCode.Q))
            {
                obj.transform.Rotate(obj.transform.up, 80 * Time.deltaTime);
            }
        }

        // Middle button starts a pan in any mode. The else-if means a right press in the same
        // frame as a middle press does not start a rotation.
        if (Input.GetMouseButtonDown(2))
        {
            originTouchPos = Input.mousePosition;
            bDrag = true;
        }
        else if (Input.GetMouseButtonDown(1) && !is2D)
        {
            originTouchPos = Input.mousePosition;
            // The starting rotation is kept so each frame sets an absolute rotation from the total
            // drag, rather than adding up small per-frame turns.
            originObjRot = UIManager.uiMgr.mainCam.transform.rotation;
            bTouch = true;
        }
        // Release checks run in every mode, so the flags clear even if the mode changed while a
        // button was held.
        if (Input.GetMouseButtonUp(1))
        {
            bTouch = false;
        }
        if (Input.GetMouseButtonUp(2))
        {
            bDrag = false;
        }

        if (bTouch)
        {
            Vector3 dragValue = Input.mousePosition - originTouchPos;
            // 0.1 degree per pixel: a drag of 100 px right and 50 px up gives yaw +10 and pitch -5
            // from the start rotation. mousePosition has z = 0, so roll is left as it was.
            UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(new Vector3(originObjRot.eulerAngles.x - dragValue.y * 0.1f, originObjRot.eulerAngles.y + dragValue.x * 0.1f, originObjRot.eulerAngles.z - dragValue.z * 0.1f));
        }

        if (bDrag)
        {
            Vector3 dragValue = Input.mousePosition - originTouchPos;
            // Normalizing makes the pan one world unit per frame in the direction the mouse moved,
            // however far it moved. With no movement the vector is zero and the camera stays put.
            dragValue = dragValue.normalized;
            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.right * -dragValue.x;
            UIManager.uiMgr.mainCam.transform.position += UIManager.uiMgr.mainCam.transform.up * -dragValue.y;
            // Resetting the anchor each frame makes the next direction depend only on the latest
            // mouse motion.
            originTouchPos = Input.mousePosition;
        }
    }

    public void ShortKey()
    {
        if (!is2D)
        {
            // Preset views in 3D only. Each one first resets the model's rotation. Key 1 looks
            // from z = -100, key 2 from z = +100 turned 180 degrees, and key 3 from x = -180
            // turned 90 degrees.
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                obj.transform.rotation = Quaternion.Euler(Vector3.zero);
                UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -100);
                UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                obj.transform.rotation = Quaternion.Euler(Vector3.zero);
                UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, 100);
                UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.up * 180);
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                obj.transform.rotation = Quaternion.Euler(Vector3.zero);
                UIManager.uiMgr.mainCam.transform.position = new Vector3(-180, camPos.y, 0);
                UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.up * 90);
            }
        }
    }

    // 2D로 시작
    public void Set_2D()
    {
        // Acts only when its own toggle is on, so the handler ignores the call made when that
        // toggle is switched off.
        if (toggle_Demention[0].isOn)
        {
            StartCoroutine(Load_2D());
        }
    }

    // 3D로 시작
    public void Set_3D()
    {
        if (toggle_Demention[1].isOn)
        {
            StartCoroutine(Load_3D());
        }
    }

    // 원단으로 시작
    public void Set_Fabric()
    {
        if (toggle_Demention[2].isOn)
        {
            StartCoroutine(Load_Fabric());
        }
    }

    public IEnumerator Load_2D()
    {
        UIManager.uiMgr.DebugMessage("Loading... Please wait");

        // Waiting 0.1 s lets frames draw the loading message before the camera and simulation work
        // below runs.
        yield return new WaitForSeconds(0.1f);

        UIManager.uiMgr.mainCam.orthographic = true;
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -10);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);
        obj.transform.rotation = Quaternion.Euler(Vector3.zero);
        // A zoomValue of 0 gives an orthographic size of 28, the widest 2D view.
        zoomValue = 0f;
        this.maxZoomValue = 26f;

        // Leaving fabric mode rebuilds at a repeat count of 1 by 1. Coming from 3D, the existing
        // objects are kept. The Click_ calls make newly built pieces follow the yarn toggles.
        if (curState == MODE.FABRIC)
        {
            ProgramManager.mgr.simulation.Clear();
            ProgramManager.mgr.simulation.context.Set_RepeatCount(1, 1);
            ProgramManager.mgr.simulation.StartSimulation();
            Click_Front();
            Click_Back();
            Click_Pile();
        }
        // Called after any rebuild, so newly created objects also follow the yarn toggles and then
        // the pile-leg toggle.
        ProgramManager.mgr.simulation.Show_PileLeg(toggle_ShowLeg.isOn);

        curState = MODE.DEMENTION_2;
        is2D = true;
        UIManager.uiMgr.DebugMessage("2D Mode Loading complete!");
    }

    public IEnumerator Load_3D()
    {
        UIManager.uiMgr.DebugMessage("Loading... Please wait");

        yield return new WaitForSeconds(0.1f);

        // Unlike Load_2D and Load_Fabric, this keeps the model's rotation and zoomValue as they
        // were.
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -100);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);
        UIManager.uiMgr.mainCam.orthographic = false;
        UIManager.uiMgr.mainCam.fieldOfView = 35;

        if (curState == MODE.FABRIC)
        {
            ProgramManager.mgr.simulation.Clear();
            ProgramManager.mgr.simulation.context.Set_RepeatCount(1, 1);
            ProgramManager.mgr.simulation.StartSimulation();
            Click_Front();
            Click_Back();
            Click_Pile();
        }
        ProgramManager.mgr.simulation.Show_PileLeg(toggle_ShowLeg.isOn);

        curState = MODE.DEMENTION_3;
        is2D = false;
        UIManager.uiMgr.DebugMessage("3D Mode Loading complete!");
    }

    public IEnumerator Load_Fabric()
    {
        UIManager.uiMgr.DebugMessage("Loading... Please wait");

        yield return new WaitForSeconds(0.1f);

        UIManager.uiMgr.mainCam.orthographic = true;
        UIManager.uiMgr.mainCam.transform.position = new Vector3(camPos.x, camPos.y, -10);
        UIManager.uiMgr.mainCam.transform.rotation = Quaternion.Euler(Vector3.zero);
        obj.transform.rotation = Quaternion.Euler(Vector3.zero);
        zoomValue = 0.5f;
        maxZoomValue = 26f;

        // Entering fabric from 2D or 3D rebuilds at a repeat count of 3 by 3. If already in fabric
        // mode, only the camera is reset.
        if (curState != MODE.FABRIC)
        {
            ProgramManager.mgr.simulation.Clear();
            ProgramManager.mgr.simulation.context.Set_RepeatCount(3, 3);
            ProgramManager.mgr.simulation.StartSimulation();
            Click_Front();
            Click_Back();
            Click_Pile();
        }
        ProgramManager.mgr.simulation.Show_PileLeg(toggle_ShowLeg.isOn);

        curState = MODE.FABRIC;
        is2D = true;
        UIManager.uiMgr.DebugMessage("Fabric Mode Loading complete!");
    }

    // 깃발 토글로 앞면 가시화
    public void Click_Front()
    {
        // Walks every octopus in the front set and gives each head, leg and S-leg with isPile
        // false the state of yarn toggle 0. Pile pieces are left to Click_Pile.
        OctopusSet objects = ProgramManager.mgr.simulation.frontOctopusSet;

        if (toggle_Yarn[0].isOn)
        {
            for (int i = 0; i < objects.octopusList.Count; i++)
            {
                for (int j = 0; j < objects.octopusList[i].ListOfHead.Count; j++)
                {
                    if (objects.octopusList[i].ListOfHead[j].isPile == false)
                        objects.octopusList[i].ListOfHead[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < objects.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (objects.octopusList[i].ListOfLeg[j].isPile == false)
                        objects.octopusList[i].ListOfLeg[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < objects.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (objects.octopusList[i].ListOfSLeg[j].isPile == false)
                        objects.octopusList[i].ListOfSLeg[j].gameObject.SetActive(true);
                }
            }
        }
        else if (!toggle_Yarn[0].isOn)
        {
            for (int i = 0; i < objects.octopusList.Count; i++)
            {
                for (int j = 0; j < objects.octopusList[i].ListOfHead.Count; j++)
                {
                    if (objects.octopusList[i].ListOfHead[j].isPile == false)
                        objects.octopusList[i].ListOfHead[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < objects.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (objects.octopusList[i].ListOfLeg[j].isPile == false)
                        objects.octopusList[i].ListOfLeg[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < objects.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (objects.octopusList[i].ListOfSLeg[j].isPile == false)
                        objects.octopusList[i].ListOfSLeg[j].gameObject.SetActive(false);
                }
            }
        }
    }

    // 깃발 토글로 뒷면 가시화
    public void Click_Back()
    {
        // Same walk over the back set, driven by yarn toggle 1, again for pieces with isPile false
        // only.
        OctopusSet objects = ProgramManager.mgr.simulation.backOctopusSet;

        if (toggle_Yarn[1].isOn)
        {
            for (int i = 0; i < objects.octopusList.Count; i++)
            {
                for (int j = 0; j < objects.octopusList[i].ListOfHead.Count; j++)
                {
                    if (objects.octopusList[i].ListOfHead[j].isPile == false)
                        objects.octopusList[i].ListOfHead[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < objects.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (objects.octopusList[i].ListOfLeg[j].isPile == false)
                        objects.octopusList[i].ListOfLeg[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < objects.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (objects.octopusList[i].ListOfSLeg[j].isPile == false)
                        objects.octopusList[i].ListOfSLeg[j].gameObject.SetActive(true);
                }
            }
        }
        else if (!toggle_Yarn[1].isOn)
        {
            for (int i = 0; i < objects.octopusList.Count; i++)
            {
                for (int j = 0; j < objects.octopusList[i].ListOfHead.Count; j++)
                {
                    if (objects.octopusList[i].ListOfHead[j].isPile == false)
                        objects.octopusList[i].ListOfHead[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < objects.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (objects.octopusList[i].ListOfLeg[j].isPile == false)
                        objects.octopusList[i].ListOfLeg[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < objects.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (objects.octopusList[i].ListOfSLeg[j].isPile == false)
                        objects.octopusList[i].ListOfSLeg[j].gameObject.SetActive(false);
                }
            }
        }
    }

    // 깃발 토글로 파일 메쉬 가시화
    public void Click_Pile()
    {
        // Handles pieces with isPile true in both the front and back sets from yarn toggle 2. Each
        // piece is therefore controlled by exactly one of the three toggles.
        OctopusSet objects_front = ProgramManager.mgr.simulation.frontOctopusSet;
        OctopusSet objects_back = ProgramManager.mgr.simulation.backOctopusSet;

        if (toggle_Yarn[2].isOn)
        {
            for (int i = 0; i < objects_front.octopusList.Count; i++)
            {
                for (int j = 0; j < objects_front.octopusList[i].ListOfHead.Count; j++)
                {
                    if (objects_front.octopusList[i].ListOfHead[j].isPile == true)
                        objects_front.octopusList[i].ListOfHead[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < objects_front.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (objects_front.octopusList[i].ListOfLeg[j].isPile == true)
                        objects_front.octopusList[i].ListOfLeg[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < objects_front.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (objects_front.octopusList[i].ListOfSLeg[j].isPile == true)
                        objects_front.octopusList[i].ListOfSLeg[j].gameObject.SetActive(true);
                }
            }

            for (int i = 0; i < objects_back.octopusList.Count; i++)
            {
                for (int j = 0; j < objects_back.octopusList[i].ListOfHead.Count; j++)
                {
                    if (objects_back.octopusList[i].ListOfHead[j].isPile == true)
                        objects_back.octopusList[i].ListOfHead[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < objects_back.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (objects_back.octopusList[i].ListOfLeg[j].isPile == true)
                        objects_back.octopusList[i].ListOfLeg[j].gameObject.SetActive(true);
                }
                for (int j = 0; j < objects_back.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (objects_back.octopusList[i].ListOfSLeg[j].isPile == true)
                        objects_back.octopusList[i].ListOfSLeg[j].gameObject.SetActive(true);
                }
            }
        }
        else if (!toggle_Yarn[2].isOn)
        {
            for (int i = 0; i < objects_front.octopusList.Count; i++)
            {
                for (int j = 0; j < objects_front.octopusList[i].ListOfHead.Count; j++)
                {
                    if (objects_front.octopusList[i].ListOfHead[j].isPile == true)
                        objects_front.octopusList[i].ListOfHead[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < objects_front.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (objects_front.octopusList[i].ListOfLeg[j].isPile == true)
                        objects_front.octopusList[i].ListOfLeg[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < objects_front.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (objects_front.octopusList[i].ListOfSLeg[j].isPile == true)
                        objects_front.octopusList[i].ListOfSLeg[j].gameObject.SetActive(false);
                }
            }

            for (int i = 0; i < objects_back.octopusList.Count; i++)
            {
                for (int j = 0; j < objects_back.octopusList[i].ListOfHead.Count; j++)
                {
                    if (objects_back.octopusList[i].ListOfHead[j].isPile == true)
                        objects_back.octopusList[i].ListOfHead[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < objects_back.octopusList[i].ListOfLeg.Count; j++)
                {
                    if (objects_back.octopusList[i].ListOfLeg[j].isPile == true)
                        objects_back.octopusList[i].ListOfLeg[j].gameObject.SetActive(false);
                }
                for (int j = 0; j < objects_back.octopusList[i].ListOfSLeg.Count; j++)
                {
                    if (objects_back.octopusList[i].ListOfSLeg[j].isPile == true)
                        objects_back.octopusList[i].ListOfSLeg[j].gameObject.SetActive(false);
                }
            }
        }
    }

    // 최적화 토글
    public void Check_Optimize()
    {
        // Only stores the flag on the context. Nothing here reruns the simulation.
        ProgramManager.mgr.simulation.context.optimization = toggle_Optimize.isOn;
    }

    // 파일 가시화 토글
    public void Show_PileLeg()
    {
        // The same call the load coroutines make, so a toggle change takes effect at once on the
        // current objects.
        ProgramManager.mgr.simulation.Show_PileLeg(toggle_ShowLeg.isOn);
    }
}
