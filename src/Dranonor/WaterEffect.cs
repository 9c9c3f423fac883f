/*
 * Scrolls the main texture of this object's MeshRenderer sideways over time.
 */
using UnityEngine;
namespace Dranonor
{
    public class WaterEffect : MonoBehaviour
    {
        public Renderer render;
        // Use this for initialization
        void Start()
        {
            // Any renderer assigned in the inspector is replaced here by this object's
            // MeshRenderer.
            render = this.GetComponent<MeshRenderer>();
            if (render == null)
            {
                Debug.Log("Get MeshRenderer Faild!");
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (render != null)
            {
                Vector2 o = render.material.mainTextureOffset;
                // Adds 0.1 texture units per second regardless of frame rate, so a 0.02 s frame
                // adds 0.002.
                o.x += Time.deltaTime * 0.1f;
                render.material.mainTextureOffset = o;
            }
        }
    }
}
