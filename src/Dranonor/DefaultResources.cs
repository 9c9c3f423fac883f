/*
 * Loads and builds the shared textures, materials, prefabs and sprites the scene draws with, and
 * keeps them in static fields. It also registers the built-in floor, roof, ceiling and wall
 * textures as bundles in BundleLibrary. initialiseResources must run first: it fills the texture
 * fields and WallBodyMaterial that AddNewBundle and AddDefaultResourceToBundleLibrary read. It
 * also needs a scene object named Singleton to hold the wall and corner move icons.
 * AddDefaultResourceToBundleLibrary then adds one bundle per default ID, skipping any ID the
 * library already holds, and gives the wall edge bundle WallEdgeMaterial.
 */
using UnityEngine;
using System.Threading;

namespace Dranonor
{
    public class DefaultResources
    {
        /// <summary>
        /// AddDefaultResourceToBundleLibrary looks up these two IDs to decide whether the default
        /// wall and wall-edge bundles still need to be created.
        /// </summary>
        public static string DefaultWallBundleID = "81FDB96B43D441C5B3C650BFA2B76CD4";
        public static string DefaultWallEdgeBundleID = "EB9ECFA1101C4A0ABB770ED3A9865441";

        public static Material SeletedMatieral;
        public static Texture2D WallLoadingTexture;
        public static Material WallLoadingMaterial;
        public static Texture2D WallLightTexture;

        /// <summary>
        /// Each ID pairs with a title below and a texture loaded in initialiseResources, and each
        /// such triple becomes one bundle in AddDefaultResourceToBundleLibrary.
        /// </summary>
        public static string DefaultFloorID = "IQR8PZE2SGEV2H07WX3EJK22CA6ZS0YG";
        public static string DefaultOutsideFloorID = "TM9TZ0DVKETI9QILD2IXOOE0GPULC7SY";

        public static string DefaultRoofID = "3OZVGE55PV0MY48FPRG5BELXKHV26NU5";
        public static string DefaultCeilingID = "UPEUIZIK19VMBPP9TLZJ3J3ILWK8V5ZB";

        public static string DefaultHungCeilingID = "gp6bzvi1pz2fyn0yqenwd0mu2h2ddi3c";

        public static string DefaultFloorTitle = "FloorDefault";
        public static string DefaultOutsideFloorTitle = "OutsideFloor";

        public static string DefaultRoofTitle = "RoofDefault";
        public static string DefaultCeilingTitle = "CeilingDefault";

        public static string DefaultHungCeilingTitle = "HungCeilingDefault";

        public static Texture2D LoadingTexture;

        /// <summary>
        /// Unlike most fields, these two are loaded in AddDefaultResourceToBundleLibrary, and only
        /// when their bundle is absent from the library.
        /// </summary>
        public static Texture2D WallDefaultTexture;

        public static Texture2D WallEdgeTexture;

        public static Shader WallShader;

        public static Material WallBodyMaterial;
        public static Material WallEdgeMaterial;

        public static GameObject DoorOrWinDoubleIconPrefab;
        public static GameObject DoorOrWinSingleIconPrefab;

        public static GameObject WallCornerPrefab;

        public static Material FloorMaterial;
        public static Material FloorTransMaterial;
        public static Texture2D FloorTexture;
        public static Texture2D OutsideFloorTexture;

        public static Texture2D RoofTexture;
        public static Texture2D CeilingTexture;

        public static Texture2D HungCeilingTexture;

        public static Color BackgroundColor = Color.white;

        public static GameObject ArrowPrefab;
        public static GameObject AnchorPrefab;
        public static GameObject AxisPrefab;

        public static Texture2D RouteDefaultTex;
        public static Material RouteDefaultMat;
        public static Material PipeLineDefaultMat;

        public static GameObject Text3DPrefab;

        public static Material Text3DSelectedMat;

        public static GameObject WallTextPrefab;

        public static Texture2D LeakWaterLineTex;

        public static Material SkyboxMaterial;

        public static GameObject MoveWallIconObj;
        public static GameObject MoveCornerIconObj;
        public static GameObject WireSquareObj;

        public static Texture2D FlowTexture;

        public static Sprite[] MonitorIconSprites;

