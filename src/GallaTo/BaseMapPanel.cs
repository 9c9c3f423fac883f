/*
 * Lays a downloaded reference image on a flat quad just above the current floor plan and keeps its
 * alpha, scale and center in that floor plan's string fields. Show or LoadBaseMap opens the panel
 * and starts WaitLoad, which downloads the image and passes it to SetupImage; SetupImage sizes the
 * quad from the texture and builds or refills the mesh through FillMesh. ResizeBaseMap and
 * initializeBaseMap change width and height and then call FillMesh, which rebuilds the geometry,
 * schedules FitBestView about a second later and calls Save. The showInit flag makes the first
 * Save after Show skip writing alpha and scale. The isResize flag makes SetupImage reapply the
 * stored scale once after a reload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace GallaTo
{
	public class BaseMapPanel : MonoBehaviour
	{

        public static BaseMapPanel Instance { get; private set; }
        private bool isWebPlayer = true;
        /// <summary>
        /// Quad size at scale 1, derived in SetupImage from the texture's pixel size; ResizeBaseMap
        /// multiplies these by the requested scale.
        /// </summary>
        private float texWidth;
        private float texHeight;
        /// <summary>
        /// Pixel width and height of the last loaded texture; GetInitializeSize and
        /// initializeBaseMap multiply them by the same factor that SetupImage uses.
        /// </summary>
        private float initializeWidth;
        private float initializeHeight;

        [HideInInspector]
        public GameObject BaseMapObject;
        public Slider AlphaSlider;
        public Button ButtonScale;
        public Toggle buttonToggle;
        public GameObject[] OtherGameObjects;

        /// <summary>
        /// Quad size used by FillMesh; these starting values stand until an image has loaded.
        /// </summary>
        private float width = 6.87f;
        private float height = 9.42f;
        /// <summary>
        /// Set by Show so that the next Save writes only the center and leaves the stored alpha and
        /// scale as they are; Save clears it again.
        /// </summary>
        private bool showInit = false;
        /// <summary>
        /// Last applied scale; initializeBaseMap sets it to 0, which Save stores as "0" and Show
        /// reads back as "no stored scale".
        /// </summary>
        private float mapScale = 1;
        private Mesh mesh = null;
        private bool isResize = false;

        void Awake()
        {
            // The quad object and its renderer are created in Awake so Instance, BaseMapObject and
            // SetupImage are usable before any Start runs.
            Instance = this;
            BaseMapObject = new GameObject("BaseMapObject");
            BaseMapObject.AddComponent<MeshFilter>();
            var ren = BaseMapObject.AddComponent<MeshRenderer>();
            ren.material = Resources.Load<Material>("Materials/TexAlpha");
            isWebPlayer = true;
            // A blank prefab (one the project lacks) gets the alpha slider (0 to 255), the scale
            // button, the show toggle and the two objects that Hide swaps.
            if (AlphaSlider == null)
            {
                AlphaSlider = new GameObject("AlphaSlider").AddComponent<Slider>();
                AlphaSlider.maxValue = 255;
                ButtonScale = new GameObject("ButtonScale").AddComponent<Button>();
                buttonToggle = new GameObject("Toggle").AddComponent<Toggle>();
                OtherGameObjects = new GameObject[] { new GameObject("Other0"), new GameObject("Other1") };
                foreach (Component c in new Component[] { AlphaSlider, ButtonScale, buttonToggle, OtherGameObjects[0].transform, OtherGameObjects[1].transform })
                    c.transform.SetParent(transform, false);
            }
        }

        /// <summary>
        /// Turns the alpha, scale and show controls on or off together and sets the toggle's
        /// checked state to match.
        /// </summary>
        private void Iinteractable(bool bl)
        {
            buttonToggle.isOn = bl;
            AlphaSlider.interactable = bl;
            ButtonScale.interactable = bl;
            buttonToggle.interactable = bl;
        }

        /// <summary>
        /// Dispatches the panel's buttons by index; an index outside 0 to 3 does nothing.
        /// </summary>
        public void ButtonClick(int count)
        {
            switch (count)
            {
                case 0:
                    // Opening the image picker goes to a configured page callback first, then to
                    // the dialog for that stype in the web player, and otherwise to the login
                    // check.
                    if (Dranonor.UserInfo.baseMapJavascriptCallback != string.Empty)
                    {
                        Application.ExternalCall(Dranonor.UserInfo.baseMapJavascriptCallback);
                    }
                    else if (Dranonor.UserInfo.stype == "udcb_en" && isWebPlayer)
                    {
                        Application.ExternalCall("showBaseMapDialog");
                    }else {
                        Dranonor.WebWork.Instance.checkLogin("BaseMap");
                    }
                    break;
                case 1:
                    // Switches to the map-info editing state, schedules a camera refit and hides
                    // this panel.
                    Dranonor.StateManager.Instance.ChangeState("SetMapInfoState");
                    Invoke("FitBestView", 1.001f);
                    gameObject.SetActive(false);
                    break;
                case 2:
                    // Shows or hides the quad to match the toggle without reloading anything.
                    BaseMapObject.SetActive(buttonToggle.isOn);
                    break;
                case 3:
                    Close();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps the 0 to 255 slider onto the material color's alpha, so 128 gives about 0.502, and
        /// then stores the values through Save.
        /// </summary>
        public void ValueChange()
        {
            Renderer rr = BaseMapObject.GetComponent<Renderer>();
            if (rr)
            {
                Color cl = rr.material.GetColor("_Color");
                cl.a = AlphaSlider.value / 255.0f;
                rr.material.SetColor("_Color", cl);
            }
            Save();

        }

        private void LoadMap(string path)
        {
            StopCoroutine(WaitLoad(null));//先停止上一个
            StartCoroutine(WaitLoad(path));
        }

        /// <summary>
        /// Rewrites the existing 4-vertex, 6-index arrays in place, so the mesh must first be
        /// created and sized by SetupImage. The quad lies in the XZ plane, centered on the object,
        /// with its normal pointing up.
        /// </summary>
        private void FillMesh()
        {
            var vertices = mesh.vertices;
            var normals = mesh.normals;
            var uvs = mesh.uv;
            var indices = mesh.triangles;
            float halfW = this.width*0.5f;
            float halfH = this.height*0.5f;
            // With width 13.2 and height 9.42, the corners run from (-6.6, 0, -4.71) to (6.6, 0,
            // 4.71).
            vertices[0] = new Vector3(-halfW, 0, -halfH);
            vertices[1] = new Vector3(halfW, 0, -halfH);
            vertices[2] = new Vector3(-halfW, 0, halfH);
            vertices[3] = new Vector3(halfW, 0, halfH);
            normals[0] = Vector3.up;
            normals[1] = Vector3.up;
            normals[2] = Vector3.up;
            normals[3] = Vector3.up;
            uvs[0] = new Vector2(0.0f, 0.0f);
            uvs[1] = new Vector2(1.0f, 0.0f);
            uvs[2] = new Vector2(0.0f, 1.0f);
            uvs[3] = new Vector2(1.0f, 1.0f);
            // Two triangles (0,2,1) and (2,3,1) share the diagonal between vertices 2 and 1.
            indices[0] = 0;
            indices[1] = 2;
            indices[2] = 1;
            indices[3] = 2;
            indices[4] = 3;
            indices[5] = 1;
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uvs;
            mesh.triangles = indices;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.Optimize();

            MeshCollider collider = BaseMapObject.GetComponent(typeof(MeshCollider)) as MeshCollider;
            if (collider != null)
            {
                // Clearing sharedMesh before setting it again makes the collider take up the
                // changed geometry.
                collider.sharedMesh = null;
                collider.sharedMesh = mesh;
            }

            // The refit is delayed by about a second; LoadBaseMap, SetPos and ButtonClick case 1
            // use the same delay.
            Invoke("FitBestView", 1.001f);
            if (!BaseMapObject.activeSelf)
            {
                BaseMapObject.SetActive(true);
            }
            Save();
        }

        public void FitView() {
            Invoke("FitBestView", 1.001f);
        }

        [Beebyte.Obfuscator.Skip]
        private void FitBestView() {
            Renderer rr = BaseMapObject.GetComponent<Renderer>();
            Dranonor.OrbitCamera.Instance.FitBestView(rr.bounds, new Vector3(0,1,0));
            Dranonor.OrbitCamera.Instance.PunchDistance(1.5f);
            Camera.main.nearClipPlane = 0.5f;
        }

        /// <summary>
        /// Downloads the image at fileName. On an error it logs, disposes the request and stops,
        /// and the controls keep whatever state they already had.
        /// </summary>
        private IEnumerator WaitLoad(string fileName)
        {
            if (fileName == null) {
                yield return null;
            }
           
             WWW www = null;
             www = new WWW(fileName);
            Debug.Log(www.url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log(www.error);
                www.Dispose();
                yield break;
            }
            Texture2D downloaded = www.texture;
            Texture2D tex = new Texture2D(downloaded.width, downloaded.height, TextureFormat.DXT1,false,false);
            Destroy(downloaded);
            www.LoadImageIntoTexture(tex);
            SetupImage(tex);
            Iinteractable(true);

            www.Dispose();
            www = null;
        }

        /// <summary>
        /// Refuses with a message when no floor plan is current. Otherwise it records the URL on
        /// the floor plan before the download starts, so the URL is kept even if the load fails.
        /// </summary>
        public void LoadBaseMap(string url) {
            if (FloorPlan.current == null)
            {
                Dranonor.InfoPushPanel.Instance.ShowInfo(Language.get("本层不能设置参考图"), 2.0f);
            }
            else
            {
                // Opened as Show opens it, so the download can run.
                this.enabled = true;
                gameObject.SetActive(true);
                ResetPos();
                FloorPlan.current.baseMapUrl = url;
                LoadMap(url);
            }
        }

        /// <summary>
        /// Places the quad 0.1 above the current floor plan's origin; it does nothing when no floor
        /// plan is current.
        /// </summary>
        public void ResetPos()
        {
            if (FloorPlan.current != null)
            {
                Vector3 v3 = FloorPlan.current.transform.position; v3.y += 0.1f;
                BaseMapObject.transform.position = v3;
            }
        }

        /// <summary>
        /// Moves the quad by the negative of v3's X and Z and keeps it 0.1 above the floor. For
        /// example, position (5, y, 3) with v3 (1, 0, 2) becomes (4, floor+0.1, 1). It then stores
        /// the center and refits the view.
        /// </summary>
        public void SetPos(Vector3 v3) {
            Vector3 pos = BaseMapObject.transform.position;
            pos.x -= v3.x; pos.y = FloorPlan.current.transform.position.y + 0.1f; pos.z -= v3.z;
            BaseMapObject.transform.position = pos;
            FloorPlan.current.baseMapCenter = Dranonor.StringConverter.ToString(pos);
            Invoke("FitBestView", 1.001f);
        }

        /// <summary>
        /// Size of the quad at the texture's own scale; a 1024-pixel width gives about 13.53.
        /// </summary>
        public Vector2 GetInitializeSize()
        {
            return new Vector2(initializeWidth* 0.013215547f, initializeHeight* 0.013215547f);
        }

        public Vector2 GetSize()
        {
            return new Vector2(width,height);
        }

        /// <summary>
        /// A scale of zero or below is ignored. Scale 2 with a base width of 13.53 gives a width of
        /// about 27.07. The 3D view is switched off and the mesh is rebuilt.
        /// </summary>
        public void ResizeBaseMap(float scale)
        {
            if (scale > 0) {
                width = texWidth * scale;
                height = texHeight * scale;
                mapScale = scale;
                Switch3DPanel.Instance.Toggle3D = false;
                FillMesh();
            }

        }

        /// <summary>
        /// Returns the quad to its texture-derived size and records scale 0; this requires a mesh
        /// that SetupImage has already built.
        /// </summary>
        public void initializeBaseMap()
        {
            width = initializeWidth * 0.013215547f;
            height = initializeHeight * 0.013215547f;
            mapScale = 0;
            Switch3DPanel.Instance.Toggle3D = false;
            FillMesh();
        }

        /// <summary>
        /// Opens the panel for the current floor plan and restores its stored scale, image, center
        /// and alpha; a stored "0" means no value, and float.Parse throws on text that is not a
        /// number.
        /// </summary>
        public void Show()
        {
            if (FloorPlan.current == null)
            {
                Dranonor.InfoPushPanel.Instance.ShowInfo(Language.get("本层不能设置参考图"), 2.0f);
            }
            else
            {
                FloorPlan plan = FloorPlan.current as FloorPlan;
                if (plan.baseMapScale != "0")
                {
                    mapScale = float.Parse(plan.baseMapScale);
                }
                
                this.enabled = true;
                gameObject.SetActive(true);

                // The stored center is applied after LoadBaseMap, so it wins over the position
                // that LoadBaseMap's ResetPos sets.
                if (!string.IsNullOrEmpty(plan.baseMapUrl))
                {
                    showInit = true;
                    isResize = true;
                    LoadBaseMap(plan.baseMapUrl);
                    Vector3 pos = Dranonor.StringConverter.ParseVector3(plan.baseMapCenter);
                    pos.y = plan.transform.position.y + 0.1f;
                    BaseMapObject.transform.position = pos;
                }
                else
                {
                    // With no stored image, the controls are disabled and the quad is placed above
                    // the floor.
                    showInit = true;
                    Iinteractable(false);
                    ResetPos();
                }
                if (plan.baseMapAlpha != "0")
                {
                    AlphaSlider.value = float.Parse(plan.baseMapAlpha);
                }
            }

        }

        /// <summary>
        /// Swaps which of the two objects is active; if the first is active, it is turned off and
        /// the second is turned on.
        /// </summary>
        public void Hide()
        {
            var status = OtherGameObjects[0].activeSelf;
            OtherGameObjects[0].SetActive(!status);
            OtherGameObjects[1].SetActive(status);
        }

        /// <summary>
        /// Hides the quad and the panel, disables this component and moves the quad back above the
        /// floor.
        /// </summary>
        public void Close()
        {
            BaseMapObject.SetActive(false);
            this.enabled = false;
            gameObject.SetActive(false);
            ResetPos();
        }

        /// <summary>
        /// Writes to FloorPlan.current, so it needs a current floor plan. The center is always
        /// stored; alpha and scale are stored only when showInit is not set.
        /// </summary>
        void Save()
        {
            if (!showInit)
            {
                FloorPlan.current.baseMapAlpha = AlphaSlider.value.ToString();
                FloorPlan.current.baseMapScale = mapScale.ToString();
            }
            FloorPlan.current.baseMapCenter = Dranonor.StringConverter.ToString(BaseMapObject.transform.position);
            showInit = false;
        }


        /// <summary>
        /// Point filtering and clamping are set on the texture, and width and height come from its
        /// pixel size; 1000 × 500 pixels gives about 13.22 × 6.61.
        /// </summary>
        private void SetupImage(Texture2D tex)
        {    
                tex.filterMode = FilterMode.Point;
                tex.wrapMode = TextureWrapMode.Clamp;
                initializeWidth = tex.width;
                initializeHeight = tex.height;
                width = initializeWidth * 0.013215547f; 
                height = initializeHeight * 0.013215547f;
                   
                texWidth = this.width;
                texHeight = this.height;
                // On the first load the mesh is created with arrays of the sizes FillMesh expects
                // and assigned to the MeshFilter; later loads reuse it.
                if (mesh == null)
                {
                    mesh = new Mesh();
                    int vCount = 4;
                    int iCount = 6;
                    mesh.vertices = new Vector3[vCount]; //顶点坐标 0,1,2,3
                    mesh.normals = new Vector3[vCount];
                    mesh.uv = new Vector2[vCount];

                    mesh.triangles = new int[iCount];

                    MeshFilter mf = BaseMapObject.GetComponent<MeshFilter>();
                    mf.mesh = mesh;

                    FillMesh();
                }
                else {
                    FillMesh();
                }

                BaseMapObject.GetComponent<Renderer>().material.mainTexture = tex;

                // After Show, the stored scale is applied once. A plain load instead resets the
                // alpha slider to fully opaque.
                if (isResize)
                {
                    ResizeBaseMap(mapScale);
                    isResize = false;
                }
                else
                {
                    AlphaSlider.value = 255;
                }
               
            

        }


        [Beebyte.Obfuscator.Skip]
        private void SelectFile() {
        }

        

		
	}
}
