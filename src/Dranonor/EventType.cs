/*
 * Holds event name strings as static fields on one class, and every value is spelled the same as
 * its field name. The fields are plain static strings, not const or readonly, so any code can
 * reassign one at run time, and every later reader of that field then sees the new value. The
 * groups cover clicks, selection changes, object creation and deployment, mouse hover over objects
 * and placemarks, moves between outside, inside, levels and rooms, and view snapshots and their
 * animation.
 */
namespace Dranonor
{
    /// <summary>
    /// Has only static fields and no methods, so callers read the names through the class and never
    /// need an instance.
    /// </summary>
    public class EventType
    {
        /// <summary>
        /// Nine object-click names: each of the plain, Right and Left prefixes combines with a
        /// single, Db and Delay form, and all nine end in Object.
        /// </summary>
        public static string ClickObject = "ClickObject";
        public static string DbClickObject = "DbClickObject";
        public static string DelayClickObject = "DelayClickObject";
        public static string RightClickObject = "RightClickObject";
        public static string RightDbClickObject = "RightDbClickObject";
        public static string RightDelayClickObject = "RightDelayClickObject";
        public static string LeftClickObject = "LeftClickObject";
        public static string LeftDbClickObject = "LeftDbClickObject";
        public static string LeftDelayClickObject = "LeftDelayClickObject";

        /// <summary>
        /// The same click forms without the Object suffix, but only with the Right and Left
        /// prefixes, which gives six names with no unprefixed variant.
        /// </summary>
        public static string RightClick = "RightClick";
        public static string LeftClick = "LeftClick";

        public static string RightDbClick = "RightDbClick";
        public static string LeftDbClick = "LeftDbClick";

        /// <summary>
        /// Left is listed before Right here, unlike the two pairs above, and the order has no
        /// effect on the values.
        /// </summary>
        public static string LeftDelayClick = "LeftDelayClick";
        public static string RightDelayClick = "RightDelayClick";
        /// <summary>
        /// 选择变换
        /// </summary>
        public static string ChangedSelection = "ChangedSelection";
        /// <summary>
        /// 添加一个对象进入选择
        /// </summary>
        public static string AddToSelection = "AddToSelection";
        /// <summary>
        /// 移除一个对象从选择
        /// </summary>
        public static string RemoveFromSelection = "RemoveFromSelection";
        /// <summary>
        /// 移除最后一个对象从选择
        /// </summary>
        public static string RemoveLastFromSelection = "RemoveLastFromSelection";
        /// <summary>
        /// 添加一批对象进入选择
        /// </summary>
        public static string AddListToSelection = "AddListToSelection";

        /// <summary>
        /// 创建对象
        /// </summary>
        public static string CreateObject = "CreateObject";
        /// <summary>
        /// 创建并移动到对象
        /// </summary>
        public static string CreateObjectMoveTo = "CreateObjectMoveTo";
        /// <summary>
        /// 删除对象
        /// </summary>
        public static string DestroyObject = "DestroyObject";

        //点击视频并显示查询结果
        public static string VideoProbeDetective = "VideoProbeDetective";
        //点击视频不带显示查询结果
        public static string VideoProbeEmpty = "VideoProbeEmpty";
        /// <summary>
        /// 创建并部署对象
        /// </summary>
        public static string CreateDeployObject = "CreateDeployObject";
        /// <summary>
        /// 部署对象
        /// </summary>
        public static string DeployObjects = "DeployObjects";

        /// <summary>
        /// 鼠标进入对象
        /// </summary>
        public static string OnMouseEnterObject = "OnMouseEnterObject";
        /// <summary>
        /// 鼠标离开对象
        /// </summary>
        public static string OnMouseLeaveObject = "OnMouseLeaveObject";
        /// <summary>
        /// 鼠标进入标签
        /// </summary>
        public static string OnMouseEnterPlacemark = "OnMouseEnterPlacemark";
        /// <summary>
        /// 鼠标离开标签
        /// </summary>
        public static string OnMouseLeavePlacemark = "OnMouseLeavePlacemark";

        /// <summary>
        /// 室外到室内
        /// </summary>
        public static string FromOutsideToInside = "FromOutsideToInside";
        /// <summary>
        /// 室内到室外
        /// </summary>
        public static string FromInsideToOutside = "FromInsideToOutside";

        /// <summary>
        /// Only the string is stored, so renaming this field without changing its value leaves the
        /// event value the same.
        /// </summary>
        public static string ChangeFloorPlan = "ChangeFloorPlan";

        /// <summary>
        /// 层级发生变化
        /// </summary>
        public static string ChangeObjectLevel = "ChangeObjectLevel";
        /// <summary>
        /// 即将进入舱室
        /// </summary>
        public static string BeforeEnterObjectLevel = "BeforeEnterObjectLevel";
        /// <summary>
        /// 进入舱室
        /// </summary>
        public static string EnterObjectLevel = "EnterObjectLevel";
        /// <summary>
        /// 离开舱室
        /// </summary>
        public static string LeaveObjectLevel = "LeaveObjectLevel";

        /// <summary>
        /// 进入内部房间
        /// </summary>
        public static string EnterRoomLevel = "EnterRoomLevel";
        /// <summary>
        /// 离开内部房间
        /// </summary>
        public static string LeaveRoomLevel = "LeaveRoomLevel";

        /// <summary>
        /// 开始视角快照
        /// </summary>
        public static string StartSnapshot = "StartSnapshot";
        /// <summary>
        /// 结束视角快照
        /// </summary>
        public static string EndSnapshot = "EndSnapshot";

        /// <summary>
        /// 开始视角快照恢复
        /// </summary>
        public static string StartRecoverSnapshot = "StartRecoverSnapshot";
        /// <summary>
        /// 结束视角快照恢复
        /// </summary>
        public static string EndRecoverSnapshot = "EndRecoverSnapshot";

        /// <summary>
        /// 开始快照动画
        /// </summary>
        public static string StartSnapshotAnim = "StartSnapshotAnim";
        /// <summary>
        /// 结束快照动画
        /// </summary>
        public static string EndSnapshotAnim = "EndSnapshotAnim";
        //快照动画工具栏开始播放 防止两个工具重入
        public static string SnapshotAnimToolsStartAnim = "SnapshotAnimToolsStartAnim";

        //快照动画工具栏结束播放
        public static string SnapshotAnimToolsEndAnim = "SnapshotAnimToolsEndAnim";
    }
}
