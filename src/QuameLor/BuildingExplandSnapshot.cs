/*
 * Registers three snapshot modules with SnapshotManager at Start. If no manager exists yet, it
 * first creates the manager and a SnapshotAnimTools object under the "Singleton" object.
 * LevelManager and this component are registered by method names and the orbit camera by
 * delegates, with integer arguments 0, 10 and 70. The Building methods forward snapshot, recover
 * and readiness checks to the current Building, but only while LevelManager's current level is a
 * BuildingLevel.
 */
using Dranonor;
using LitJson;
using UnityEngine;

namespace QuameLor
{
    // 快照添加相关
    public class BuildingExplandSnapshot : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {
            // 快照管理的添加
            if (SnapshotManager.Instance == null)
            {
                // GameObject.Find returns null when no active object has this name, so the
                // parenting below needs "Singleton" to exist.
                GameObject singleton = GameObject.Find("Singleton");
                GameObject goSnapshotManager = new GameObject("SnapshotManager");
                goSnapshotManager.transform.parent = singleton.transform;
                // The returned component references are not used afterwards; later steps go
                // through SnapshotManager.Instance.
                SnapshotManager scriptSnapshotManager = goSnapshotManager.AddComponent<SnapshotManager>();

                GameObject goSnapshotAnimTools = new GameObject("SnapshotAnimTools");
                goSnapshotAnimTools.transform.parent = singleton.transform;
                SnapshotAnimTools scriptSnapshotAnimTools = goSnapshotAnimTools.AddComponent<SnapshotAnimTools>();
            }

            // LevelManager类包含的方法作为SnapshotBase类实例变量属性的赋值
            if (SnapshotManager.Instance.GetSnapshotModule("LevelManager") == null)
            {
                // The GetSnapshotModule null check keeps a repeated Start, such as one from a
                // second instance of this component, from registering the same name twice.
                SnapshotModuleInput input = new SnapshotModuleInput(
                    LevelManager.Instance, "Snapshot", "Recover", "IsRecoverOk", "RecoverClear", null);
                SnapshotManager.Instance.RegSnapshotModule("LevelManager", input, 0);
            }

            // 包含的方法作为SnapshotBase类实例变量属性的赋值
            if (SnapshotManager.Instance.GetSnapshotModule("BuildingExpand") == null)
            {
                // The four strings name this component's own methods below, with null passed as
                // the last argument.
                SnapshotModuleInput input = new SnapshotModuleInput(
                    this, "BuildingSnapshot", "BuildingRecover",
                    "BuildingIsRecoverOk", "BuildingRecoverClear", null);
                SnapshotManager.Instance.RegSnapshotModule("BuildingExpand", input, 10);
            }

           if (SnapshotManager.Instance.GetSnapshotModule("OrbitCamera") == null)
            {
                // The orbit camera's methods are passed as delegates, with null for the last two
                // arguments.
                SnapshotDelegateInput input = new SnapshotDelegateInput(
                    OrbitCamera.Instance.Snapshot,
                    OrbitCamera.Instance.Recover,
                    OrbitCamera.Instance.IsRecoverOk,
                    null, null);
                SnapshotManager.Instance.RegSnapshotModule("OrbitCamera", input, 70);
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        public JsonData BuildingSnapshot()
        {
            // Outside a building level there is nothing to capture, and the method returns null.
            if (LevelManager.Instance.CurObjLevel is BuildingLevel)
            {
                Building building = LevelManager.Instance.CurBaseObj as Building;
                return building.Snapshot();
            }
            return null;
        }

        public void BuildingRecover(JsonData data)
        {
            // Recovery data is ignored unless the current level is a BuildingLevel.
            if (LevelManager.Instance.CurObjLevel is BuildingLevel)
            {
                Building building = LevelManager.Instance.CurBaseObj as Building;
                building.Recover(data);
            }
        }

        public bool BuildingIsRecoverOk()
        {
            if (LevelManager.Instance.CurObjLevel is BuildingLevel)
            {
                Building building = LevelManager.Instance.CurBaseObj as Building;
                return building.IsRecoverOk();
            }

            // Returns true outside a building level, so the readiness check does not stay false
            // when there is no building to wait on.
            return true;
        }

        /// <summary>
        /// Left empty, so this module does nothing when asked to clear.
        /// </summary>
        public void BuildingRecoverClear(JsonData data)
        {
        }
    }
}
