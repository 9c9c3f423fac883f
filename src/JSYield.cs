/*
 * Lets a script wait on a Unity yield value such as WaitForSeconds, then run a callback. Start
 * creates a temporary GameObject whose coroutine yields obj once, destroys that object, then calls
 * back with undefined as this.
 */
using System;
using System.Collections;
using Jurassic.Library;
using UnityEngine;
using Object = UnityEngine.Object;

// ReSharper disable once CheckNamespace
public class JSYield : MonoBehaviour
{
    public JSYield()
    {
    }

    public static void Start(object obj, FunctionInstance call)
    {
        var game = new GameObject();
        var jsyield = game.AddComponent<JSYield>();
        jsyield.StartYield(obj, call);
    }

    private void StartYield(object obj, FunctionInstance back)
    {
        StartCoroutine(StartYield_impl(obj, back));
    }

    private IEnumerator StartYield_impl(object obj, FunctionInstance back)
    {
        yield return obj;

        Object.Destroy(gameObject);

        if(back != null)
            back.Call(Jurassic.Undefined.Value);
    }
}
