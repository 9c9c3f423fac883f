/*
 * Removes the floating-text tail under the GUI billboard root when executed. Undo does nothing,
 * and JSON loading reads only the base command fields.
 */
using UnityEngine;
using LitJson;

namespace Dranonor
{
    class CmdDestroyTail : BaseCommand
    {

        public CmdDestroyTail()
        {

        }

        public override void Execute()
        {

            //尝试找到并删除飘字
            UiTail tail = null;
            // A name without slashes makes FindChild search only the root's direct children. If no
            // "Tail" child exists, the command does nothing.
            Transform tf = GUIManager.Instance.BillboardRoot.transform.FindChild("Tail");
            GameObject tailObject = null;
            if (tf != null)
            {
                tailObject = tf.gameObject;
                tail = tailObject.GetComponent<UiTail>();
                tail.DestroyTail();
            }

        }


        public override void UnExecute()
        {
            
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
        }

    }
}
