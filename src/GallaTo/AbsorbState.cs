/*
 * Lets the user move an object so that one of its vertices lands on a vertex of another object.
 * While V is held, PickObject casts a mouse ray, takes the hit triangle's vertex nearest the hit
 * and records the top-level object that owns it. A left press freezes that pick as the source and
 * hides the source's colliders from raycasts; while dragging, the source moves so its vertex sits
 * on the newly picked one. Releasing V pushes an undoable move, and once neither a drag nor V is
 * active the state changes to "SelectState".
 */
using System.Collections.Generic;
using UnityEngine;

namespace GallaTo
{
    public class AbsorbState : MonoBehaviour
    {
        /// <summary>
        /// MeshColliders added by PickObject to meshes that had none; kept so they can be destroyed
        /// on enable and disable, leaving colliders the scene already had in place.
        /// </summary>
        private List<MeshCollider> mcList = new List<MeshCollider>();
        /// <summary>
        /// Each collider under the dragged source mapped to its layer at the moment of the press;
        /// written back on release.
        /// </summary>
        private Dictionary<Collider, int> layerDict = new Dictionary<Collider, int>();


        //pick info
        private bool isDarg;
        /// <summary>
        /// The src fields hold the vertex frozen at the press, and the pick fields hold the latest
        /// FindPickPoint result. An offset is the vertex's world position minus its root's
        /// position, so root position plus offset finds the vertex again after the root moves.
        /// </summary>
        private Vector3 srcPos;
        private Vector3 srcOffset;
        private Transform srcTrans;
        private Vector3 pickPos;
        private Vector3 pickOffset;
        private Transform pickTrans;
        /// <summary>
        /// True from OnEnable until V is released; together with isDarg it decides when Update
        /// leaves the state.
        /// </summary>
        private bool bUpdate;
        private Texture2D srcIcon;
        private Texture2D destIcon;
        /// <summary>
        /// Position of rawObj when it was taken; its current position minus this becomes the offset
        /// of the move command.
        /// </summary>
        private Vector3 rawPos;

        private Dranonor.BaseObject rawObj;

        // Use this for initialization
        void Start()
        {
            // srcIcon marks the source vertex, or the hover pick when no source is held; destIcon
            // marks the target while dragging.
            srcIcon = Resources.Load<Texture2D>("Cursors/aim");
            destIcon = Resources.Load<Texture2D>("Cursors/aim1");
        }

        void OnEnable()
        {
            for (int i = 0; i < mcList.Count; i++)
            {
                Destroy(mcList[i]);
            }
            mcList.Clear();
            // Left-button camera input is switched off for the life of the state and switched back
            // on in OnDisable.
            Dranonor.OrbitCamera.Instance.enableLBInput = false;
            bUpdate = true;
            rawObj = null;
        }

        void OnDisable()
        {
            for (int i = 0; i < mcList.Count; i++)
            {
                Destroy(mcList[i]);
            }
            mcList.Clear();
            Dranonor.OrbitCamera.Instance.enableLBInput = true;
        }

