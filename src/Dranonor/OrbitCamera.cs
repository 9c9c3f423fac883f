using LitJson;
using System.Globalization;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Camera that orbits a target: yaw and pitch about the target, at distance from it. Mouse
    /// drags rotate and pan, the wheel zooms and the movement keys slide the target. FlyTo moves
    /// camera and target together over a time, and FitBestView frames a bounding sphere from a
    /// direction. Sits on the main camera; the app gives it its target object.
    /// </summary>
    public class OrbitCamera : MonoBehaviour
    {
        public static OrbitCamera Instance { get; private set; }

        public delegate void FlyEndDelegate();
        public delegate void Change3DDelegate(bool is3D);

        /// <summary>
        /// Raised by Change3D with true for perspective, false for the top-down orthographic view.
        /// </summary>
        public event Change3DDelegate OnChange3D;

        public Transform target;
        public Camera cam;

        /// <summary>
        /// Camera to target distance, kept current while flying.
        /// </summary>
        public float distance = 10f;
        /// <summary>
        /// Radius FitBestView uses for an empty bounds.
        /// </summary>
        public float defaultRadius = 10f;

        public bool enableLBInput = true;
        public bool enableMoveInput = true;
        public bool enableZoom = true;
        /// <summary>
        /// Left button pans and right button rotates, instead of the other way round.
        /// </summary>
        public bool enableLPMMRR = false;
        public bool enableRot = true;
        public bool enableMove = true;

        /// <summary>
        /// True while a mouse drag is moving the camera.
        /// </summary>
        public bool isControlling = false;

        /// <summary>
        /// Freezes input and flights.
        /// </summary>
        public bool Pause = false;

        /// <summary>
        /// Target speed of the movement keys, per axis, in units per second at distance 10.
        /// </summary>
        public Vector3 movSpeed = new Vector3(2f, 2f, 2f);
        public Vector2 pitchLimit = new Vector2(2f, 65f);

        private const float RotateSpeed = 4f;
        private const float PanSpeed = 0.1f;
        private const float ZoomStep = 0.1f;
        private const float MinDistance = 0.5f;
        private const float MaxDistance = 5000f;
        private const float DefaultFlyTime = 0.5f;
        private const float DragThreshold = 0.001f;

        private float yaw;
        private float pitch = 30f;

        private bool flying;
        private float flyTime;
        private float flyElapsed;
        private Vector3 flyFromPos;
        private Vector3 flyFromTarget;
        private Vector3 flyToPos;
        private Vector3 flyToTarget;
        private float flyFromSize;
        private float flyToSize;
        private FlyEndDelegate flyEnd;

        private int dragButton = -1;

        public bool Flying
        {
            get { return flying; }
        }

        void Awake()
        {
            Instance = this;
            cam = GetComponent<Camera>();
        }

        void Start()
        {
            EnsureTarget();
            SyncFromTransform();
        }

        void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void EnsureTarget()
        {
            if (target == null)
            {
                GameObject go = GameObject.Find("Main Camera Target");
                if (go == null)
                {
                    go = new GameObject("Main Camera Target");
                }
                target = go.transform;
            }
        }

        void LateUpdate()
        {
            if (Pause)
            {
                isControlling = false;
                return;
            }
            EnsureTarget();
            if (flying)
            {
                UpdateFlying();
                return;
            }
            UpdateInput();
        }

        #region Input
        private bool IsOverUI()
        {
            return GUIManager.Instance != null && GUIManager.Instance.IsMouseOverAny();
        }

        private void UpdateInput()
        {
            bool changed = false;

            int rotateButton = enableLPMMRR ? 1 : 0;
            int panButton = enableLPMMRR ? 0 : 1;

            // A drag starts on a press away from the panels and lasts until that button is up.
            if (dragButton == -1)
            {
                for (int b = 0; b < 3; b++)
                {
                    if (Input.GetMouseButtonDown(b) && !IsOverUI())
                    {
                        if (b == 0 && !enableLBInput)
                        {
                            continue;
                        }
                        dragButton = b;
                        break;
                    }
                }
            }
            else if (!Input.GetMouseButton(dragButton))
            {
                dragButton = -1;
                isControlling = false;
            }

            // A selection rectangle drawn with the left button takes that drag.
            bool rectangleDrag = dragButton == 0 && Selector.Instance != null && Selector.Instance.drawRectangle;
            if (dragButton != -1 && !rectangleDrag)
            {
                float dx = Input.GetAxis("Mouse X");
                float dy = Input.GetAxis("Mouse Y");
                bool moved = Mathf.Abs(dx) > DragThreshold || Mathf.Abs(dy) > DragThreshold;
                if (moved)
                {
                    if (dragButton == rotateButton && enableRot)
                    {
                        yaw += dx * RotateSpeed;
                        pitch -= dy * RotateSpeed;
                        pitch = Mathf.Clamp(pitch, pitchLimit.x, pitchLimit.y);
                        isControlling = true;
                        changed = true;
                    }
                    else if ((dragButton == panButton || dragButton == 2) && enableMove)
                    {
                        float scale = PanSpeed * Mathf.Max(distance, 1f) * 0.1f;
                        Vector3 right = transform.right;
                        Vector3 forward = Vector3.Cross(right, Vector3.up);
                        target.position -= (right * dx + forward * dy) * scale;
                        isControlling = true;
                        changed = true;
                    }
                }
            }

            if (enableZoom && !IsOverUI())
            {
                float wheel = Input.GetAxis("Mouse ScrollWheel");
                if (Mathf.Abs(wheel) > 0f)
                {
                    float factor = 1f - Mathf.Sign(wheel) * ZoomStep;
                    if (cam != null && cam.orthographic)
                    {
                        cam.orthographicSize = Mathf.Max(0.1f, cam.orthographicSize * factor);
                    }
                    distance = Mathf.Clamp(distance * factor, MinDistance, MaxDistance);
                    changed = true;
                }
            }

            if (enableMoveInput)
            {
                Vector3 move = Vector3.zero;
                if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) move.z += 1f;
                if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) move.z -= 1f;
                if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) move.x += 1f;
                if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) move.x -= 1f;
                if (Input.GetKey(KeyCode.E)) move.y += 1f;
                if (Input.GetKey(KeyCode.Q)) move.y -= 1f;
                if (move != Vector3.zero)
                {
                    Vector3 right = transform.right;
                    Vector3 forward = Vector3.Cross(right, Vector3.up);
                    float scale = Time.deltaTime * Mathf.Max(distance, 1f) * 0.1f;
                    target.position += (right * move.x * movSpeed.x + Vector3.up * move.y * movSpeed.y
                        + forward * move.z * movSpeed.z) * scale;
                    changed = true;
                }
            }

            if (changed)
            {
                ApplyTransform();
            }
        }
        #endregion

        /// <summary>
        /// Places the camera from target, yaw, pitch and distance.
        /// </summary>
        private void ApplyTransform()
        {
            Quaternion rot = Quaternion.Euler(pitch, yaw, 0f);
            transform.rotation = rot;
            transform.position = target.position - rot * Vector3.forward * distance;
        }

        /// <summary>
        /// Reads target distance, yaw and pitch back from where the camera is.
        /// </summary>
        private void SyncFromTransform()
        {
            Vector3 offset = transform.position - target.position;
            distance = offset.magnitude;
            if (distance < 0.0001f)
            {
                distance = MinDistance;
                return;
            }
            Quaternion rot = LookRot(-offset);
            Vector3 euler = rot.eulerAngles;
            pitch = euler.x > 180f ? euler.x - 360f : euler.x;
            yaw = euler.y;
        }

        /// <summary>
        /// Looking straight up or down has no defined yaw; the world forward axis then serves as
        /// the camera's up, so a top-down view has north up.
        /// </summary>
        private static Quaternion LookRot(Vector3 dir)
        {
            Vector3 n = dir.normalized;
            if (Mathf.Abs(Vector3.Dot(n, Vector3.up)) > 0.9999f)
            {
                return Quaternion.LookRotation(n, Vector3.forward);
            }
            return Quaternion.LookRotation(n, Vector3.up);
        }

        /// <summary>
        /// Turns the camera to look at point, which becomes the orbit target. The camera stays
        /// where it is.
        /// </summary>
        public void lookAt(Vector3 point)
        {
            EnsureTarget();
            target.position = point;
            if ((transform.position - point).sqrMagnitude > 0.00000001f)
            {
                transform.rotation = LookRot(point - transform.position);
            }
            SyncFromTransform();
        }

        #region Fly
        public void FlyTo(Vector3 pos, Vector3 targetPos)
        {
            FlyTo(pos, targetPos, DefaultFlyTime, null);
        }

        /// <summary>
        /// Moves the camera to pos looking at targetPos over time seconds, then calls endAct. A
        /// flight still under way ends first and its callback runs. A time of 0 or less jumps.
        /// </summary>
        public void FlyTo(Vector3 pos, Vector3 targetPos, float time, FlyEndDelegate endAct)
        {
            EnsureTarget();
            if (flying)
            {
                FinishFlying();
            }

            flyFromPos = transform.position;
            flyFromTarget = target.position;
            flyToPos = pos;
            flyToTarget = targetPos;
            flyFromSize = cam != null ? cam.orthographicSize : 0f;
            flyToSize = flyFromSize;
            flyTime = time;
            flyElapsed = 0f;
            flyEnd = endAct;
            flying = true;

            if (time <= 0f)
            {
                FinishFlying();
            }
        }

        /// <summary>
        /// camInfo holds camera position then target, as scenes and levels save them. A missing
        /// pair only runs endAct.
        /// </summary>
        public void FlyTo(Vector3[] camInfo)
        {
            FlyTo(camInfo, null);
        }

        public void FlyTo(Vector3[] camInfo, FlyEndDelegate endAct)
        {
            if (camInfo == null || camInfo.Length < 2)
            {
                if (endAct != null)
                {
                    endAct();
                }
                return;
            }
            FlyTo(camInfo[0], camInfo[1], DefaultFlyTime, endAct);
        }

        private void UpdateFlying()
        {
            flyElapsed += Time.deltaTime;
            if (flyElapsed >= flyTime)
            {
                FinishFlying();
                return;
            }
            float t = Mathf.SmoothStep(0f, 1f, flyElapsed / flyTime);
            Vector3 tgt = Vector3.Lerp(flyFromTarget, flyToTarget, t);
            Vector3 pos = Vector3.Lerp(flyFromPos, flyToPos, t);
            target.position = tgt;
            transform.position = pos;
            if ((tgt - pos).sqrMagnitude > 0.00000001f)
            {
                transform.rotation = LookRot(tgt - pos);
            }
            if (cam != null && cam.orthographic)
            {
                cam.orthographicSize = Mathf.Lerp(flyFromSize, flyToSize, t);
            }
            distance = (pos - tgt).magnitude;
        }

        private void FinishFlying()
        {
            target.position = flyToTarget;
            transform.position = flyToPos;
            if ((flyToTarget - flyToPos).sqrMagnitude > 0.00000001f)
            {
                transform.rotation = LookRot(flyToTarget - flyToPos);
            }
            if (cam != null && cam.orthographic)
            {
                cam.orthographicSize = flyToSize;
            }
            SyncFromTransform();
            flying = false;

            FlyEndDelegate endAct = flyEnd;
            flyEnd = null;
            if (endAct != null)
            {
                endAct();
            }
        }

        /// <summary>
        /// Stops a flight where it is. Its callback does not run.
        /// </summary>
        public void StopFlying()
        {
            if (!flying)
            {
                return;
            }
            flying = false;
            flyEnd = null;
            SyncFromTransform();
        }
        #endregion

        #region Fit
        public void FitBestView(Bounds bounds, Vector3 offsetFactor)
        {
            FitBestView(bounds.center, bounds.extents.magnitude, offsetFactor);
        }

        public void FitBestView(GameObject go, Vector3 offsetFactor)
        {
            if (go == null)
            {
                return;
            }
            FitBestView(ObjectUtil.CalculateBounds(go), offsetFactor);
        }

        public void FitBestView(Transform trans, Vector3 offsetFactor)
        {
            if (trans == null)
            {
                return;
            }
            FitBestView(trans.gameObject, offsetFactor);
        }

        /// <summary>
        /// Flies to look at center from the direction offsetFactor, at distance radius (or
        /// defaultRadius when radius is 0). PunchDistance then scales that distance. In the
        /// orthographic view the view size becomes the radius.
        /// </summary>
        public void FitBestView(Vector3 center, float radius, Vector3 offsetFactor)
        {
            if (radius <= 0f)
            {
                radius = defaultRadius;
            }
            Vector3 dir = offsetFactor.sqrMagnitude > 0f ? offsetFactor.normalized : Vector3.up;
            FlyTo(center + dir * radius, center, DefaultFlyTime, null);
            if (cam != null && cam.orthographic)
            {
                flyToSize = radius;
            }
        }

        /// <summary>
        /// Moves the camera factor times as far from the target along the view line. Applied to
        /// the end of a flight under way, otherwise at once.
        /// </summary>
        public void PunchDistance(float factor)
        {
            if (flying)
            {
                flyToPos = flyToTarget + (flyToPos - flyToTarget) * factor;
                return;
            }
            EnsureTarget();
            distance = Mathf.Clamp(distance * factor, 0.0001f, MaxDistance);
            transform.position = target.position + (transform.position - target.position).normalized * distance;
        }
        #endregion

        /// <summary>
        /// True switches to perspective; false to the orthographic view looking straight down,
        /// sized to the current distance.
        /// </summary>
        public void Change3D(bool is3D)
        {
            EnsureTarget();
            if (cam != null)
            {
                if (is3D)
                {
                    cam.orthographic = false;
                    pitch = Mathf.Clamp(pitch, pitchLimit.x, pitchLimit.y);
                }
                else
                {
                    cam.orthographic = true;
                    cam.orthographicSize = Mathf.Max(distance * 0.5f, 0.1f);
                    pitch = 90f;
                    yaw = 0f;
                }
                ApplyTransform();
            }
            if (OnChange3D != null)
            {
                OnChange3D(is3D);
            }
        }

        #region Snapshot
        /// <summary>
        /// Camera position, target, projection (1 orthographic, 0 perspective) and orthographic
        /// size, for the snapshot module "OrbitCamera", as one text "px,py,pz,tx,ty,tz,ortho,size";
        /// a viewpoint animation adds its flight time to it (SnapshotAnim: ",2" flies for 2 s).
        /// </summary>
        public JsonData Snapshot()
        {
            EnsureTarget();
            bool ortho = cam != null && cam.orthographic;
            float size = cam != null ? cam.orthographicSize : 0f;
            return StringConverter.ToString(transform.position) + "," + StringConverter.ToString(target.position)
                + (ortho ? ",1," : ",0,") + size.ToString(CultureInfo.InvariantCulture);
        }

        public void Recover(JsonData data)
        {
            string[] parts = data != null && data.IsString ? ((string)data).Split(',') : new string[0];
            if (parts.Length < 8)
            {
                return;
            }
            float[] v = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                v[i] = float.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            bool ortho = v[6] != 0f;
            if (cam != null && ortho != cam.orthographic)
            {
                Change3D(!ortho);
            }
            FlyTo(new Vector3(v[0], v[1], v[2]), new Vector3(v[3], v[4], v[5]), parts.Length > 8 ? v[8] : DefaultFlyTime, null);
            if (cam != null && cam.orthographic)
            {
                flyToSize = v[7];
            }
        }

        public bool IsRecoverOk()
        {
            return !flying;
        }

        #endregion
    }
}
