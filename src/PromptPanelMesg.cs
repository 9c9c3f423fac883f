/// <summary>
/// Holds the prompt texts shown while drawing and editing walls, floors, ceilings, roofs and placed
/// objects, each as a public static string. The plain fields carry the Chinese text and also serve
/// as lookup keys. Language.init_en pairs the plain fields it uses with the matching fields ending
/// in _En. After that call, passing the plain field to Language.get yields the English text. The
/// fields are mutable, and init_en reads their values only when it builds its table. Changing a
/// plain field afterwards makes the lookup miss, and get returns the new text unchanged.
/// </summary>
public class PromptPanelMesg{
   // 提示界面文件
   public static string StartClickMesg="点击左键，开始绘制";
   public static string MoveClickMesg="移动至结束的位置，点击左键连续绘制,右键结束";
   public static string RectMoveClickMesg="移动至结束的位置，点击左键鼠标结束绘制,右键取消";
   public static string RectContinueWallMesg="按住ctrl键，可以连续绘制矩形墙";
   public static string FillMatWallMesg="点击墙面，改变墙面的图案";
   public static string NotFillMatWallMesg="这里不能被更改图案";
   public static string FillPrefabWallMesg="点击墙面，更换类型";
   public static string InsertCornerMesg = "左键点击墙，添加墙角";
   public static string DelWallMesg = "左键点击墙或者墙角，删除墙或者墙角";
   public static string FillFloorMatMesg="点击地板，改变地板的图案";
   public static string FillCeilingMatMesg="点击天花板，改变天花板的图案";
   public static string FillHungCeilingMatMesg="点击吊顶，改变吊顶的图案";
   public static string FillRoofMatMesg="点击屋顶，改变屋顶的图案";
   public static string FillPlacementWallMesg="点击物体，更换图案";
   public static string ExceedHeight="错误数值，请输入正确数值！";
   public static string SelectMultiWalls="选择完墙后，按下顶部\"生成地板\"按钮重绘地板,右键返回";
   public static string NoRoomGenerated="没有房间生成";
   public static string StartClickMesg_En="Click left button to draw";
   public static string MoveClickMesg_En="Click right button to terminal the wall";
   public static string RectMoveClickMesg_En="Click left button to finish ";
   public static string RectContinueWallMesg_En="按住ctrl键，可以连续绘制矩形墙";
   public static string FillMatWallMesg_En="Click wall surface to change texture";
   public static string FillFloorMatMesg_En="Click floor to change texture";
   public static string FillCeilingMatMesg_En="Click ceiling to change texture";
   public static string FillRoofMatMesg_En="Click roof to change texture";
   public static string NotFillMatWallMesg_En="Can not change texture";
   public static string FillPrefabWallMesg_En="Click to change the type of wall";
   public static string InsertCornerMesg_En = "Click wall to add corner";
   public static string DelWallMesg_En = "Click wall or corner to delete";
   public static string FillPlacementWallMesg_En="Click to change the picture of object";
   public static string ExceedHeight_En="Please enter the corret number";
}
