using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Owns the named modifiers. Each modifier lives on its own child object and is keyed by its
    /// id. The manager also records which modifiers hold each object, so an object destroyed
    /// through ObjectManager is taken out of all of them.
    /// </summary>
    public class ModifierManager : MonoBehaviour
    {
        public static ModifierManager Instance { get; private set; }

        private Dictionary<string, Modifier> modifierDict = new Dictionary<string, Modifier>();
        private Dictionary<string, List<Modifier>> objectModDict = new Dictionary<string, List<Modifier>>();
        private bool hooked;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            HookObjectManager();
        }

        void OnDestroy()
        {
            if (hooked && ObjectManager.Instance != null)
            {
                ObjectManager.Instance.OnDestroyObject -= OnDestroyObject;
            }
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void HookObjectManager()
        {
            if (!hooked && ObjectManager.Instance != null)
            {
                ObjectManager.Instance.OnDestroyObject += OnDestroyObject;
                hooked = true;
            }
        }

        /// <summary>
        /// Creates a modifier of type T named id. An existing modifier with that id is destroyed
        /// first, so the name always refers to the newest one.
        /// </summary>
        public T CreateModifier<T>(string id) where T : Modifier
        {
            HookObjectManager();
            if (modifierDict.ContainsKey(id))
            {
                DestroyModifier(id);
            }

            GameObject go = new GameObject(id);
            go.transform.parent = transform;
            T mod = go.AddComponent<T>();
            mod.id = id;
            mod.manager = this;
            modifierDict[id] = mod;
            return mod;
        }

        /// <summary>
        /// Null when no modifier has that id or it is of another type.
        /// </summary>
        public T FindModifier<T>(string id) where T : Modifier
        {
            Modifier mod;
            if (id != null && modifierDict.TryGetValue(id, out mod))
            {
                return mod as T;
            }
            return null;
        }

        public void DestroyModifier(string id)
        {
            Modifier mod;
            if (id != null && modifierDict.TryGetValue(id, out mod))
            {
                DestroyModifier(mod);
            }
        }

        /// <summary>
        /// Undoes the modifier's effect on every object it holds, forgets it and destroys its
        /// object.
        /// </summary>
        public void DestroyModifier(Modifier mod)
        {
            if (mod == null)
            {
                return;
            }
            List<BaseObject> objs = new List<BaseObject>(mod.objectList);
            mod.Clear();
            for (int i = 0; i < objs.Count; i++)
            {
                removeObjectModFormDic(objs[i], mod);
            }

            Modifier registered;
            if (mod.id != null && modifierDict.TryGetValue(mod.id, out registered) && registered == mod)
            {
                modifierDict.Remove(mod.id);
            }
            Destroy(mod.gameObject);
        }

        public void AddObjectModToDic(BaseObject bo, Modifier mod)
        {
            List<Modifier> mods;
            if (!objectModDict.TryGetValue(bo.ID, out mods))
            {
                mods = new List<Modifier>();
                objectModDict[bo.ID] = mods;
            }
            if (!mods.Contains(mod))
            {
                mods.Add(mod);
            }
        }

        public void removeObjectModFormDic(BaseObject bo, Modifier mod)
        {
            List<Modifier> mods;
            if (bo == null || bo.ID == null || !objectModDict.TryGetValue(bo.ID, out mods))
            {
                return;
            }
            mods.Remove(mod);
            if (mods.Count == 0)
            {
                objectModDict.Remove(bo.ID);
            }
        }

        private void OnDestroyObject(BaseObject bo)
        {
            List<Modifier> mods;
            if (bo == null || bo.ID == null || !objectModDict.TryGetValue(bo.ID, out mods))
            {
                return;
            }
            // RemoveObject calls back into removeObjectModFormDic, so walk a copy.
            List<Modifier> copy = new List<Modifier>(mods);
            for (int i = 0; i < copy.Count; i++)
            {
                if (copy[i] != null)
                {
                    copy[i].RemoveObject(bo);
                }
            }
            objectModDict.Remove(bo.ID);
        }
    }
}
