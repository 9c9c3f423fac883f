using Dranonor;
using UnityEngine;

namespace QuameLor
{
    /// <summary>
    /// Walk-through: the camera stands at eye height on the point passed in (a Vector3 state
    /// parameter) and walks with the movement keys at the walk speed, or the run speed while Shift
    /// is held; dragging with the right button looks around. The orbit camera is paused meanwhile,
    /// and Escape gives it back where it was and returns to PreviewState.
    /// </summary>
    public class FPSCtrlState : MonoBehaviour
    {
        public static FPSCtrlState Instance { get; private set; }

        /// <summary>
        /// Height of the eyes above the floor point.
        /// </summary>
        private const float EyeHeight = 1.6f;
        private const float LookSpeed = 3f;
        private const float PitchLimit = 80f;

        private float walkSpeed = 1.5f;
        private float runSpeed = 4f;

        private float yaw;
        private float pitch;

        private Vector3 savedCamPos;
        private Vector3 savedTargetPos;
        private bool saved;

        /// <summary>
        /// Run once at registration, while the state's object is still inactive.
        /// </summary>
        public void Init()
        {
            Instance = this;
        }

        public void SetWalkSpeed(float speed)
        {
            walkSpeed = speed;
        }

        public void SetRunSpeed(float speed)
        {
            runSpeed = speed;
        }

        void OnEnable()
        {
            Instance = this;
            OrbitCamera orbit = OrbitCamera.Instance;
            Transform cam = orbit.transform;

            savedCamPos = cam.position;
            savedTargetPos = orbit.target.position;
            saved = true;
            orbit.StopFlying();
            orbit.Pause = true;
            Selector.Instance.enabled = false;

            Vector3 stand = cam.position;
            object param = StateManager.Instance.Param;
            if (param is Vector3)
            {
                stand = (Vector3)param;
            }
            cam.position = stand + Vector3.up * EyeHeight;

            // Keeps the heading the orbit camera had, looking level.
            yaw = cam.rotation.eulerAngles.y;
            pitch = 0f;
            cam.rotation = Quaternion.Euler(pitch, yaw, 0f);
        }

        void OnDisable()
        {
            OrbitCamera orbit = OrbitCamera.Instance;
            if (orbit != null && saved)
            {
                orbit.transform.position = savedCamPos;
                orbit.lookAt(savedTargetPos);
                orbit.Pause = false;
            }
            saved = false;
            if (Selector.Instance != null)
            {
                Selector.Instance.enabled = true;
            }
        }

        void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                StateManager.Instance.ChangeState("PreviewState");
                return;
            }

            Transform cam = OrbitCamera.Instance.transform;

            if (Input.GetMouseButton(1))
            {
                yaw += Input.GetAxis("Mouse X") * LookSpeed;
                pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * LookSpeed, -PitchLimit, PitchLimit);
                cam.rotation = Quaternion.Euler(pitch, yaw, 0f);
            }

            Vector3 move = Vector3.zero;
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) move.z += 1f;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) move.z -= 1f;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) move.x += 1f;
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) move.x -= 1f;
            if (move != Vector3.zero)
            {
                bool run = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                float speed = run ? runSpeed : walkSpeed;
                // Walking stays level whatever the pitch.
                Quaternion heading = Quaternion.Euler(0f, yaw, 0f);
                cam.position += heading * move.normalized * speed * Time.deltaTime;
            }
        }
    }
}
