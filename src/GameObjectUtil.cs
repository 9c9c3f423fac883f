/*
 * Assigns one layer to a GameObject and, depth-first, to every descendant. The string overload
 * converts a layer name with LayerMask.NameToLayer, and a null object ends the call.
 */
using UnityEngine;

public class GameObjectUtil
{
    public static void SetLayerRecursively(GameObject obj, string newLayer)
    {
        SetLayerRecursively(obj, LayerMask.NameToLayer(newLayer));
    }
    public static void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }
        obj.layer = newLayer;
        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }
}
