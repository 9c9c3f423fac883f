/*
 * Holds a pending delete request and asks for confirmation. ShowDeleteRequestInfo stores the line,
 * point and message and opens the panel, Cancel just closes it, and OK runs a CmdDeletePosPoint
 * for the stored point through CommandManager against FloorPlan.current.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
public class DelectRequestPanel : MonoBehaviour {
    public GameObject panel;
    public Text title;
    public Text content;

    public static DelectRequestPanel Instance { get; private set; }

    protected LineData lineData;
    protected PosPoint posPoint;
    protected string showInfo;

    public void ShowPanel(bool show)
    {
        panel.SetActive(show);
    }

    public void ShowDeleteRequestInfo(LineData line,PosPoint point,string info)
    {
        this.lineData = line;
        this.posPoint = point;
        this.showInfo = info;

        title.text = "是否删除";
        content.text = showInfo;

        ShowPanel(true);
    }

    public void Awake()
    {
        Instance = this;
    }

    public void Start()
    {
        ShowPanel(false);
    }

    public void Cancel()
    {
        ShowPanel(false);
    }

    public void OK()
    {
        // Uses the posPoint stored by the last ShowDeleteRequestInfo call.
        CommandManager.Instance.Execute(new CmdDeletePosPoint(posPoint, FloorPlan.current));
        ShowPanel(false);
    }

}
}