        public static void initialiseResources()
        {
            // The highlight colour has alpha 0.4, so through the transparent shader an object
            // drawn with it shows at 40 percent opacity.
            SeletedMatieral = new Material(Shader.Find("Transparent/Diffuse"));
            SeletedMatieral.color = new Color(0.18431373f, 0.66274509f, 1f, 0.4f);

            WallLoadingTexture = Resources.Load<Texture2D>("Textures/Wall_Loading");
            WallLoadingMaterial = new Material(Shader.Find("Diffuse"));
            WallLightTexture = Resources.Load<Texture2D>("Textures/Lighting");
            LoadingTexture = Resources.Load<Texture2D>("Textures/Loading");

            WallShader = Resources.Load("Shaders/NoLighting", typeof(Shader)) as Shader;
            Color WallColor = new Color(0.6f, 0.6f, 0.6f);

            // Template for every wall bundle: AddNewBundle copies it and swaps only the main
            // texture, so the light map and the 0.6 grey tint set here carry into each copy.
            WallBodyMaterial = new Material(WallShader);
            WallBodyMaterial.SetTexture("_MainTex", WallLoadingTexture);
            WallBodyMaterial.SetTexture("_LightMap", WallLightTexture);
            WallBodyMaterial.SetColor("_Color", WallColor);

            // No texture is set here; AddDefaultResourceToBundleLibrary assigns WallEdgeTexture to
            // this material when it wires up the wall edge bundle.
            WallEdgeMaterial = new Material(Shader.Find("Diffuse"));
            WallEdgeMaterial.SetColor("_Color", WallColor);


            DoorOrWinDoubleIconPrefab = Resources.Load<GameObject>("Prefabs/DoorIconDouble");
            DoorOrWinSingleIconPrefab = Resources.Load<GameObject>("Prefabs/DoorIconSingle");

            WallCornerPrefab = Resources.Load<GameObject>("Prefabs/WallCorner");


            ArrowPrefab = Resources.Load<GameObject>("Prefabs/Arrow");
            AnchorPrefab = Resources.Load<GameObject>("Prefabs/Anchor");


            RouteDefaultTex = Resources.Load<Texture2D>("Textures/RouteArrow/Arrow");
            RouteDefaultMat = new Material(Shader.Find("Transparent/Diffuse"));

            PipeLineDefaultMat = new Material(Shader.Find("Diffuse"));


            FloorMaterial = Resources.Load<Material>("Materials/FloorMat");
            // If the floor material asset is missing, a plain Standard material takes its place,
            // while a missing translucent one below is only logged and stays null.
            if (FloorMaterial == null)
            {
                FloorMaterial = new Material(Shader.Find("Standard"));
            }
            FloorTransMaterial = Resources.Load<Material>("Materials/FloorTransMat");
            if (FloorTransMaterial == null) Debug.LogError("无法找到 Materials/FloorTransMat， 会影响地板半透明");

            FloorTexture = Resources.Load<Texture2D>("Textures/FloorDefault");
            OutsideFloorTexture = Resources.Load<Texture2D>("Textures/OutsideFloor");

            RoofTexture = Resources.Load<Texture2D>("Textures/RoofDefault");
            CeilingTexture = Resources.Load<Texture2D>("Textures/CeilingDefault");

            HungCeilingTexture = Resources.Load<Texture2D>("Textures/HungCeilingDefault");

            Text3DPrefab = Resources.Load<GameObject>("Prefabs/Text3DPrefab");

            Text3DSelectedMat = new Material(Shader.Find("Transparent/Diffuse"));
            Text3DSelectedMat.SetColor("_Color", new Color(0.25f, 1f, 0.5f, 0.3f));

            WallTextPrefab = Resources.Load<GameObject>("Prefabs/WallText");

            LeakWaterLineTex = Resources.Load<Texture2D>("Textures/Water_diffsue_01");

            SkyboxMaterial = Resources.Load<Material>("Materials/uSkyBox_HorzionOffset");

            // Tag and rotation are set on the loaded prefab itself before cloning, so all four
            // Wall icon copies inherit them.
            MoveWallIconObj = Resources.Load("Prefabs/MoveWallArrow/TheWallArrow") as GameObject;
            MoveWallIconObj.tag = "MoveWallIcon";
            MoveWallIconObj.transform.rotation = Quaternion.identity;
            Wall.StartMoveIconObj = GameObject.Instantiate(MoveWallIconObj);
            Wall.EndMoveIconObj = GameObject.Instantiate(MoveWallIconObj);
            Wall.RightMoveIconObj = GameObject.Instantiate(MoveWallIconObj);
            Wall.LeftMoveIconObj = GameObject.Instantiate(MoveWallIconObj);

            Wall.StartMoveIconObj.name = "StartIcon";
            Wall.EndMoveIconObj.name = "EndIcon";
            Wall.LeftMoveIconObj.name = "LeftIcon";
            Wall.RightMoveIconObj.name = "RightIcon";

            Wall.StartMoveIconObj.SetActive(false);
            Wall.EndMoveIconObj.SetActive(false);
            Wall.RightMoveIconObj.SetActive(false);
            Wall.LeftMoveIconObj.SetActive(false);

            // Requires a scene object named Singleton; the icons are grouped under its child
            // MoveIcon, which is created on the first call and reused after.
            GameObject Singleton = GameObject.Find("Singleton");
            Transform MoveIconTransform = Singleton.transform.FindChild("MoveIcon");
            if (MoveIconTransform == null)
            {
                MoveIconTransform = new GameObject("MoveIcon").transform;
                MoveIconTransform.transform.parent = Singleton.transform;
            }

            Wall.StartMoveIconObj.transform.parent = MoveIconTransform;
            Wall.EndMoveIconObj.transform.parent = MoveIconTransform;
            Wall.LeftMoveIconObj.transform.parent = MoveIconTransform;
            Wall.RightMoveIconObj.transform.parent = MoveIconTransform;

            MoveCornerIconObj = Resources.Load("Prefabs/MoveCornerIcon/TheMoveArrow") as GameObject;
            // Deactivating the prefab before Instantiate makes the WallCorner clone start inactive
            // too.
            MoveCornerIconObj.SetActive(false);
            MoveCornerIconObj.tag = "MoveCornerIcon";
            MoveCornerIconObj.name = "CornerIcon";
            WallCorner.MoveIconObj = GameObject.Instantiate(MoveCornerIconObj);
            WallCorner.MoveIconObj.transform.parent = MoveIconTransform;

            WireSquareObj = Resources.Load("Prefabs/BorderLine/BorderLine") as GameObject;

            MonitorIconSprites = Resources.LoadAll<Sprite>("UGUI/Monitor/icon");

            FlowTexture = Resources.Load<Texture2D>("Textures/flare_2");

        }