        // Update is called once per frame
        void Update()
        {
            // Releasing V ends the session: the pending displacement becomes one CmdMovePositon.
            // For example, taken at (0,0,0) and now at (2,0,1), the command gets (2,0,1).
            if (Input.GetKeyUp(KeyCode.V))
            {
                bUpdate = false;
                if (rawObj != null)
                {
                    Dranonor.CommandManager.Instance.Push(new Dranonor.CmdMovePositon(rawObj, rawObj.transform.position - rawPos));
                    rawObj = null;
                }
            }
            if (Input.GetKey(KeyCode.V))
            {
                PickObject();
            }
            // A drag starts only from an existing pick and only if no source is already held.
            if (Input.GetMouseButtonDown(0) && pickTrans != null && srcTrans == null)
            {
                srcTrans = pickTrans;
                srcPos = pickPos;
                srcOffset = pickOffset;
                // An earlier object that was moved but not yet committed gets its own command
                // before rawObj is replaced.
                if (rawObj != null)
                {
                    Dranonor.CommandManager.Instance.Push(new Dranonor.CmdMovePositon(rawObj, rawObj.transform.position - rawPos));
                }
                rawObj = srcTrans.GetComponent<Dranonor.BaseObject>();
                rawPos = rawObj.transform.position;
                // Layers are recorded before all are moved to "Ignore Raycast", so later picks
                // pass through the source and can only land on a target.
                layerDict.Clear();
                Collider[] cols = srcTrans.GetComponentsInChildren<Collider>();
                for (int i = 0; i < cols.Length; i++)
                {
                    layerDict.Add(cols[i], cols[i].gameObject.layer);
                }
                for (int i = 0; i < cols.Length; i++)
                {
                    cols[i].gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
                }
                isDarg = true;
                // Cleared so the source does not move until a fresh pick arrives; picks only
                // arrive while V is held.
                pickTrans = null;
            }
            if (Input.GetMouseButtonUp(0))
            {
                if (srcTrans != null)
                {
                    foreach (KeyValuePair<Collider, int> kvp in layerDict)
                    {
                        kvp.Key.gameObject.layer = kvp.Value;
                    }
                    srcTrans = null;
                }
                pickTrans = null;
                isDarg = false;
            }
            // Places the root so the source vertex meets the pick: with srcOffset (1,0,0) and
            // pickPos (5,0,2), the root goes to (4,0,2).
            if (isDarg && pickTrans)
            {
                Vector3 newPos = pickPos - srcOffset;
                srcTrans.transform.position = newPos;
            }
            if (!isDarg && !bUpdate)
            {
                Dranonor.StateManager.Instance.ChangeState("SelectState");
            }
        }

        /// <summary>
        /// Keeps the nearest of all ray hits. A MeshCollider hit gives the vertex directly.
        /// Otherwise a MeshCollider is added to every MeshFilter under the hit that lacks one, and
        /// PickTriangle casts again.
        /// </summary>
        public void PickObject()
        {
            pickTrans = null;
            pickPos = Vector3.zero;
            pickOffset = Vector3.zero;
            int hitIdx = -1;
            // Hits 100000 units or farther away are never chosen.
            float hitDist = 100000.0f;
            Ray pickRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit[] hitArray = Physics.RaycastAll(pickRay);
            for (int i = 0; i < hitArray.Length; ++i)
            {
                if (hitArray[i].distance < hitDist)
                {
                    hitIdx = i;
                    hitDist = hitArray[i].distance;
                }
            }
            if (hitIdx != -1)
            {
                RaycastHit hit = hitArray[hitIdx];
                if (hit.collider is MeshCollider)
                {
                    FindPickPoint(hit);
                }
                else
                {
                    Transform trans = hitArray[hitIdx].transform;
                    MeshFilter[] mfArray = trans.gameObject.GetComponentsInChildren<MeshFilter>();
                    for (int i = 0; i < mfArray.Length; i++)
                    {
                        // 判断顶点组合物体是否有MeshCollider
                        MeshCollider mc = mfArray[i].gameObject.GetComponent<MeshCollider>();
                        if (mc == null)
                        {
                            // 如果没有，创建MeshCollider对象
                            mc = mfArray[i].gameObject.AddComponent<MeshCollider>();
                            mcList.Add(mc);
                        }
                    }
                    // 计算第二轮射线
                    PickTriangle();
                }
            }
        }

        // 三角面
        private void PickTriangle()
        {
            // The second cast only considers MeshCollider hits and keeps the nearest of them.
            int hitIdx = -1;
            float hitDist = 100000.0f;
            Ray pickRay = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit[] hitArray = Physics.RaycastAll(pickRay);
            for (int i = 0; i < hitArray.Length; ++i)
            {
                if (hitArray[i].distance < hitDist && hitArray[i].collider is MeshCollider)
                {
                    hitIdx = i;
                    hitDist = hitArray[i].distance;
                }
            }
            if (hitIdx != -1)
            {
                FindPickPoint(hitArray[hitIdx]);
            }
        }

