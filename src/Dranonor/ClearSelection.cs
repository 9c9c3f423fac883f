using UnityEngine;

namespace Dranonor
{
    public class ClearSelection : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Clicking the button empties the selector's candidate set.
        /// </summary>
        void OnGUI()
        {
            if (GUI.Button(new Rect(100, 100, 100, 30), "清空选择集"))
            {
                Selector.Instance.ClearCandidate();
            }
        }
    }
}