        /// <summary>
        /// Registers with the jpg extension; every default bundle in
        /// AddDefaultResourceToBundleLibrary goes through this overload.
        /// </summary>
        private static BundleObj AddNewBundle(string id, string title, Texture2D tex)
        {
            return AddNewBundle(id, title, tex, "jpg");
        }

        /// <summary>
        /// Creates a texture bundle only for an ID not yet in BundleLibrary and returns it, or
        /// returns null for a duplicate so an existing entry is never replaced. Each new bundle
        /// gets a Standard material and a copy of WallBodyMaterial, both showing tex, so
        /// WallBodyMaterial must already exist.
        /// </summary>
        private static BundleObj AddNewBundle(string id, string title, Texture2D tex, string ext)
        {
            if (BundleLibrary.Instance.FindBundleObj(id) == null)
            {

                BundleObj obj = new BundleObj();
                obj.id = id;
                obj.type = BundleType.Texture;
                obj.texture = tex;
                obj.ready = true;

                Material mat = new Material(Shader.Find("Standard"));
                mat.mainTexture = tex;
                obj.wallMaterial = new Material(WallBodyMaterial);
                obj.wallMaterial.mainTexture = tex;

                obj.material = mat;
                obj.title = title;
                obj.version = "3";
                obj.ext = ext;

                BundleLibrary.Instance.AddBundleObj(obj);
                return obj;
            }
            return null;
        }

        /// <summary>
        /// The floor, roof and ceiling textures passed here come from initialiseResources. Calling
        /// this again adds no bundles, since every step skips IDs already present.
        /// </summary>
        public static void AddDefaultResourceToBundleLibrary()
        {
            AddNewBundle(DefaultFloorID, DefaultFloorTitle, FloorTexture);
            AddNewBundle(DefaultOutsideFloorID, DefaultOutsideFloorTitle, OutsideFloorTexture);

            AddNewBundle(DefaultRoofID, DefaultRoofTitle, RoofTexture);

            AddNewBundle(DefaultCeilingID, DefaultCeilingTitle, CeilingTexture);

            AddNewBundle(DefaultHungCeilingID, DefaultHungCeilingTitle, HungCeilingTexture);

            // Checking first means the wall texture is read from Resources only when its bundle
            // has to be created.
            if (BundleLibrary.Instance.FindBundleObj(DefaultWallBundleID)==null)
            {
                WallDefaultTexture = Resources.Load<Texture2D>("Textures/RoomWall");
                BundleObj obj = AddNewBundle(DefaultWallBundleID, Language.get("默认白墙"), WallDefaultTexture);
            }
            if (BundleLibrary.Instance.FindBundleObj(DefaultWallEdgeBundleID) == null)
            {
                WallEdgeTexture = Resources.Load<Texture2D>("Textures/WallEdge");
                AddNewBundle(DefaultWallEdgeBundleID, "WallEdge", WallEdgeTexture);
            }
            // Runs whether or not the edge bundle was just added. It replaces that bundle's
            // material with the shared WallEdgeMaterial, and the edge texture is then set on the
            // shared material, so every user of it shows that texture.
            BundleObj wallEdgeObj = BundleLibrary.Instance.FindBundleObj(DefaultWallEdgeBundleID);
            wallEdgeObj.material = WallEdgeMaterial;
            wallEdgeObj.material.mainTexture = WallEdgeTexture;
        }

        /// <summary>
        /// Registers a bare texture bundle with request and ready set, but with no materials, title
        /// or extension and no duplicate-ID check, unlike AddNewBundle.
        /// </summary>
        private static void AddTextureToBundleLibrary(string id, Texture2D tex)
        {
            BundleObj obj = new BundleObj();
            obj.id = id;
            obj.texture = tex;
            obj.type = BundleType.Texture;
            obj.request = true;
            obj.ready = true;
            BundleLibrary.Instance.AddBundleObj(obj);
        }
    }
}
