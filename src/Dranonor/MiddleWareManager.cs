/*
 * A single shared object that forwards calls to other managers' singletons, so callers go through
 * one entry point. The instance is created on the first access to Instance and is then kept and
 * reused.
 */
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// 新的manager类
    /// </summary>
    public class MiddleWareManager
    {

        private static MiddleWareManager instance;

        public static MiddleWareManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MiddleWareManager();
                }
               return instance;
            }
        }

        // UserObjectManager相关方法
        // UserObjectManager_前缀表示该方法是从UserObjectManager迁移而来，为了防止重名
        public void UserObjectManager_RemoveObject(BaseObject obj)
        {
            UserObjectManager.Instance.RemoveObject(obj);
        }

        public void UserObjectManager_AddObject(BaseObject obj)
        {
            UserObjectManager.Instance.AddObject(obj);
        }


        // BaseApp
        // BaseApp_前缀表示该方法是从BaseApp迁移而来，为了防止重名
        public bool BaseApp_IsEditing()
        {
            return BaseApp.Instance.IsEditing;
        }


        // DeployManager
        public bool DeployManager_ObjectList_Contains(BaseObject obj)
        {
            // Looks the object up in DeployManager's objectList with Contains.
            return DeployManager.Instance.objectList.Contains(obj);
        }


        // ObjectManager
        public string ObjectManager_GenObjectID()
        {
            return ObjectManager.Instance.GenObjectID();
        }
    }
}
