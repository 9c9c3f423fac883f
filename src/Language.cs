/*
 * Translates interface text by using the Chinese display text itself as the lookup key. init_cn
 * clears the shared static table, so text passes through unchanged. init_en fills the table with
 * Chinese-to-English pairs, including the prompt texts held in PromptPanelMesg's static fields.
 * Every lookup goes through get, or its alias Get, which returns the English value when the table
 * holds the exact key and returns the given string otherwise. Because the table and the language
 * tag are static, the last init call decides what every later lookup returns. Before either init
 * runs, lookups behave as in Chinese mode.
 */
using System.Collections.Generic;

using UnityEngine;

/** 
 *class Language
 *@brief Dictionary For Language 
 *
 */
public class Language
{
	/// <summary>
	/// Tag of the mode chosen last. It is "cn" at start and after init_cn, and "en" after init_en
	/// finishes. get never reads it; it only records the choice for other code. init_en sets it
	/// after installing the table, so it never reads "en" while the table is still null.
	/// </summary>
	public static string language = "cn";
	/// <summary>
	/// Chinese-to-English table, keyed by the exact display text. Null means no translation, and
	/// get then returns every string as given. Only init_en fills it and only init_cn clears it. It
	/// starts null, so lookups before any init call pass through unchanged.
	/// </summary>
	private static Dictionary<string , string> dict;

	/// <summary>
	/// Switches to Chinese by dropping the table instead of mapping each key to itself, since the
	/// keys already are the Chinese text. Calling it after init_en discards the English table; a
	/// later init_en rebuilds that table from scratch.
	/// </summary>
	public static void init_cn()
	{
		// With dict null, get skips the lookup entirely, so get("米") returns "米" here, while after
		// init_en it returns "m".
		dict = null;
		language = "cn";
	}

