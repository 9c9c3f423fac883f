/*
 * Runs a state machine in which each state is a MonoBehaviour on its own GameObject, looked up by
 * that GameObject's name. Awake registers the MonoBehaviours found under this object, inactive
 * ones included, and deactivates their GameObjects. RegisterState<T> can add more by creating a
 * child named after the type. ChangeState deactivates the current state and remembers its name and
 * Param before activating the requested one, so ChangePrevState can return to it with its old
 * parameter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    public class StateManager : MonoBehaviour
    {
        public static StateManager Instance { get; private set; }

        public MonoBehaviour CurState { get { return this.curState; } }

        public string LastStateName { get; private set; }
        public object LastStateParam { get; private set; }
        /// <summary>
        /// Set by ChangeState for the entering state; LastStateParam takes a copy of it when that
        /// state is left.
        /// </summary>
        public object Param { get; set; }

        private MonoBehaviour curState;
        private Dictionary<string, MonoBehaviour> states = new Dictionary<string, MonoBehaviour>();

        void Awake()
        {
            Instance = this;

            // 寻找已经存在的状态并注册
            RegisterSelfStates();
        }

        /// <summary>
        /// A null or empty name matches only when no state is active; otherwise the name is
        /// compared with the GameObject name of the current state.
        /// </summary>
        public bool CompareCurState(string stateName)
        {
            if (string.IsNullOrEmpty(stateName) && curState == null)
            {
                return true;
            }

            if (curState == null)
            {
                return false;
            }
            else
            {
                if (curState.name == stateName)
                {
                    return true;
                }          
            }

            return false;
        }

        public MonoBehaviour GetState(string stateName)
        {
            if (!states.ContainsKey(stateName))
            {
                return null;
            }

            return states[stateName];
        }

        /// <summary>
        /// Keys by GameObject name, so two behaviours on the same object, or on objects with the
        /// same name, collapse into one entry, and the later one found wins.
        /// </summary>
        private void RegisterSelfStates()
        {
            var behaviours = GetComponentsInChildren<MonoBehaviour>(true);
            foreach (var behaviour in behaviours)
            {
                if (behaviour == this)
                {
                    continue;
                }

                string stateName = behaviour.name;
                behaviour.gameObject.SetActive(false);
                states[stateName] = behaviour;
            }
        }

        /// <summary>
        /// Keyed by the type's simple name. If an entry with that name already exists, for example
        /// one found in Awake, it is returned as is, even when its type is not T.
        /// </summary>
        public MonoBehaviour RegisterState<T>() where T : MonoBehaviour
        {
            string stateName = typeof(T).Name;
            if (states.ContainsKey(stateName))
            {
                return states[stateName];
            }

            GameObject go = new GameObject(stateName);
            // Deactivated before AddComponent, so T's Awake and OnEnable wait until ChangeState
            // activates the object.
            go.SetActive(false);
            go.transform.parent = transform;

            MonoBehaviour behaviour = go.AddComponent<T>();
            if (behaviour == null)
            {
                Debug.LogError(stateName + " Not found");
            }
        
            states[stateName] = behaviour;

            return behaviour;
        }



        public void ChangeState(string stateName)
        {
            ChangeState(stateName, null);
        }

        /// <summary>
        /// The outgoing state is deactivated even when the new name is empty or not registered,
        /// which leaves no current state. Example: from A with Param p, ChangeState("B", q) records
        /// LastStateName A and LastStateParam p, and then Param becomes q.
        /// </summary>
        public void ChangeState(string stateName,object param)
        {
            if (curState != null)
            {
                curState.gameObject.SetActive(false);
                LastStateName = curState.name;
                LastStateParam = Param;
                curState = null;
            }

            if (string.IsNullOrEmpty(stateName))
            {
                return;
            }

            MonoBehaviour behaviour = GetState(stateName);
            if (behaviour != null)
            {
                Param = param;
                behaviour.gameObject.SetActive(true);
                curState = behaviour;
            }
            else
            {
                Debug.Log("State " + stateName + " Not Registered!");
            }
        }

        /// <summary>
        /// Calling this twice in a row toggles between the last two states, since each change
        /// records the state being left.
        /// </summary>
        public void ChangePrevState()
        {
            ChangeState(LastStateName, LastStateParam);
        }

        /// <summary>
        /// Deactivating here lets the active state's OnDisable run during shutdown.
        /// </summary>
        void OnApplicationQuit()
        {
            if (curState != null)
            {
                curState.gameObject.SetActive(false);
                curState = null;
            }
        }
    }
}
