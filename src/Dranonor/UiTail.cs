using LitJson;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 飘字：a floating text on the billboard root. It sits above a target object (or a fixed
    /// world point) on screen, rises at "speed" pixels a second and fades out over its last
    /// second; with a lifetime of 0 it stays until DestroyTail. Only one exists at a time, under
    /// the name "Tail".
    /// </summary>
    public class UiTail : MonoBehaviour
    {
        public const string TailName = "Tail";

        private WidgetText label;
        private RectTransform rect;
        private Transform target;
        private bool hasTarget = false;
        private Vector3 worldPos = Vector3.zero;
        private Vector2 offset = Vector2.zero;
        private float lifeTime = 0;
        private float speed = 0;
        private float elapsed = 0;
        private Color baseColor = Color.white;

        /// <summary>
        /// Creates the tail under the billboard root, replacing one that is already there.
        /// </summary>
        public static UiTail Create(string content, JsonData config, BaseObject targetObj, Vector3 pos, Vector2 pixelOffset, float life, float riseSpeed)
        {
            Transform root = GUIManager.Instance.BillboardRoot.transform;
            Transform old = root.FindChild(TailName);
            if (old != null)
            {
                UiTail oldTail = old.GetComponent<UiTail>();
                if (oldTail != null)
                {
                    oldTail.DestroyTail();
                }
                else
                {
                    Destroy(old.gameObject);
                }
                // Destroy takes effect at the end of the frame, so the old one is renamed now
                // and the lookup by name finds only the new tail.
                old.name = TailName + "_old";
            }

            GameObject go = new GameObject(TailName);
            go.layer = LayerMask.NameToLayer("UI");
            go.AddComponent<RectTransform>();
            go.transform.SetParent(root, false);
            UiTail tail = go.AddComponent<UiTail>();
            tail.Init(content, config, targetObj, pos, pixelOffset, life, riseSpeed);
            return tail;
        }

        private void Init(string content, JsonData config, BaseObject targetObj, Vector3 pos, Vector2 pixelOffset, float life, float riseSpeed)
        {
            rect = GetComponent<RectTransform>();
            if (config == null)
            {
                config = new JsonData();
                config.SetJsonType(JsonType.Object);
            }
            label = JsonToUGUI.CreateText(TailName, config, transform);
            label.SetText(content);
            baseColor = label.color;

            if (targetObj != null)
            {
                target = targetObj.transform;
                hasTarget = true;
            }
            worldPos = pos;
            offset = pixelOffset;
            lifeTime = life;
            speed = riseSpeed;
            elapsed = 0;
            UpdatePos();
        }

        public string Text
        {
            get { return label != null ? label.text : string.Empty; }
        }

        public void DestroyTail()
        {
            Destroy(gameObject);
        }

        private void UpdatePos()
        {
            Camera cam = Global.mainCamera;
            if (cam == null)
            {
                return;
            }
            Vector3 pos = worldPos;
            if (hasTarget)
            {
                // The text sits on top of the target, at the centre of its collider bounds.
                Bounds bd = ObjectUtil.CalculateColliderBounds(target);
                pos = bd.center;
                pos.y = bd.max.y;
            }
            Vector3 screenPos = cam.WorldToScreenPoint(pos);
            bool visible = screenPos.z >= 0;
            if (label != null && label.gameObject.activeSelf != visible)
            {
                label.gameObject.SetActive(visible);
            }
            rect.position = new Vector3(screenPos.x + offset.x, screenPos.y + offset.y + speed * elapsed, 0);
        }

        private void Update()
        {
            // A target that was destroyed takes its text with it.
            if (hasTarget && target == null)
            {
                DestroyTail();
                return;
            }

            elapsed += Time.deltaTime;
            UpdatePos();

            if (lifeTime > 0)
            {
                float left = lifeTime - elapsed;
                if (left <= 0)
                {
                    DestroyTail();
                    return;
                }
                if (left < 1 && label != null)
                {
                    Color c = baseColor;
                    c.a = baseColor.a * left;
                    label.color = c;
                }
            }
        }
    }
}
