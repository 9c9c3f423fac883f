using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Hands out the scene objects that ObjectManager registers and takes them back. An object is
    /// given out inactive, on a new GameObject, so that its Awake runs only when ObjectManager
    /// activates it after setting its ID, manager and parent. A returned object has already been
    /// cleared and unregistered; its GameObject is destroyed, since a used object keeps the state
    /// of its last life.
    /// </summary>
    public class ObjectPoolManager
    {
        private static ObjectPoolManager instance;

        public static ObjectPoolManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ObjectPoolManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// The component comes from ObjectFactory by class id; an unknown id gives null and leaves
        /// no GameObject behind.
        /// </summary>
        public BaseObject GetObject(int clsId)
        {
            if (clsId < 0 || ObjectFactory.Instance == null)
            {
                return null;
            }
            GameObject go = new GameObject();
            go.SetActive(false);
            BaseObject bo = ObjectFactory.Instance.AddComponent(go, clsId);
            if (bo == null)
            {
                Object.Destroy(go);
                return null;
            }
            return bo;
        }

        public T GetObject<T>() where T : BaseObject
        {
            GameObject go = new GameObject();
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        public void DestoryObject(BaseObject baseObj)
        {
            if (baseObj == null)
            {
                return;
            }
            GameObject go = baseObj.gameObject;
            go.SetActive(false);
            Object.Destroy(go);
        }
    }
}