        /// <summary>
        /// Reads the hit triangle's three indices at triangleIndex*3 to +2, turns the vertices into
        /// world space and keeps the one nearest hit.point by squared distance. The comparisons are
        /// strict, so ties keep p0: with squared distances 4, 4 and 9, neither p0 nor p1 is
        /// strictly smallest, and p0 stays.
        /// </summary>
        public void FindPickPoint(RaycastHit hit)
        {
            if (hit.collider is MeshCollider)
            {
                MeshCollider mc = hit.collider as MeshCollider;
                if (mc == null || mc.sharedMesh == null)
                    return;

                Mesh mesh = mc.sharedMesh;
                Vector3[] vertices = mesh.vertices;
                int[] triangles = mesh.triangles;

                Vector3 p0 = vertices[triangles[hit.triangleIndex * 3]];
                Vector3 p1 = vertices[triangles[hit.triangleIndex * 3 + 1]];
                Vector3 p2 = vertices[triangles[hit.triangleIndex * 3 + 2]];
                Transform hitTransform = hit.collider.transform;
                p0 = hitTransform.TransformPoint(p0);
                p1 = hitTransform.TransformPoint(p1);
                p2 = hitTransform.TransformPoint(p2);
                Debug.DrawLine(p0, p1);
                Debug.DrawLine(p1, p2);
                Debug.DrawLine(p2, p0);
                Vector3 hitPos = hit.point;
                float distP0 = (p0 - hitPos).sqrMagnitude;
                float distP1 = (p1 - hitPos).sqrMagnitude;
                float distP2 = (p2 - hitPos).sqrMagnitude;
                Vector3 pointFind = p0;
                if (distP0 < distP1 && distP0 < distP2)
                {
                    pointFind = p0;
                }
                if (distP1 < distP0 && distP1 < distP2)
                {
                    pointFind = p1;
                }
                if (distP2 < distP0 && distP2 < distP1)
                {
                    pointFind = p2;
                }
                Debug.DrawRay(pointFind, Vector3.up);

                // If no tagged ancestor exists, pickTrans stays null and the pick is dropped.
                pickTrans = TraceRootObject(hit.transform);
                if (pickTrans != null)
                {
                    pickPos = pointFind;
                    pickOffset = pickPos - pickTrans.position;
                }
            }
        }

        /// <summary>
        /// Walks up parents to the first Placement, PlacementGroup or Facade tag, then climbs
        /// BaseObject parents until the parent's ClsID is CLSID_FLOORPLAN, returning the object
        /// directly under the floor plan. It returns null when no ancestor is tagged.
        /// </summary>
        private Transform TraceRootObject(Transform transform)
        {
            Transform t = transform;
            while (t != null)
            {
                if (t.CompareTag("Placement") || t.CompareTag("PlacementGroup") || t.CompareTag("Facade"))
                {
                    Dranonor.BaseObject szObj = t.GetComponent<Dranonor.BaseObject>();
                    while (szObj.ParentObject.ClsID != ObjectFactory.CLSID_FLOORPLAN)
                    {
                        szObj = szObj.ParentObject;
                    }
                    t = szObj.transform;
                    break;
                }
                else
                {
                    t = t.parent;
                }
            }
            return t;
        }
        void OnGUI()
        {
            if (srcTrans != null)
            {
                Vector3 srcPosWorld = srcTrans.position + srcOffset;
                Vector2 pos = Camera.main.WorldToScreenPoint(srcPosWorld);
                // GUI y runs downward, hence Screen.height - pos.y; the 16-pixel icon is shifted
                // by 8 to centre it on the point.
                GUI.DrawTexture(new Rect(pos.x - 8, Screen.height - pos.y - 8, 16, 16), srcIcon);

                if (pickTrans != null)
                {
                    Vector3 destPosWorld = pickTrans.position + pickOffset;
                    pos = Camera.main.WorldToScreenPoint(destPosWorld);
                    GUI.DrawTexture(new Rect(pos.x - 8, Screen.height - pos.y - 8, 16, 16), destIcon);
                }
            }
            else if (pickTrans != null)
            {
                Vector3 destPosWorld = pickTrans.position + pickOffset;
                Vector2 pos = Camera.main.WorldToScreenPoint(destPosWorld);
                GUI.DrawTexture(new Rect(pos.x - 8, Screen.height - pos.y - 8, 16, 16), srcIcon);
            }
        }
    }
}
