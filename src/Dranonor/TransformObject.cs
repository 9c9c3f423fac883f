using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// The editor's transform handle: an object of the scene that stands at the centre of the
    /// selection and is shown only while something is selected. The editor sets it up once its
    /// panels exist (EditApp.SetupGUI); a scene without one simply has no handle.
    /// </summary>
    public class TransformObject : MonoBehaviour
    {
        public static TransformObject Instance { get; private set; }

        private Selector selector;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            if (selector != null)
            {
                selector.OnChangeSelection -= FollowSelection;
                selector = null;
            }
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Ties the handle to the selector, once; later calls change nothing. The handle then
        /// follows every change of the selection.
        /// </summary>
        public void Setup()
        {
            if (selector != null || Selector.Instance == null)
            {
                return;
            }
            selector = Selector.Instance;
            selector.OnChangeSelection += FollowSelection;
            FollowSelection();
        }

        private void FollowSelection()
        {
            bool any = selector != null && selector.SelectedList.Count > 0;
            if (any)
            {
                transform.position = selector.CalculateSelectedCenter();
            }
            gameObject.SetActive(any);
        }
    }
}