	/// <summary>
	/// Builds the whole English table in a local dictionary and installs it only at the end. Until
	/// every pair has been added, get keeps using the previous table or none. Each call allocates a
	/// new dictionary and replaces the old one instead of adding to it.
	/// </summary>
	public static void init_en()
	{
		Dictionary<string,string> idic = new Dictionary<string, string>();
		// Dictionary.Add throws ArgumentException when a key is already present, so every key in
		// this list must be distinct. If one repeats, the method stops there, dict and language
		// keep their previous values, and the exception reaches the caller. Keys compare
		// ordinally, so texts that differ only by spaces or punctuation count as different keys.
		idic.Add("新建", "New");
		idic.Add("查看", "View");
		idic.Add("登录", "Login");
		idic.Add("机器码", "Machine Code");
		idic.Add("激活码", "Active Code");
		idic.Add("单机版", "Standalone");
		idic.Add("创建", "Create");
		idic.Add("移动", "Move");
		idic.Add("删除", "Delete");
		idic.Add("加点", "Insert");
		idic.Add("重命名", "Rename");
		idic.Add("确认", "OK");
		idic.Add("保存中", "Saving");
		idic.Add("截屏中", "Capturing");
		idic.Add("高度", "Height");
		idic.Add("粘贴对象", "Paste Object");
		idic.Add("撤销", "Undo");
		idic.Add("恢复", "Redo");
		idic.Add("缩小", "Zoom Out");
		idic.Add("放大", "Zoom In");
		idic.Add("吸引距离", "Snap Distance");
		idic.Add("吸引角度", "Snap Angle");
		idic.Add("二维视图", "2D View");
		idic.Add("三维视图", "3D View");
		idic.Add("楼层", "Floor Plan");
		idic.Add("没有提示", "No Tips");
		idic.Add("旋转", "Rotate");
		// Several keys may map to the same English text; these three rotation labels all give
		// "Rotate". The table therefore can't be reversed to recover the Chinese key from the
		// English value.
		idic.Add("旋转90°", "Rotate");
		idic.Add("旋转-90°", "Rotate");
		idic.Add("垂直镜像", "Mirror");
		idic.Add("复制", "Copy");
		idic.Add("打组", "Group");
		idic.Add("批量", "Batch");
		idic.Add("属性", "Property");
		idic.Add("保存", "Save");
		idic.Add("另存", "Save As");
		idic.Add("底图","Base Map");
		idic.Add("剪切板","Clipboard");
		idic.Add("声音","Sound");
		idic.Add("导出布局", "Export Layout");
		idic.Add("导出场景", "Export Scenes");
		idic.Add("门","Door");
		idic.Add("地板","Floor");
		idic.Add("窗","Window");
		idic.Add("窗户","Window");
		idic.Add("机柜","Cabinet");
		idic.Add("空调","Air Condition");
		idic.Add("摄像头","Camera");
		idic.Add("蓄电池","Battery");
		idic.Add("电源","Battery");
		idic.Add("配电柜","PDC");
		idic.Add("小型机","Mainframe");
		idic.Add("烟感","Smoke Probe");
		idic.Add("存储","Storage");
		idic.Add("柱子","Column");
		idic.Add("感应器","Sensor");
		idic.Add("墙体", "Wall");
		idic.Add("墙面", "Wall Space");
		idic.Add("消防器材", "Fire Equipment");
		idic.Add("消防", "Fire Protection");
		idic.Add("发电机", "Gnerator");
		idic.Add("组重命名完成","Rename Group Compeleted");
		idic.Add("重命名完成","Rename Compeleted");
		idic.Add("重命名失败","Rename Failed");
		idic.Add("已经存在","Already Exists");
		idic.Add("批量命名完成", "Auto Rename Compeleted");
		idic.Add("符合条件的设备数量","Device Number");
		idic.Add("红色","Red");
		idic.Add("橙色","Orange");
		idic.Add("黄色","Yellow");
		idic.Add("绿色","Green");
		idic.Add("青绿","Dark Green");
		idic.Add("靛青","Indigo Blue");
		idic.Add("紫色","Violet");
		idic.Add("机位", "Cabinet Place");
		idic.Add("拾取","Picked");
		idic.Add("显示","Display");
		idic.Add("报警长度","Alert Length");
		idic.Add("隐藏底图","Hide Base Map");
		idic.Add("显示底图","Show Base Map");
		idic.Add("没有选择文件","No File Chosen");
		idic.Add("选择底图","Choose Base Map");
		idic.Add("选择图片文件","Choose Image File");
		idic.Add("缩放比例", "Image Scale");
		idic.Add("透明度","Transparency");
		idic.Add("不能为空", "Not null!");
		idic.Add("场景名不能为空", "Scene Name Not null!");
		idic.Add("导出中","Exporting");
		idic.Add("楼层总数不能超过","Building Layer Number Limited");
		idic.Add("楼层名称已经存在","Building Layer Name Exist");
		idic.Add("楼层名称编辑完成","Building Layer Renamed");
		idic.Add("默认层不可删除", "Default Layer Can't be Deleted");
		idic.Add("必须有一个楼层", "Can't Delete the last Layer");
		idic.Add("数据为空", "Data is Null");
		idic.Add("本层无对象可以复制", "The current floor is empty,can not copy");
		idic.Add("切换到三维视图", "Switch To 3D View");
		idic.Add("切换到二维视图", "Switch To 2D View");
		idic.Add("查看当前选择物体", "View the current object");
		idic.Add("打开底图", "Open the Base map");
		idic.Add("保存截屏", "Save the Snapshot");
		idic.Add("提示", "Tips");		
		idic.Add("操作帮助", "Operation to help");
		idic.Add("未命名-组", "UntitledGroup");
		idic.Add("未命名", "Untitled");
		idic.Add("未命名-房间", "UntitledRoom");
		idic.Add("名称", "Name");
		idic.Add("类型", "Type");
		idic.Add("组", "Group");
		idic.Add("拖拽数量", "Drag and drop the Count");
		idic.Add("室外", "Campus");
		idic.Add("加载...", "Loading");
		// These keys are the values PromptPanelMesg's static fields hold at the moment init_en
		// runs, each paired with its _En counterpart. If a field is reassigned after this call,
		// the table still holds the old text. A caller passing the field's new value then misses,
		// and get returns that new text untranslated.
		idic.Add(PromptPanelMesg.StartClickMesg ,PromptPanelMesg.StartClickMesg_En);
		idic.Add(PromptPanelMesg.MoveClickMesg ,PromptPanelMesg.MoveClickMesg_En);
		idic.Add(PromptPanelMesg.RectMoveClickMesg ,PromptPanelMesg.RectMoveClickMesg_En);
		idic.Add(PromptPanelMesg.RectContinueWallMesg ,PromptPanelMesg.RectContinueWallMesg_En);
		idic.Add(PromptPanelMesg.FillMatWallMesg ,PromptPanelMesg.FillMatWallMesg_En);
		idic.Add(PromptPanelMesg.FillFloorMatMesg ,PromptPanelMesg.FillFloorMatMesg_En);
		idic.Add(PromptPanelMesg.FillRoofMatMesg ,PromptPanelMesg.FillRoofMatMesg_En);
		idic.Add(PromptPanelMesg.FillCeilingMatMesg ,PromptPanelMesg.FillCeilingMatMesg_En);
		idic.Add(PromptPanelMesg.NotFillMatWallMesg ,PromptPanelMesg.NotFillMatWallMesg_En);
		idic.Add(PromptPanelMesg.FillPrefabWallMesg ,PromptPanelMesg.FillPrefabWallMesg_En);
		idic.Add(PromptPanelMesg.InsertCornerMesg ,PromptPanelMesg.InsertCornerMesg_En);
		idic.Add(PromptPanelMesg.DelWallMesg ,PromptPanelMesg.DelWallMesg_En);
		idic.Add(PromptPanelMesg.FillPlacementWallMesg ,PromptPanelMesg.FillPlacementWallMesg_En);
		idic.Add(PromptPanelMesg.ExceedHeight ,PromptPanelMesg.ExceedHeight_En);
		idic.Add("获取模型库","Receive Model Library");
		idic.Add("解析模型库","Setup Model Library");
		idic.Add("自定义贴图","Downloading Custom Texture");
		idic.Add("获取设置","Initializing Setting");
		idic.Add("初始化全局资源","Initializing Global Resources");
		idic.Add("初始化界面","Initializing UI");
		idic.Add("初始化场景","Initializing Scene");
		idic.Add("加载场景","Loading Scene");
		idic.Add("等待资源下载","Downloading Resource");
		idic.Add("初始用户设置","Initialzing User Setting");
		idic.Add("完成","Done!");
		idic.Add("没有找到模型库", "Model Library not found!");
		idic.Add("画直线墙","Draw Walls");
		idic.Add("画矩形的墙","Draw Rect Walls");
		idic.Add("给墙加点","Add Corner");
		idic.Add("删除墙或点","Del Wall or Corner");
		idic.Add("选择状态","Select");
		idic.Add("多选状态","Multi-Select");
		idic.Add("保存当前场景到服务器","Save");
		idic.Add("场景截图","Snapshot");
		idic.Add("设置特效","Effect Setting");
		idic.Add("进入分享页面","Share");
		idic.Add("参考图管理","Basemap Setting");
		idic.Add("本层不能设置参考图","Cannot set the basemap");
		// Long sentences are keyed by their whole text, full-width punctuation included. A caller
		// must pass exactly this string to get the English version; any other character or spacing
		// returns the Chinese unchanged.
		idic.Add("建议您及时保存场景，避免由于意外问题导致的内容丢失!","Please save your scene timely to avoid losting data when some exception happen!");
		idic.Add("建议：首先设置比例，确认后，再设置对齐点。","Advice:setup ratio first firstly,then setup alignment point. ");
		idic.Add("比例设置完成！ 请再设置对齐点。","Finish Ratio setup! Please setup alignment point. ");
		// The English value starts with a line break that the Chinese key lacks, so in English
		// mode the text shows on a new line.
		idic.Add("快速设置距离或对齐点","\nQuick setup distance or alignment point");
		idic.Add("查看管理","Choose BaseMap");
		idic.Add("底图管理","Basemap");
		idic.Add("设置比例","Ratio");
		idic.Add("返回参考图","Return");
		idic.Add("重置","Reset");
		idic.Add("请保存后进行分享操作!","Please save first!");
		idic.Add("看三维(空格键)","View in 3D(Space key)");
		idic.Add("看二维(空格键)","View in 2D(Space key)");
		idic.Add("撤销操作","Undo");
		idic.Add("恢复操作","Redo");
		idic.Add("聚焦物体(F)","Focus Obj(F)");
		idic.Add("列表显示","List Display");
		idic.Add("图标显示","Icon Display");
		idic.Add("一键美化","Perfect Effect");
		idic.Add("阴影","Shadow");
		idic.Add("遮蔽","Occlusion");
		idic.Add("阳光","Light");
		idic.Add("摆楼宇","Buildings");
		idic.Add("摆围栏","Fences");
		idic.Add("刷地板(围栏内)","Decorate floor");
		idic.Add("摆大门","Gates");
		idic.Add("摆树木","Trees");
		idic.Add("摆物体","Objects");
		idic.Add("摆人物","People");
		idic.Add("摆交通工具","Vehicles");
		idic.Add("街边辅助设施","Facilities");
		idic.Add("动态效果","Animated Objects");
		idic.Add("建筑","Building");
		idic.Add("拉墙壁","Walls");
		idic.Add("摆门","Doors");
		idic.Add("摆窗","Windows");
		idic.Add("摆立柱","Columns");
		idic.Add("刷内墙壁","Decorate Wall");
		idic.Add("刷外墙壁","Building");
		idic.Add("刷地板","Decorate Floor");
		idic.Add("刷天花板","Decorate Ceiling");
		idic.Add("刷吊顶","Decorate Hung Ceiling");
		idic.Add("刷屋顶","Decorate Roof");
		idic.Add("万能几何模具","Geometric Model");
		idic.Add("摆家具","Furniture");
		idic.Add("摆商场","Mall");
		idic.Add("摆消防","Fire");
		idic.Add("摆安防","Security");
		idic.Add("摆酒店","Hotel");
		idic.Add("摆医院","Hospital");
		idic.Add("摆银行","Bank");
		idic.Add("摆机房","Data Center");
		idic.Add("摆学校","School");
		idic.Add("线路","Route");
		idic.Add("文字","Text");
		idic.Add("用户自定义", "Custom");
		idic.Add("进入内部","Enter Indoor");
		idic.Add("设置","Setting");
		idic.Add("长度","Length");
		idic.Add("宽度","Width");
		idic.Add("下沉","Above Ground");
		idic.Add("添加中点","Add Center Corner");
		idic.Add("隐藏/显示","Hide/Show");
		idic.Add("墙体高度","Wall Length");
		idic.Add("墙体宽度","Wall Thickness");
		idic.Add("材质高度","Tex Repeat y");
		idic.Add("材质宽度","Tex Repeat x");
		idic.Add("离地高度","Height Above Ground");
		idic.Add("开门方向","Opening Direction");
		idic.Add("是否打开","Opened");
		idic.Add("数据点设置","Datapoint Setting");
		idic.Add("对象id","Objectid");
		idic.Add("场景id","Sceneid");
		idic.Add("温度监控","Temperature monitoring");
		idic.Add("湿度监控","Humidity monitoring");
		idic.Add("视频监控","Video monitoring");
		idic.Add("请输入对象的id","Enter the id of object");
		idic.Add("请输入要转换的场景id","Enther the id of sence");
		idic.Add("描述","Des");
		idic.Add("请输入描述...","Enter Description");
		idic.Add("旋转角度","Rotate Angle");
		idic.Add("请输入文字","Enter Text");
		idic.Add("大小","Fontsize");
		idic.Add("悬空","Above Ground");
		idic.Add("返回","World");
		idic.Add("复制当前楼层","Copy Current Floor");
		idic.Add("新建楼层","Create Mew Floor");
		idic.Add("属性设置","Setting");
		idic.Add("生效到所有墙","Effect All Walls");
		idic.Add("确定","Confirm");
		idic.Add("关闭","Close");
		idic.Add("楼层设置","Floor Setting");
		idic.Add("显示天花板","Show Ceiling");
		idic.Add("隐藏天花板","Hide Ceiling");
		idic.Add("显示吊顶","Show Hung Ceiling");
		idic.Add("隐藏吊顶","Hide Hung Ceiling");
		idic.Add("新楼层","New Floor");
		idic.Add("显示/隐藏楼层列表","Show/Hide Floors List");
		idic.Add("删除当前楼层","Delete Current Floor");
		idic.Add("物体间距","Object Spacing");
		idic.Add("选择物体","Select Object");
		idic.Add("按住移动场景,滚轮缩放","Hold down to move scene,scroll up/down to zoom in/out");
		idic.Add("按住旋转场景,单机释放","Hold down and move to rotate scene");
		idic.Add("功能","Other");
		idic.Add("移除（多余2面墙，会删除）","Remove(to be delete when more than two walls )");
		idic.Add("垂直偏移","Y offset");
		idic.Add("水平偏移","X offset");
		idic.Add("处于室内时,单击这里可以快速返回园区","Click here to return park when stay inside");
		idic.Add("撤销及返回操作","Undo or redo");
		idic.Add("切换3D/2D视角","Switch 3D/2D");
		idic.Add("切换模型大类","Switch model class");
		idic.Add("拖拽创建新楼宇","Drag to create new building");
		idic.Add("常用工具架 创建墙或围栏常用喔","Common tools for createng wall or fence");
		idic.Add("我知道了!(关闭提示!)","I know!(Close tips)");
		idic.Add("请输入搜索内容","Input Search Content");
		idic.Add("用户自定义贴图","Custom Texture");
		idic.Add("编辑","Edit");
		idic.Add("批量复制","Batch Clone");
		idic.Add("镜像","Mirror");
		idic.Add("解组","Ungroup");
		idic.Add("显示/隐藏","Hide/Show");
		idic.Add("组合","Group");
		idic.Add("房间","Room");
		idic.Add("编辑信息牌","Edit InfoPanel");
		idic.Add("转换场景","Scene Change");
		idic.Add("当前路点","Current WayPoint");
		idic.Add("提示: 这个名称已存在,输入其他名称!","Hints: This name have exist, please input other.");
		idic.Add("信息设置","Info Setting");
		idic.Add("自定义属性设置","Property Setting");
		idic.Add("属性值","Value");
		idic.Add("摄像头设置","Camera Setting");
		idic.Add("添加","Add");
		idic.Add("路点","WayPoint");
		idic.Add("虚拟物体","Virtual Objects");
		idic.Add("Function","Function_en");
		idic.Add("进入","Enter");
		idic.Add("上移","Move Up");
		idic.Add("下移","Move Down");
		idic.Add("修改成功!","Modify Succeed!");
		idic.Add("帧","f");
		idic.Add("秒","s");
		idic.Add("监控摄像头","Video Camera");
		idic.Add("物体类型","Object Type");
		idic.Add("上传","Upload");
		idic.Add("关闭编辑外立面","Exit Building Facade Editing");
		idic.Add("开始编辑外立面","Edit Building Facade");
		idic.Add("建筑结构显示","Show Floorplans");
		idic.Add("建筑结构隐藏","Hide Floorplans");
		idic.Add("资源占用", "Resources");
		idic.Add("标准", "Standard");
		idic.Add("金属", "Metal");
		idic.Add("塑料", "Plastic");
		idic.Add("橡胶", "Rubber");
		idic.Add("玻璃", "Glass");
		idic.Add("镂空", "Cutout");
		// Padded keys are looked up with their spaces, and their values carry their own padding.
		// For example, "     红      " yields "  Red  ", so the padding sets the width of the
		// English label.
		idic.Add("不透明度 ", "Alpha ");
		idic.Add("     红      ", "  Red  ");
		idic.Add("     绿      ", "  Green  ");
		idic.Add("     蓝      ", "  Blue  ");
		idic.Add("动画","Animation");
		idic.Add("播放动画","Play");
		idic.Add("接收数据","ReceiveData");
		idic.Add("物品属性设置","Item Setting");
		idic.Add("模型ID","Model ID");
		idic.Add("自定义ID","Custom ID");
		idic.Add("尺寸","Size");
		idic.Add("预览时隐藏","Hidden");
		idic.Add("预览时可选","Pickable");
		idic.Add("接受数据","Receive Data");
		idic.Add("自定义属性","Custom Property");
		idic.Add("保存视点","Save CamInfo");
		idic.Add("建筑属性设置","Building Setting");
		idic.Add("天花板属性设置","Ceiling Setting");
		idic.Add("吊顶属性设置","Hung Ceiling Setting");
		idic.Add("地板属性设置","Floor Setting");
		idic.Add("房间属性设置","Room Setting");
		idic.Add("贴图尺寸","Texture Size");
		idic.Add("门窗属性设置","Door & Window Setting");
		idic.Add("门窗尺寸", "Size");
		// With its trailing space, this key is a different entry from "离地高度" above. The padded key
		// yields "Above", while the unpadded key yields "Height Above Ground".
		idic.Add("离地高度 ","Above");
		idic.Add("改变开门方向","Change Direction");
		idic.Add("墙属性设置","Wall Setting");
		idic.Add("模型墙属性设置", "PrefabWall Setting");
		idic.Add("墙体高度 ", "Wall H");
		idic.Add("墙体宽度 ", "Wall W");
		idic.Add("水平倾斜", "Horizontal tilt");
		idic.Add("垂直倾斜", "Vertical tilt");
		idic.Add("材质高度 ", "Mat H");
		idic.Add("材质宽度 ", "Mat W");
		idic.Add("文字属性设置","Text Setting");
		idic.Add("内容","Text");
		idic.Add("大小 ","Font Size");
		idic.Add("角度","Angle");
		idic.Add("水平或垂直", " H or V");
		idic.Add("线路属性设置","Route Setting");
		idic.Add("管线属性设置","Pipeline Setting");
		idic.Add("半径","Radius");
		idic.Add("漏水线属性设置","Leak Water Line Setting");
		idic.Add("修改后存在同名的自定义ID，修改失败！","Faild: The CustomID has exist!");
		idic.Add("存在同名的自定义ID : ","The CustomID has exist!");
		idic.Add("自定义ID 不能为空！","CustomID is Null!");
		idic.Add("搜索ID 或 替换ID 不能为空！","SearchID or ReplaceID not null!");
		idic.Add("重 置","Reset");
		idic.Add("无效的检验码！","Check Code Invalid!");
		idic.Add("模型名称不能为空！","Model name don't null!");
		idic.Add("请进入楼层后再放置物品！","Please enter the floor before you place item!");
		idic.Add("录制gif动态图", "record gif");
		idic.Add("你需要选择带有材质的物体！", "You need to choose an object with a material!");
		idic.Add("面积","Area");
		idic.Add("显示室外","Show Compus");
		idic.Add("隐藏室外","Hide Compus");
		idic.Add("修改楼层名称","Edit the name of floor");
		idic.Add("向上移动楼层","Move up the Floor");
		idic.Add("向下移动楼层","Move down the Floor");
		idic.Add("确认修改","OK");
		idic.Add("上传中请等待","Uploading, please wait");
		idic.Add("返回室外","Back to compus");
		idic.Add("保存成功!","Saved Successfully");
		idic.Add("保存失败!","Save failed");
		idic.Add("保存场景中","Saving...");
		idic.Add("截屏保存中","Saving...");
		idic.Add("截图保存出错","Save failed");
		idic.Add("保存到我的截图中,可以开始分享了!","You can start sharing it now.");
		idic.Add("保存图片","Save Picture");
		idic.Add("请保存后进行截图操作!","Please Save First");
		idic.Add("进入截图界面","Snapshot");
		idic.Add("告警","Alarm");
		idic.Add("Ctrl+滚轮：调整间距。方向键：旋转物体。","Ctrl+ Mouse wheel:adjust gap.  Directional buttons :rotate object ");
		idic.Add("数量：","Number:");
		idic.Add("   间距：","   Distance:");
		idic.Add("请在室外创建建筑","Please create buildings outside");
		idic.Add("松开左键放置物体","Release left mouse button to place the object");
		idic.Add("或","or");
		idic.Add("鼠标左键","left mouse button");
		idic.Add("米","m");
		idic.Add("红色线路","Red Route");
		idic.Add("蓝色线路","Blue Route");
		idic.Add("绿色线路","Green Route");
		idic.Add("圆形","Circle");
		idic.Add("三角形","Triangle");
		idic.Add("正方形","Square");
		idic.Add("漏水线","Water Leakage Detecting Cables");
		idic.Add("管线","Pipelines");
		idic.Add("主建筑","Main Building");
		idic.Add("一层","Floor One");
		idic.Add("拍摄当前窗口尺寸的截图!","Capture Screen Size");
		idic.Add("拍摄3K级别的截图,低配置机器慎用!","Capture 3K");
		idic.Add("拍摄4K级别的截图,低配置机器慎用!","Capture 4K");
		idic.Add("默认","Default");
		idic.Add("拍摄","Capture");
		idic.Add("取消照相","Cancel Capture");
		idic.Add("退出程序","Exit");
		idic.Add("保存完成","Saved");
		idic.Add("导出uDCV成功", "Export Success!");
		idic.Add("导出uDCV", "Export To uDCV");
		idic.Add("门窗", "Door Or Window");
		idic.Add("墙", "Wall");
		idic.Add("模型", "Model");
		idic.Add("错误", " Error");
		idic.Add("默认白墙","WallDefault");
		idic.Add("拖动调整旋转角度", "Rotate");
		idic.Add("拖动调整位置", "Translate");
		idic.Add("拖动调整上下位置","Lift");
		idic.Add("物体","Object");
		idic.Add("楼层展开","Expand All Floor");
		idic.Add("楼层折叠","Collapse All Floor");
		idic.Add("<接受数据物体数量> 超过了授权允许","<Data Object> number need authorization");
		idic.Add("<监控摄像头数量> 超过了授权允许","<Video Probe> number need authorization");
		idic.Add("<建筑数量> 超过了授权允许","<Building> number need authorization");
		idic.Add("<建筑总面积> 超过了授权允许","<Building> area need authorization");
		idic.Add("<园区面积> 超过了授权允许","<Campus> area need authorization");
		idic.Add("<无效场景>", "<Scene Not Validate>");
		idic.Add("<使用时间过期>","<Time Expires>");
		idic.Add("请 您 申 请 授 权", "Authorization is required");
		idic.Add("是否保存并返回模模搭主程序?","Save and return to MMDClient?");
		idic.Add("退出前是否保存?", "Save before Exit?");
		idic.Add("是否退出?","Do you want to Exit?");
		idic.Add("自动保存","Auto Save");
		idic.Add("视点编辑","Viewpoint Edit");
		idic.Add("视点快捷","Viewpoint Bar");
		idic.Add("截屏","Snapshot");
		idic.Add("场景配置","Scene Setup");
		idic.Add("工具","Tools");
		idic.Add("恢复场景","Restore Scene");
		idic.Add("模模搭编辑器","Momoda Editor");
		idic.Add("模模搭浏览器","Momoda View");
		idic.Add("等待场景资源下载","Downloading Scene Resource");
		idic.Add("载入中","Loading");
		idic.Add("载入完成","Load Complete");
		idic.Add("时间轴","Timeline");
		idic.Add("太阳方位","SunDirection");
		idic.Add("月亮方位","MoonDirection");
		idic.Add("曝光","Exposure");
		idic.Add("大气散射","Scattering");
		idic.Add("霾","Mie");
		idic.Add("阳光系数","Anisontropy");
		idic.Add("太阳尺寸","SunSize");
		// These single-character colour keys are distinct from the "红色" and "绿色" entries earlier
		// in the list. "红" gives "WaveLengthX" where "红色" gives "Red".
		idic.Add("红","WaveLengthX");
		idic.Add("绿","WaveLengthY");
		idic.Add("蓝","WaveLengthZ");
		idic.Add("星星的亮度","StarIntensity");
		idic.Add("宇宙背景","OuterSpace");
		idic.Add("月亮尺寸","MoonSize");
		idic.Add("月亮内冕","InnerCorona");
		idic.Add("月亮外冕","OuterCorona");
		idic.Add("烘焙","Bake");
		idic.Add("请保存场景","Please save the scene");
		idic.Add("行走","Walk");
		idic.Add("曲线","Curves");
		idic.Add("带有箭头的线","ArrowLine");
		idic.Add("数据","Data");
		idic.Add("Iframe引用","Reference Iframe");
		idic.Add("离线版本下载","Offline Version Download");
		idic.Add("扩展插件","Plugins");
		idic.Add("导出结束","Export Done");
		idic.Add("墙的长度太短,不适合放此门窗","Door or window do not fit wall");
		idic.Add("导出文件", "Export file");
		idic.Add("glTF导出成功", "The GLTF export is successful.");
		idic.Add("glTF导出中...", "GLTF exports...");
		idic.Add("该功能仅在联网状态下使用", "This function is only used in the network state");
		idic.Add("导出glTF资源包", "Export glTF");		
		idic.Add("导出max资源包", "Export max");		
		idic.Add("导出fbx资源包", "Export fbx");		
		idic.Add("导出3ds资源包", "Export 3ds");		
		idic.Add("导出dae资源包", "Export dae");		
		idic.Add("导出obj资源包", "Export obj");		
		idic.Add("导出stl资源包", "Export stl");		
		idic.Add("导出wrl资源包", "Export wrl");
		idic.Add("生成地板","Generate floor");
		idic.Add("画外墙","Outside wall");
		idic.Add("画内墙","Inside wall");
		// This key matches PromptPanelMesg.SelectMultiWalls character for character, and the next
		// key matches NoRoomGenerated. get therefore translates those two fields through these
		// literal entries, although they are not added via the constants. The escaped quotes are
		// part of the key.
		idic.Add("选择完墙后，按下顶部\"生成地板\"按钮重绘地板,右键返回","After selected walls,press button in top to generate room,right click to return");
		idic.Add("没有房间生成","No room generated");
		idic.Add("导出gltf场景", "Export gltf");	
		
		// The table is installed before the tag is set, so the two stay consistent. If any Add
		// above throws, neither value changes.
		dict = idic;
		language = "en";
	}

	/// <summary>
	/// Returns the English text when a table is installed and holds givenString exactly; otherwise
	/// it returns givenString itself. An untranslated string therefore still displays in its
	/// Chinese form rather than disappearing. For example, after init_en, get("确认") gives "OK", and
	/// a string absent from the table comes back unchanged.
	/// </summary>
	public static string get(string givenString)
	{
		string tempString = givenString;
		// The ContainsKey check comes first so that a missing key falls through instead of
		// reaching the indexer, which would throw KeyNotFoundException. Null input returns null
		// when no table is installed. With a table installed, ContainsKey(null) throws
		// ArgumentNullException.
		if(dict != null && dict.ContainsKey(givenString))
		{
			tempString = dict[givenString];
		}
		else
		{
		}
		return tempString;
	}

	/// <summary>
	/// Same as get; some callers spell it with a capital letter.
	/// </summary>
	public static string Get(string givenString)
	{
		// Forwards to get without any changes. Lookups through either spelling share one table and
		// the same null and missing-key handling.
		return get(givenString);
	}
}
