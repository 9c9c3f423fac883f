/*
 * Places an editable text label in the scene. Build instantiates a canvas prefab under this
 * object, points mTextMesh at its UI Text child, and applies the stored font size, text, color,
 * rotation and scale. A hidden cube child made in Awake is sized to the text's preferred size and
 * serves as selection highlight, optional background and pick target. An optional rectangular
 * border is a CurveLine child redrawn from the cube's scaled size. State arrives through the
 * factory, the property setters, GetParamInfo/SetParamInfo, a memento, or SaveJson/LoadJson; the
 * memento and JSON paths only store fields and clear mIsInited, so the next Build applies them and
 * the saved position.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    /// <summary>
    /// 文本
    /// </summary>
    public class Text3D : BaseObject 
    {
        /// <summary>
        /// Key names used by GetParamInfo and SetParamInfo; TAG also becomes the GameObject tag in
        /// Build and the memento type.
        /// </summary>
        public static string TAG = "Text3D";
        public static string FONTSIZE = "fontSize";
        public static string COLOR = "color";
        public static string TEXT = "text";
        public static string SUSPEND = "suspend";
        public static string ROTETAY = "rotateY";
        public static string ISVERTICAL = "isVertical";
        public static string SCALE = "scale";

        /// <summary>
        /// Defaults that the memento leaves out of its JSON when the values match (text, color,
        /// font size) and falls back to when those keys are absent.
        /// </summary>
        public static string DEFAULTTEXT = Language.get("请输入文字");
        public static Color DEFAULTCOLOR = Color.green;
        public static int DEFAULTFONTSIZE = 7;
        private Color mColor = DEFAULTCOLOR;
        private string mText = "请输入文字";
        private float rotateY = 0;
        private bool isVertical = false;
        private int mFontSize = 7;
        /// <summary>
        /// UI Text inside the instantiated prefab; null until Build runs, and UpdateText reads it
        /// without a check, so the Text setter, SetFontSize and SaveJson need Build first.
        /// </summary>
        private Text mTextMesh;
        private GameObject m3DTextObj;
        /// <summary>
        /// World position held for deferred placement; written by Restore and LoadJson and applied
        /// by Build only while mIsInited is false.
        /// </summary>
        private Vector3 mPos;
        /// <summary>
        /// Local height above the parent; SetPosition always overwrites the local y with this
        /// value.
        /// </summary>
        private float mSuspend = 2.9f;

        /// <summary>
        /// Setting moves the object at once by writing the value into local y and keeping x and z;
        /// Restore and LoadJson write mSuspend directly and skip this move.
        /// </summary>
        public float Suspend
        {
            get
            {
                return mSuspend;
            }
            set 
            {
                mSuspend = value;
                var tempVec = transform.localPosition;
                tempVec.y = mSuspend;
                transform.localPosition = tempVec;
            }
        }

        /// <summary>
        /// Only a changed string reaches the mesh; UpdateText then resizes the selection cube to
        /// the new preferred size and RefreshBorder redraws the border around it.
        /// </summary>
        public string Text
        {
            get => mText; set
            {
                if (!mText.Equals(value))
                {
                    mText = value;
                    mTextMesh.text = mText;
                    UpdateText();
                    RefreshBorder();
                }
            }
        }

        /// <summary>
        /// 文字是否垂直
        /// </summary>
        public bool IsVertical { get => isVertical; set => isVertical = value; }
        /// <summary>
        /// RotateY, IsVertical and Scale only store values; they affect the transform at the next
        /// Build.
        /// </summary>
        public float RotateY { get => rotateY; set => rotateY = value; }
        public Vector2 Scale { get => scale; set => scale = value; }

        /// <summary>
        /// True means the position is already applied; false makes the next Build place the object
        /// at mPos via SetPosition and then set this back to true.
        /// </summary>
        private bool mIsInited = true;
        private bool isShowBD = false;
        private Vector2 scale = new Vector2(1,1);

        /// <summary>
        /// Lower-case aliases over the border, background and color members; color goes through
        /// SetColor, so the mesh is updated too.
        /// </summary>
        public Color borderColor { get => BorderColor; set => BorderColor = value; }
        public float borderWidth { get => BorderWidth; set => BorderWidth = value; }
        public string borderTexID { get => BorderTexID; set => BorderTexID = value; }
        public Color backgroundColor { get => BackgroundColor; set => BackgroundColor = value; }
        public bool isShowBorder { get => isShowBD; set => isShowBD = value; }
        public bool isShowBackground { get => isShowBG; set => isShowBG = value; }
        public Color color { get => GetColor(); set => SetColor(value); }

        /// <summary>
        /// Gap added on every side between the text box and the border rectangle in RefreshBorder.
        /// </summary>
        private float bdMargin = 0.01f;

        private Color bdColor = Color.white;

        public Color BorderColor 
        { 
            get => bdColor; set => bdColor = value; 
        }
        private float bdWidth = 0.01f;
        public float BorderWidth
        {
            get => bdWidth; set => bdWidth = value;
        }
        /// <summary>
        /// Created by the first RefreshBorder that runs while the border is shown, and destroyed in
        /// Clear.
        /// </summary>
        private CurveLine borderLine;
        private string bdTexID;
        public string BorderTexID { get => bdTexID; set => bdTexID = value; }
        /// <summary>
        /// Default background tint, semi-transparent with alpha 0.3; RefreshBackground applies it
        /// to the selection cube's material.
        /// </summary>
        private Color bgColor = new Color(0.25f, 1, 0.5f, 0.3f);

        public Color BackgroundColor { get => bgColor; set => bgColor = value; }


        public Text3D()
        {

        }

        public static Text3D Create(string id, BaseObject parent)
        {
            return Create(id, Vector3.zero, parent);
        }

        public static Text3D Create(string id, Vector3 pos, BaseObject parent)
        {
            return Create(id, pos, DEFAULTTEXT, DEFAULTCOLOR, DEFAULTFONTSIZE, parent);
        }

        /// <summary>
        /// Build must come before the Text assignment, because the Text setter writes to mTextMesh,
        /// which Build sets; SetFontSize then resizes the cube and border for the final size.
        /// </summary>
        public static Text3D Create(string id, Vector3 pos, string textStr, Color color, int fontSize, BaseObject parent)
        {
            Text3D text = ObjectManager.Instance.CreateObject<Text3D>(id, parent);
            text.Build();
            text.SetPosition(pos);
            text.Text = textStr;
            text.SetColor(color);
            text.SetFontSize(fontSize);
            text.ID = id;
            return text;
        }

        public override string Cls
        {
            get { return "Text3D"; }
        }

        public override int ClsID
        {
            get { return (int)EditorObjectSelectManager.EditorObjectType.TEXT; }
        }

        public override string TagString
        {
            get { return "Text3D"; }
        }

        /// <summary>
        /// The cube made in Awake is used both as the selection highlight and as the background, so
        /// both features share its renderer's enabled state.
        /// </summary>
        GameObject mSelectCube;
        Renderer mSelectCubeRender;

        public override IMemento CreateMemento()
        {
            Text3DMemento mMento = new Text3DMemento(this);
            return mMento;
        }

        /// <summary>
        /// Expects a Text3DMemento; any other IMemento makes the as-cast null and the Restore call
        /// throws.
        /// </summary>
        public override void RestoreMemento(IMemento mem)
        {
            Text3DMemento mMento = mem as Text3DMemento;
            mMento.Restore(this);
        }


        // Use this for initialization
        void Awake()
        {
            if (mSelectCube == null)
            {
                // A primitive cube with its material replaced, hidden until the label is selected
                // or a background is shown; as a child it moves and scales with the label.
                mSelectCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
                mSelectCube.name = "selectCube";
                mSelectCubeRender = mSelectCube.GetComponent<Renderer>();
                mSelectCubeRender.material = DefaultResources.Text3DSelectedMat;
                mSelectCube.transform.parent = this.transform;
                mSelectCubeRender.enabled = false;
            }
        }

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        protected override void NotifyParentChanged()
        {
            // Assumes the new parent is a FloorPlan. The label registers in its text3DList and its
            // transform is moved under text3DRoot rather than under the parent's own transform.
            FloorPlan f = this.ParentObject as FloorPlan;
            f.text3DList.Add(this);
            transform.parent = f.text3DRoot;
        }

        private void UpdateText()
        {
            // Adds a BoxCollider to the text once, then sizes the cube to the text's preferred
            // width and height with a fixed 0.1 depth; a preferred size of 40 by 10 gives a cube
            // scale of (40, 10, 0.1) before this object's 0.2 scale.
            BoxCollider col = mTextMesh.GetComponent<BoxCollider>();
            if (col == null)
            {
                col = mTextMesh.gameObject.AddComponent<BoxCollider>();
            }
            mSelectCube.transform.localScale = new Vector3(mTextMesh.preferredWidth, mTextMesh.preferredHeight, 0.1f);
            // Recenters the prefab on this object, since Build parented it while keeping its world
            // position.
            m3DTextObj.transform.localPosition = new Vector3(0, 0, 0);
        }

        public override void SetPickEnabled(bool bEnable)
        {
            base.SetPickEnabled(bEnable);
            // Layer 2 is Unity's built-in Ignore Raycast layer, so raycasts skip the cube of a
            // label that can't be picked; layer 0 is Default.
            if (isPickEnabled)
            {
                mSelectCube.layer = 0;
            }
            else
            {
                mSelectCube.layer = 2;
            }
        }

        public Dictionary<string, object> GetParamInfo()
        {
            // Color is read from the mesh, so Build must have run; scale is packed as an "x,y"
            // string, which SetParamInfo splits back.
            Dictionary<string, object> info = new Dictionary<string, object>();
            info.Add(FONTSIZE, mFontSize);
            info.Add(COLOR, mTextMesh.color);
            info.Add(TEXT, mText);
            info.Add(SUSPEND, mSuspend);
            info.Add(ROTETAY, rotateY);
            info.Add(ISVERTICAL, IsVertical);
            info.Add(SCALE, $"{scale.x},{scale.y}");
            return info;
        }

        public void SetParamInfo(Dictionary<string, object> info)
        {
            // Keys are handled in the dictionary's enumeration order. Font size, color and text
            // are cast directly and must have exactly those types, while the other values are
            // parsed from ToString. IsVertical, RotateY and Scale are only stored until the next
            // Build.
            foreach (string infoKey in info.Keys)
            {
                if (infoKey.Equals(FONTSIZE))
                {
                    SetFontSize((int)info[infoKey]);
                }
                else if (infoKey.Equals(COLOR))
                {
                    SetColor((Color)info[infoKey]);
                }
                else if (infoKey.Equals(TEXT))
                {
                    this.Text = (string)info[infoKey];
                }
                else if (infoKey.Equals(SUSPEND))
                {
                    this.Suspend = float.Parse(info[infoKey].ToString());
                }
                else if (infoKey.Equals(ISVERTICAL))
                {
                    this.IsVertical =bool.Parse(info[infoKey].ToString());
                }
                else if (infoKey.Equals(ROTETAY))
                {
                    this.RotateY = float.Parse(info[infoKey].ToString());
                }
                else if (infoKey.Equals(SCALE))
                {
                    // For "1.5,2" this yields Scale (1.5, 2); a string without a comma throws when
                    // v[1] is read.
                    var v = info[infoKey].ToString().Split(',');
                    this.Scale = new Vector2(float.Parse(v[0]), float.Parse(v[1]));
                }
            }
        }

        public void SetColor(Color color)
        {
            // The color is kept even before Build, and Build copies mColor into the mesh.
            mColor = color;
            if (mTextMesh != null)
            {
                mTextMesh.color = color;
            }
        }

        public Color GetColor()
        {
            return mColor;
        }

        public void SetFontSize(int size)
        {
            // Clamps the size to 1..90 before storing it and resizing, so 120 becomes 90 and 0
            // becomes 1.
            if (size > 90) 
            {
                size = 90;
            }
            if (size < 1)
            {
                size = 1;
            }
            mFontSize = size;
            if (mTextMesh != null)
            {
                mTextMesh.fontSize = size;
            }
            UpdateText();
            RefreshBorder();
        }

        public int GetFontSize()
        {
            return mFontSize;
        }

        public Vector3 GetSize()
        {
            // Multiplies the cube's local scale by this object's local scale on each axis; a cube
            // at (40, 10, 0.1) under Build's 0.2 scale gives (8, 2, 0.02).
            var orign = mSelectCube.transform.localScale;
            var scale = this.transform.localScale;
            return new Vector3(orign.x * scale.x, orign.y * scale.y, orign.z * scale.z);
        }

        /// <summary>
        /// Snapshot of a label's stored state, used by CreateMemento, RestoreMemento and its own
        /// JSON form; it holds the parent by ID, so Restore looks the parent up again.
        /// </summary>
        public class Text3DMemento : IMemento
        {
            private int mFontSize;
            private Color mColor;
            private string mTextContent;
            private float mSuspend;
            private string mID;
            private string mParentID;
            private Vector3 mPos;
            private bool isVertical;
            private float rotateY;
            private Vector2 scale;

            public Text3DMemento() { }
            /// <summary>
            /// Captures the world position and reads parentObject.ID, so the label must already
            /// have a parent.
            /// </summary>
            public Text3DMemento(Text3D m)
            {
                mID = m.ID;
                mFontSize = m.mFontSize;
                mColor = m.mColor;
                mTextContent = m.Text;
                mSuspend = m.Suspend;
                mParentID = m.parentObject.ID;
                mPos = m.GetPosition();
                isVertical = m.IsVertical;
                rotateY = m.RotateY;
                scale = m.Scale;
            }

            public void Restore(Text3D m)
            {
                // Writes fields directly without touching the mesh or transform, then clears
                // mIsInited, so the next Build refreshes the visuals and moves the label to the
                // saved position.
                m.ID = this.mID;
                m.mFontSize = this.mFontSize;
                m.mColor = this.mColor;
                m.mSuspend = this.mSuspend;
                m.mText = this.mTextContent;
                // The parent is resolved by ID through ObjectManager, so it must already exist
                // when Restore runs.
                var p = ObjectManager.Instance.FindObject<BaseObject>(mParentID);
                m.ParentObject = p;
                m.mPos = this.mPos;
                m.mIsInited = false;
                m.IsVertical = this.isVertical;
                m.RotateY = this.rotateY;
                m.Scale = this.scale;
            }

            public string GetID()
            {
                return mID;
            }

            public string GetParentID()
            {
                return mParentID;
            }

            public string MementoType()
            {
                return TAG;
            }

            public void SerializeToJson(JsonWriter jsonWriter)
            {
                // Text, font size and color are written only when they differ from the defaults;
                // every other field is always written, with position and scale as strings through
                // StringConverter.
                jsonWriter.WritePropertyName("type");
                jsonWriter.Write((int)EditorObjectSelectManager.EditorObjectType.TEXT);

                jsonWriter.WritePropertyName("id");
                jsonWriter.Write(mID);

                jsonWriter.WritePropertyName("pID");
                jsonWriter.Write(mParentID);

                if (!mTextContent.Equals(DEFAULTTEXT))
                {
                    jsonWriter.WritePropertyName("cont");
                    jsonWriter.Write(mTextContent);
                }

                jsonWriter.WritePropertyName("pos");
                jsonWriter.Write(StringConverter.ToString(mPos));

                jsonWriter.WritePropertyName("susp");
                jsonWriter.Write((double)mSuspend);

                jsonWriter.WritePropertyName("rotY");
                jsonWriter.Write((double)rotateY);

                jsonWriter.WritePropertyName("isVert");
                jsonWriter.Write(isVertical);

                jsonWriter.WritePropertyName("scl");
                jsonWriter.Write(StringConverter.ToString(scale));

                if (mFontSize != DEFAULTFONTSIZE)
                {
                    jsonWriter.WritePropertyName("fontSize");
                    jsonWriter.Write(mFontSize);
                }

                if (!mColor.Equals(DEFAULTCOLOR))
                {
                    jsonWriter.WritePropertyName("col");
                    jsonWriter.Write(StringConverter.ToString(mColor));
                }
            }

            public void DeseriallizeFromJson(JsonData jsonData)
            {
                // Defaults are set first, so an omitted optional key falls back to them; id, pID,
                // pos and susp are required. rotateY and isVertical are not reset here, so they
                // keep their prior values, which are 0 and false on a new memento.
                mFontSize = DEFAULTFONTSIZE;
                mColor = DEFAULTCOLOR;
                mTextContent = DEFAULTTEXT;
                scale = Vector2.one;

                mID = jsonData["id"].ToString();
                mParentID = jsonData["pID"].ToString();
                mPos = StringConverter.ParseVector3(jsonData["pos"].ToString());
                mSuspend = float.Parse(jsonData["susp"].ToString());

                if (jsonData.ContainsKey("fontSize"))
                {
                    mFontSize = int.Parse(jsonData["fontSize"].ToString());
                }
                if (jsonData.ContainsKey("cont"))
                {
                    mTextContent = jsonData["cont"].ToString();
                }
                if (jsonData.ContainsKey("col"))
                {
                    mColor = StringConverter.ParseColor(jsonData["col"].ToString());
                }
                if (jsonData.ContainsKey("rotY"))
                {
                    rotateY = float.Parse(jsonData["rotY"].ToString());
                }
                if (jsonData.ContainsKey("isVert"))
                {
                    isVertical = bool.Parse(jsonData["isVert"].ToString());
                }
                if (jsonData.ContainsKey("scl"))
                {
                    scale = StringConverter.ParseVector2(jsonData["scl"].ToString());
                }
            }
        }

        public override BaseObject Clone(string cloneId, BaseObject parentObj)
        {
            // Copies only the stored fields and the local position; border and background settings
            // are not copied, and the clone's mesh is not built here.
            Text3D clone = ObjectManager.Instance.CreateObject<Text3D>(cloneId, parentObj);
            clone.name = "(clone)" + TagString;

            clone.transform.localPosition = this.transform.localPosition;

            clone.mFontSize = this.mFontSize;
            clone.mColor = this.mColor;
            clone.mSuspend = this.mSuspend;
            clone.mText = this.mText;
            clone.isVertical = this.isVertical;
            clone.rotateY = this.rotateY;
            clone.scale = this.scale;

            return clone;
        }


        public override void OnSelect()
        {
            // Shows the cube as a highlight before the base selection handling runs.
            mSelectCubeRender.enabled = true;
            base.OnSelect();
            selected = true;
        }

        public override void OnDeselect()
        {
            // Leaves the cube visible while it also serves as the background.
            if (!isShowBG)
            { mSelectCubeRender.enabled = false; }
            base.OnDeselect();
            selected = false;
        }


        public override void Clear()
        {
            // Destroys the border line if one exists, then reverses NotifyParentChanged by leaving
            // the FloorPlan's list and detaching the transform; assumes the parent is still a
            // FloorPlan.
            base.Clear();
            if(borderLine!=null)
            {
                ObjectManager.Instance.DestroyObject(borderLine);
            }
            FloorPlan f = this.parentObject as FloorPlan;
            f.text3DList.Remove(this);
            transform.parent = null;
        }

        public void OnDataChange(Dictionary<string, object> data)
        {

            // The literal "color" matches COLOR, and its value must be a Color; the font size is
            // parsed from text and then clamped by SetFontSize.
            if (data.ContainsKey("color"))
            {
                Color c = (Color)data[COLOR];
                SetColor(c);
            }
            if (data.ContainsKey(FONTSIZE))
            {
                int fontSize = int.Parse(data[FONTSIZE].ToString());
                SetFontSize(fontSize);
            }
        }

        public override void Build()
        {
            // The prefab is instantiated only on the first call; later calls reuse it and reapply
            // every stored field.
            if (m3DTextObj == null)
            {
                m3DTextObj = Instantiate(DefaultResources.Text3DPrefab);
            }
            mTextMesh = m3DTextObj.transform.GetChild(0).GetComponent<Text>();
            var canvas = m3DTextObj.GetComponent<Canvas>();

            // Keeps the canvas's world pose when parenting; UpdateText then zeroes its local
            // position.
            canvas.transform.SetParent(this.gameObject.transform, true);
            canvas.worldCamera = Camera.main;
            mTextMesh.fontSize = mFontSize;
            mTextMesh.text = mText;
            mTextMesh.alignment = TextAnchor.MiddleCenter;
            // Rotation is rebuilt from identity on each call, so repeated Builds don't add up.
            // Flat text is tipped 90 degrees about x and then turned by -rotateY about its own z
            // axis; vertical text only turns by rotateY about y.
            gameObject.transform.localRotation = Quaternion.identity;
            if (!isVertical)
            {
                gameObject.transform.Rotate(Vector3.right, 90);
                gameObject.transform.Rotate(Vector3.forward, -rotateY);
            }
            else
            {
                gameObject.transform.Rotate(Vector3.up, rotateY);
            }
            gameObject.tag = TAG;
            UpdateText();
            // Base scale of 0.2 on x and y multiplied by Scale, with z fixed at 0.2; Scale (2, 1)
            // gives (0.4, 0.2, 0.2).
            gameObject.transform.localScale = new Vector3(0.2f * scale.x, 0.2f * scale.y, 0.2f);
            mTextMesh.color = mColor;

            if (!mIsInited)
            {
                SetPosition(mPos);
                mIsInited = true;
            }

            // The border is refreshed after scaling, because RefreshBorder measures the scaled
            // cube.
            RefreshBorder();
            
            RefreshBackground();

            BuildAfterCallback();
        }

        public void build()
        {
            Build();
        }

        /// <summary>
        /// Background visibility; it also stops OnDeselect from hiding the cube.
        /// </summary>
        bool isShowBG = false;
        protected void RefreshBackground()
        {
            mSelectCubeRender.enabled = isShowBG;
            // Renderer.material returns this renderer's own material instance, so the tint does
            // not change the shared Text3DSelectedMat.
            var m = mSelectCubeRender.material;
            
            m.color = bgColor;
        }

        protected void RefreshBorder()
        {
            // Returns at once while the border is hidden, so turning isShowBorder on shows a
            // border only at the next Build, text change or font size change.
            if (!isShowBD)
            {
                return;
            }
            if (borderLine == null)
            {
                // The line is a non-pickable child whose ID is this id plus "_1"; its rotation of
                // about -90 degrees around x is set only once, when it is created.
                borderLine = ObjectManager.Instance.CreateObject<CurveLine>(this.id + "_1", this);
                borderLine.clRenderer.type = CurveLineRenderer.LineType.Default;
                borderLine.SetPickEnabled(false);
                borderLine.transform.localRotation = new Quaternion(-0.7f, 0, 0, 0.7f);
            }

            // Five points trace a closed rectangle in the world x-z plane around the label's world
            // position, each side pushed out by bdMargin; a size of (8, 2) at the origin puts
            // corners at x ±4.01 and z ±1.01, and the fifth point repeats the first.
            var v = GetSize();
            var pos = transform.position;
            borderLine.Vertices.Clear();
            borderLine.AddPoint(new Vector3(v.x / 2 + bdMargin, 0, v.y / 2 + bdMargin) + pos);
            borderLine.AddPoint(new Vector3(-v.x / 2 - bdMargin, 0, v.y / 2 + bdMargin) + pos);
            borderLine.AddPoint(new Vector3(-v.x / 2 - bdMargin, 0, -v.y / 2 - bdMargin) + pos);
            borderLine.AddPoint(new Vector3(v.x / 2 + bdMargin, 0, -v.y / 2 - bdMargin) + pos);
            borderLine.AddPoint(new Vector3(v.x / 2 + bdMargin, 0, v.y / 2 + bdMargin) + pos);

            borderLine.Width = BorderWidth;
            // An empty texture ID leaves the line's current texture unchanged.
            if (!string.IsNullOrEmpty(BorderTexID))
            {
                borderLine.TextureBundleID = BorderTexID;
            }
            borderLine.Color = BorderColor;
            borderLine.Build();
        }

        public void SetPosition(Vector3 pos)
        {
            // Places the object at a world position, then forces the local height to Suspend;
            // under a parent with identity transform, (3, 0, 5) becomes local (3, 2.9, 5) at the
            // default height.
            this.gameObject.transform.position = pos;
            var p = this.gameObject.transform.localPosition;
            p.y = this.Suspend;
            this.gameObject.transform.localPosition = p;
        }

        public Vector3 GetPosition()
        {
            return this.gameObject.transform.position;
        }

        public override void Show(bool bShow)
        {
            base.Show(bShow);
            gameObject.SetActive(bShow);
        }

        public override void SaveJson(JsonWriter jsonWriter)
        {
            // Uses key names and formats that differ from the memento's: font size and suspension
            // as strings, color as four space-separated floats. Color and text are read from the
            // mesh, so Build must have run.
            base.SaveJson(jsonWriter);
            jsonWriter.WritePropertyName("pos");
            jsonWriter.Write(StringConverter.ToString(this.transform.position));

            jsonWriter.WritePropertyName("rotY");
            jsonWriter.Write((double)this.RotateY);

            jsonWriter.WritePropertyName("isVert");
            jsonWriter.Write((bool)this.IsVertical);

            jsonWriter.WritePropertyName("font");
            jsonWriter.Write(this.mFontSize.ToString());

            jsonWriter.WritePropertyName("sus");
            jsonWriter.Write(this.Suspend.ToString());

            jsonWriter.WritePropertyName("col");
            var color = this.mTextMesh.color;
            jsonWriter.Write(color.r + " " + color.g + " " + color.b + " " + color.a);

            jsonWriter.WritePropertyName("text");
            jsonWriter.Write(this.mTextMesh.text.ToString());

            jsonWriter.WritePropertyName("scl");
            jsonWriter.Write(StringConverter.ToString(scale));
        }

        public override void LoadJson(JsonData jsonData)
        {
            // Only stores fields and clears mIsInited, so the label takes these values at the next
            // Build; keys not listed are ignored.
            base.LoadJson(jsonData);
            this.mIsInited = false;
            foreach (var item in jsonData.Inst_Object)
            {
                string key = item.Key.ToString();
                if (key.Equals("ID"))
                {
                    // The ID key renames the GameObject and leaves the ID property as it is.
                    gameObject.name = item.Value.ToString();
                }
                else if (key.Equals("font"))
                {
                    this.mFontSize = int.Parse(item.Value.ToString());
                }
                else if (key.Equals("col"))
                {
                    // Expects "r g b a" as SaveJson writes it; "0 1 0 1" gives opaque green.
                    var colorArray = item.Value.ToString().Split(' ');
                    Color color = new Color(float.Parse(colorArray[0]), float.Parse(colorArray[1]), float.Parse(colorArray[2]), float.Parse(colorArray[3]));
                    this.mColor = color;
                }
                else if (key.Equals("pos"))
                {
                    this.mPos = StringConverter.ParseVector3(item.Value.ToString());
                }
                else if (key.Equals("text"))
                {
                    this.mText = item.Value.ToString();
                }
                else if (key.Equals("sus"))
                {
                    this.mSuspend = float.Parse(item.Value.ToString());
                }
                else if (key.Equals("isVert"))
                {
                    this.IsVertical = bool.Parse(item.Value.ToString());
                }
                else if (key.Equals("rotY"))
                {
                    this.RotateY = float.Parse(item.Value.ToString());
                }
                else if (key.Equals("scl"))
                {
                    var scale = StringConverter.ParseVector2(item.Value.ToString());
                    this.Scale = scale;
                }
            }
        }
    }
}
