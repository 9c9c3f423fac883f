/*
 * Lets the user calibrate the base map's scale from two picked points and a known real length.
 * Show turns on the measuring mode, resets the map scale to 1 and clears the line. Update then
 * records the first and second left clicks as world points and draws a red line between them,
 * following the mouse until the second click. OnGUI reads a length in millimetres and, on confirm,
 * passes millimetres / 1000 / picked world distance to BaseMapPanel.ResizeBaseMap. pickCount,
 * pick1, pick2 and distance are shared by Update, OnGUI and reDrw, and lineRenderer must exist
 * from Start before reDrw runs.
 */
using UnityEngine;
using GallaTo;
using Dranonor;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using System;
namespace GallaTo
{
    public class BaseMapDistance : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it points at the most recently awakened component.
        /// </summary>
        public static BaseMapDistance Instance
        {
            get;
            private set;
        }



        LineRenderer lineRenderer;
        public GameObject prefab;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            // The renderer is created here, not in Awake, so Show or reDrw called before Start
            // finds lineRenderer null.
            lineRenderer = gameObject.AddComponent<LineRenderer>();
            lineRenderer.material = new Material(Shader.Find("Custom/TexAlpha"));
            lineRenderer.SetWidth(0.1f, 0.1f);
            lineRenderer.SetVertexCount(lengthOfLineRenderer);
            lineRenderer.material.SetColor("_PureColor", Color.red);
            // With no prefab assigned, a marker is loaded and parented to the base map, hidden
            // until LeftShift is held in Update.
            if (!prefab) BuildProxy();
            reDrw();
        }

        void BuildProxy()
        {
            prefab = Resources.Load<GameObject>("Prefabs/DataPoint0");
            prefab = Instantiate<GameObject>(prefab);
            prefab.transform.parent = BaseMapPanel.Instance.BaseMapObject.transform;
            prefab.transform.localPosition = Vector3.zero;
            prefab.SetActive(false);
        }

        bool isDrwGUi;

        void OnGUI()
        {
            if (!isDrwGUi) return;


            int halfWidth = Screen.width / 2;
            int screenHeight = Screen.height;

            GUI.Label(new Rect(halfWidth - 50, screenHeight - 130, 250, 30), "拾取2点画线,填写线段长度(单位毫米)");

            param = GUI.TextField(new Rect(halfWidth - 50, screenHeight - 100, 100, 30), param);
            // Every non-digit is removed, so float.Parse only sees digits or an empty string;
            // typing "12.5" becomes "125".
            param = Regex.Replace(param, @"[^0-9]", "");
            if (GUI.Button(new Rect(halfWidth + 50, screenHeight - 100, 100, 30), "确认"))
            {
                if (param.Equals(string.Empty))
                {
                    print("名称不能为空!");
                }
                else if (distance > 0)
                {
                    // Example: entering 2000 mm with a picked distance of 4 world units passes
                    // 2000 / 1000 / 4 = 0.5.
                    BaseMapPanel.Instance.ResizeBaseMap(float.Parse(param) / 1000 / distance);
                    reDrw();
                }
            }
            if (GUI.Button(new Rect(halfWidth + 50, screenHeight - 70, 100, 30), "重新画线"))
            {
                reDrw();
                GUI.FocusWindow(0);
            }
            if (GUI.Button(new Rect(halfWidth + 150, screenHeight - 100, 100, 30), "返回"))
            {
                isDrwGUi = false;
                BaseMapPanel.Instance.enabled = true;
                reDrw();
            }
        }


        /// <summary>
        /// Resetting the scale to 1 before measuring means the picked distance is measured at the
        /// map's base scale.
        /// </summary>
        public void Show()
        {
            isDrwGUi = true;
            BaseMapPanel.Instance.ResizeBaseMap(1);
            reDrw();
        }

        void OnEnable()
        {
            // OnEnable can run before Start on first enable, when lineRenderer is still null.
            if (lineRenderer != null) lineRenderer.enabled = true;
            StateManager.Instance.ChangeState(string.Empty);
            Selector.Instance.enabled = false;
        }
        void OnDisable()
        {
            if (lineRenderer != null) lineRenderer.enabled = false;
            StateManager.Instance.ChangePrevState();
            Selector.Instance.enabled = true;
        }

        private int lengthOfLineRenderer = 2;
        private string param = string.Empty;

        /// <summary>
        /// Both vertices collapse to the origin and pickCount returns to 0, so the next click
        /// starts a new first point; distance keeps its old value.
        /// </summary>
        void reDrw()
        {
            lineRenderer.SetPosition(0, Vector3.zero);
            lineRenderer.SetPosition(1, Vector3.zero);
            pickCount = 0;
        }

        Vector3 pick1 = Vector3.zero;
        Vector3 pick2 = Vector3.zero;
        Vector3 pos1 = Vector3.zero;
        Vector3 pos2 = Vector3.zero;
        float distance = 0;
        int pickCount = 0;
        /// <summary>
        /// pickCount steps 0 to 1 to 2 on left clicks. At 1 the line's end follows the mouse; at 2
        /// it is fixed. Later clicks raise pickCount past 2, and the line is no longer redrawn
        /// until reDrw resets it.
        /// </summary>
        void Update()
        {
            if (!isDrwGUi) return;
            if (Input.GetKey(KeyCode.LeftShift))
            {
                if (!prefab.activeSelf)
                {
                    prefab.SetActive(true);
                }
                Vector3 pos = Input.mousePosition;
                Vector3 pickPoint = Camera.main.ScreenToWorldPoint(pos);
                pickPoint.y = BaseMapPanel.Instance.transform.position.y;
                prefab.transform.position = pickPoint;
            }
            else
            {
                if (prefab.activeSelf)
                {
                    prefab.SetActive(false);
                }
            }
            if (Input.GetMouseButtonDown(0))
            {
                Vector3 mpos = Input.mousePosition;
                if (pickCount == 1)
                {
                    pos2 = mpos;
                    pick2 = Camera.main.ScreenToWorldPoint(pos2);
                    // Both picks get the same height, so distance measures only their horizontal
                    // separation.
                    pick2.y = FloorPlan.current.transform.position.y + 5;
                    distance = Vector3.Distance(pick1, pick2);
                }
                else if (pickCount == 0)
                {
                    pos1 = mpos;
                    pick1 = Camera.main.ScreenToWorldPoint(pos1);
                    pick1.y = FloorPlan.current.transform.position.y + 5;
                }
                pickCount++;
            }
            if (pickCount == 1)
            {
                Vector3 mpos = Input.mousePosition;
                pick2 = Camera.main.ScreenToWorldPoint(mpos);
                pick2.y = FloorPlan.current.transform.position.y + 5;
                lineRenderer.SetPosition(0, pick1);
                lineRenderer.SetPosition(1, pick2);
            }
            else if (pickCount == 2)
            {
                lineRenderer.SetPosition(0, pick1);
                lineRenderer.SetPosition(1, pick2);
            }
        }
    }

}
