/*
 * Spreads the children of a target object apart with iTween and moves them back again. Execute
 * records each child's position and moves child i over one second to this object's position plus i
 * times targetDistance. It also runs a one-second tween on this object to its own position, purely
 * to get a completion callback. UnExecute tweens the children back the same way, and Restore stops
 * the tweens and snaps every child to its recorded position. SetTarget restores the previous
 * target before switching, and OnDestroy restores on removal.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloorSplitModifer:MonoBehaviour
{
    public delegate void AnimationEndHandler();
    private GameObject target;
    private Dictionary<GameObject, Vector3> rawPosDic = new Dictionary<GameObject, Vector3>();
    private Dictionary<GameObject, Vector3> targetPosDic = new Dictionary<GameObject, Vector3>();
    /// <summary>
    /// Spacing between consecutive children; with the default (0, 8, 0), the third child (index 2)
    /// ends 16 units above this object.
    /// </summary>
    private Vector3 targetDistance = new Vector3(0f, 8f, 0f);

    /// <summary>
    /// 还原动画完成后，是否移除自身
    /// </summary>
    private bool autoRemove = false;

    public AnimationEndHandler OnExecuteEnd;
    public AnimationEndHandler OnUnExecuteEnd;
    /// <summary>
    /// 楼层还原处理完成的回调处理
    /// </summary>
    void OnUnExecuteAnimComplete()
    {
        // Snapping to the recorded positions removes any leftover tween error. Destroy takes
        // effect at the end of the frame, so OnUnExecuteEnd still runs.
        this.Restore();
        if (autoRemove)
        {
            Destroy(this);
        }
        if (OnUnExecuteEnd != null)
        {
            OnUnExecuteEnd();
        }
    }
    /// <summary>
    /// 执行动画处理完成的回调处理
    /// </summary>
    void OnExecuteAnimComplete()
    {
        // Snaps the children exactly onto their targets once the one-second timer tween completes.
        foreach (var item in targetPosDic)
        {
            item.Key.transform.position = item.Value;
        }
        if (autoRemove)
        {
            Destroy(this);
        }
        if (OnExecuteEnd != null)
        {
            OnExecuteEnd();
        }
    }
    void Start()
    {
        this.SetTarget(gameObject);
        this.Execute();
    }
    void OnDestroy()
    {
        this.Restore();
    }
    /// <summary>
    /// 设置要拆分动画的目标对象
    /// </summary>
    public void SetTarget(GameObject obj)
    {
        this.Restore();
        this.target = obj;
        this.Execute();
    }
    public void SetTarget(GameObject obj, Vector3 distance)
    {
        this.Restore();
        this.target = obj;
        targetDistance = distance;
        this.Execute();
    }

    /// <summary>
    /// 动画执行
    /// </summary>
    public void Execute()
    {
        if (!target)
        {
            return;
        }

        targetPosDic.Clear();
        rawPosDic.Clear();

        for (int i = 0; i < target.transform.childCount; i++)
        {
            Transform trans = target.transform.GetChild(i);
            rawPosDic.Add(trans.gameObject, trans.position);
            // Targets are based on this component's own position, not on each child's, so all
            // children line up from one point.
            targetPosDic.Add(trans.gameObject, this.transform.position + i * targetDistance);

        }
        foreach (var item in targetPosDic)
        {
            iTween.MoveTo(item.Key, iTween.Hash("position", item.Value,
                "time", 1,
                "delay", 0,
                "looptype", iTween.LoopType.none,
                "easetype", iTween.EaseType.easeInOutQuad));
        }
        // Moving to the current position does nothing visible; this tween only serves as a timer
        // whose oncomplete calls OnExecuteAnimComplete on this object.
        iTween.MoveTo(gameObject, iTween.Hash("position", transform.position,
         "time", 1,
         "delay", 0,
         "oncomplete", "OnExecuteAnimComplete",
         "looptype", iTween.LoopType.none,
         "easetype", iTween.EaseType.easeInOutQuad));

    }
    public void UnExecute(bool remove)
    {
        if (!target)
        {
            return;
        }
       
        // Read by OnUnExecuteAnimComplete, which destroys this component when the flag is true.
        this.autoRemove = remove;
        foreach (var item in rawPosDic)
        {
            iTween.MoveTo(item.Key, iTween.Hash("position", item.Value,
                "time", 1,
                "delay", 0,
                "looptype", iTween.LoopType.none,
                "easetype", iTween.EaseType.easeInOutQuad));
        }
        iTween.MoveTo(gameObject, iTween.Hash("position", transform.position,
          "time", 1,
          "delay", 0,
          "oncomplete", "OnUnExecuteAnimComplete",
          "looptype", iTween.LoopType.none,
          "easetype", iTween.EaseType.easeInOutQuad));
    }
    /// <summary>
    /// 动画还原复原
    /// </summary>
    public void Restore()
    {
        if (!target)
        {
            return;
        }
        foreach (var item in targetPosDic)
        {
            iTween.Stop(item.Key);
        }
        // Each current child is looked up in rawPosDic, so the children must be the ones Execute
        // recorded; a child added since then has no entry and the lookup throws.
        for (int i = 0; i < target.transform.childCount; i++)
        {
            Transform trans = target.transform.GetChild(i);
            trans.position = rawPosDic[trans.gameObject];
        }
    }
}
