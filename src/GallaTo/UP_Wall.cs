/*
 * Property panel adapters for leak-water lines and walls. LeakWaterLineProp works like the
 * pipeline adapter: a buffered custom ID is committed through CommandManager after a uniqueness
 * check, and preview display flags are written directly. WallProp and PrefabWallProp redirect
 * sub-walls to their parent wall and record a baseline decorate parameter and end-corner position
 * when first bound. Their setters then apply length, height and other values to the scene while
 * the user edits. The wall end-of-edit handlers named in Prop attributes compare the current state
 * against that baseline and push undoable commands: a corner move grouped with opening removal and
 * room regeneration for length, or a decorate change for the other values.
 */
using UnityEngine;
using Dranonor;
using Beebyte.Obfuscator;
using System.Collections.Generic;
namespace GallaTo
{
    /// <summary>
    /// 漏水线自身的属性
    /// </summary>
    [Skip]
    public class LeakWaterLineProp : ObjectProp
    {
        LeakWaterLine target;
        string tempID; //自定义ID

        public string Title = "漏水线属性设置";


        public LeakWaterLineProp(LeakWaterLine line)
        {
            SetTarget(line, true);
        }

        public void SetTarget(LeakWaterLine line, bool first)
        {

            // A null line keeps the current binding. Rebinding the same line is skipped so that a
            // buffered ID edit survives.
            if (line != null && target != line)
            {
                target = line;
                tempID = target.UserID;
            }
        }

        public override void Reset()
        {
            target = null;
            tempID = string.Empty;
        }


        [Prop("自定义ID", "EditEndUseID")]
        public string UserID
        {
            // The setter only updates the buffer. The ID is committed by EditEndUseID, the method
            // the Prop attribute names, when editing ends.
            get { return tempID; }
            set
            {
                tempID = value;
            }
        }

        /// <summary>
        /// 编辑自定义ID
        /// </summary>
        /// <param name="uid"></param>
        public object EditEndUseID(object uid) {
            // The trimmed input decides the case. An empty ID clears the line's ID, an ID found on
            // no object is applied, and an ID already held by another object is rejected.
            string sid = ((string)uid).Trim();
            if (string.IsNullOrEmpty(sid))
            {
                if (target.UserID != sid)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(target, string.Empty));
                }
                return uid;
            }

            var obj = UserObjectManager.Instance.FindObject(sid); //查找自定义ID的物体
            if (obj == null)
            {
                // If sid already equals the line's ID, no command is issued and control falls
                // through to return that same ID.
                if (target.UserID != sid)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(target, sid));
                    return uid;
                }
            }
            else if (obj != target)
            {
                // For a duplicate, the user is notified (duration argument 3), the other object
                // flashes through ColorFlash, and the unchanged ID is returned so the panel
                // reverts.
                if (InfoPushPanel.Instance != null)
                    InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + sid, 3);
                else
                    Debug.Log("存在同名的UserID : " + sid);

                ColorFlash cf = obj.gameObject.AddComponent<ColorFlash>();
                cf.id = obj.ID;
            }

            return target.UserID;
        }


        [Prop("预览时隐藏")]
        public bool PreviewHide
        {
            get
            {
                // Display flags are stored per object ID in the scene display settings and written
                // immediately, outside the command history.
                return SceneLoader.Instance.GetDisplaySetting().GetHidden(target.ID);
            }
            set
            {
                SceneLoader.Instance.GetDisplaySetting().SetHidden(target.ID, value);
            }
        }

        [Prop("预览时可选")]
        public bool PickEnabled
        {
            set { SceneLoader.Instance.GetDisplaySetting().SetPickable(target.ID, value); }
            get { return SceneLoader.Instance.GetDisplaySetting().GetPickable(target.ID); }
        }
    }

    /// <summary>
    /// 墙属性
    /// </summary>
    [Skip]
    public class WallProp : ObjectProp
    {
        Wall target;
        /// <summary>
        /// Working decorate parameter that the setters edit. It is the wall's parameter cast with
        /// as to StraightWallDecorateParam.
        /// </summary>
        StraightWallDecorateParam smParam;
        /// <summary>
        /// Baseline captured on first bind. EndEdit compares against it to decide whether to push
        /// CmdChangeWallDecorate.
        /// </summary>
        WallDecorateParam oldParam;
        /// <summary>
        /// End-corner position at the last committed length. EndEditWallLength takes the difference
        /// between the current position and this one.
        /// </summary>
        Vector3 oldEndCornerPos;

        public string Title = "墙属性设置";

        public WallProp(Wall wall)
        {

            SetTarget(wall, true);
        }

        public void SetTarget(Wall wall, bool first)
        {
            target = wall;
            if (target == null)
            {
                return;
            }
            // Sub-wall parts are redirected to their parent wall, so edits act on the whole wall.
            if (wall.ClsID == ObjectFactory.CLSID_SUBPREFABWALL || wall.ClsID == ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL)
            {
                target = wall.ParentObject as Wall;
            }
            // Baselines are captured only when first is true, so later rebinds keep comparing
            // against the state at first bind.
            if (first)
            {
                var p = target.GetDecorateParam();
                smParam = p as StraightWallDecorateParam;
                oldParam = target.GetDecorateParam();
                oldEndCornerPos = target.EndCorner.Position;
            }
        }


        [Prop("墙体长度", "EndEditWallLength")]
        public float WallLength
        {
            get
            {
                return target.Length;
            }
            set
            {
                float smL = value;
                Wall w = target;

                // Values approximately equal to the current length, and negative values, are
                // ignored. Zero is accepted and puts the end corner on the start corner.
                if (Util.IsFloat3ApproximatelyEqual(smL, w.Length))
                {
                    return;
                }

                if (smL < 0)
                {
                    return;
                }

                Vector3 pos1 = w.StartCorner.Position;
                Vector3 smDire = w.GetDirection();
                // Example: start (0,0,0), direction (1,0,0) and length 3 give an end corner at
                // (3,0,0).
                Vector3 pos2 = pos1 + smDire * smL;

                WallCorner wc = w.EndCorner as WallCorner;
                wc.Position = pos2;
                // After the shared corner moves, every wall meeting there is rebuilt. Rebuilding
                // each neighbour's far corner also updates the walls joined at that other end.
                wc.ReBuildAllWalls();
                //先刷新墙本身 然后刷洞口

                for (int i = 0; i < wc.Walls.Count; i++)
                {
                    wc.Walls[i].GetAnothorCorner(wc).ReBuildAllWalls();
                }

                //再来重算位置
                for (int i = 0; i < wc.Walls.Count; i++)
                {
                    wc.Walls[i].BuildAboutDoorOrWinsInfo();
                }
            }
        }


        /// <summary>
        /// 编辑墙的长度过后，需要重新更新一下洞的位置和材质
        /// </summary>
        /// <param name="corner"></param>
        void CheckDoorOrWinCorrect(WallCorner corner)
        {
            // Collects each door or window on the walls at this corner whose start or end point no
            // longer lies on its wall. For example, an opening spanning 2.5 to 3.5 on a wall
            // shortened to 3 is collected.
            List<Wall> allWalls = corner.Walls;
            List<DoorOrWindow> list = new List<DoorOrWindow>();
            //修墙的逻辑是因为移动了公共墙角的位置，如果这个位置超出了目标墙的范围，说明这个墙的长度变短了，相应的洞需要更新位置
            foreach (var w in allWalls)
            {
                for (int i = 0; i < w.doorOrWinList.Count; i++)
                {
                    DoorOrWindow w1 = w.doorOrWinList[i];
                    Vector3 sP = w1.GetStartPos();
                    Vector3 eP = w1.GetEndPos();

                    if (!w.IsPointOnWall(sP) || !w.IsPointOnWall(eP))
                    {
                        list.Add(w1);
                    }
                }
            }

            //删除刚刚洞上的样式
            for (int i = 0; i < list.Count; i++)
            {
                // Each removal is executed at once and then pushed, so it joins the command group
                // opened by the caller.
                BaseCommand cmd = new CmdDestroyDoorOrWin(list[i]);
                cmd.Execute();
                CommandManager.Instance.Push(cmd);
            }
        }

        /// <summary>
        /// Runs when length editing ends. The setter already moved the corner, so CmdMoveWallCorner
        /// is only pushed to record the move, with diff = current end − baseline; a baseline of
        /// (2,0,0) and a current end of (3,0,0) give (1,0,0). Opening removal and room regeneration
        /// happen inside the same Begin/Commit group, and the baseline is then advanced so the next
        /// edit is measured from here.
        /// </summary>
        public object EndEditWallLength(object len)
        {
            var l = (float)len;
            Wall target_wall = target;
            CommandManager.Instance.Begin("change wall param");
            // If the end corner has not moved, no command is added between Begin and Commit.
            if (!Util.IsVector3ApproximatelyEqual(target_wall.EndCorner.Position, oldEndCornerPos))
            {
                var diff = target_wall.EndCorner.Position - oldEndCornerPos;
                CmdMoveWallCorner cmdCorner =
                    new CmdMoveWallCorner(target_wall.EndCorner as WallCorner, diff);
                CommandManager.Instance.Push(cmdCorner);
                CheckDoorOrWinCorrect(target_wall.EndCorner as WallCorner);
                CommandManager.Instance.Execute(new CmdGenerateAllRooms(FloorPlan.current));
                oldEndCornerPos = target_wall.EndCorner.Position;
            }

            CommandManager.Instance.Commit();
            return l;
        }


        [Prop("墙体高度 ", "EndEdit")]
        public float WallHeight
        {
            get
            {
                return smParam.Height * 1.0f;
            }
            set
            {
                // Each setter writes into smParam and reapplies it through SetWallParam. The undo
                // step is recorded once by EndEdit.
                if (!Util.FloatEqual(smParam.Height, value))
                {
                    smParam.Height = value;
                    SetWallParam(smParam);
                }
            }
        }

        [Prop("墙体宽度 ", "EndEdit")]
        public float WallWidth
        {
            get
            {
                return smParam.Thick;
            }
            set
            {
                if (!Util.FloatEqual(smParam.Thick, value))
                {
                    smParam.Thick = value;
                    SetWallParam(smParam);
                }
            }
        }

        /// <summary>
        /// Ends editing of height, width, lean and material width. It reads the wall's current
        /// decorate parameter, cast by ClsID as a prefab or a straight manual wall.
        /// CmdChangeWallDecorate is pushed from oldParam to that parameter only when NeedUpdate
        /// finds a difference, and the value passed in is returned.
        /// </summary>
        public object EndEdit(object len)
        {
            var l = (float)len;
            Wall w = target;
            if (w.ClsID == ObjectFactory.CLSID_PREFABWALL)
            {
                var param = (w as PrefabWall).GetDecorateParam() as PrefabWallDecorateParam;
                if (NeedUpdate(oldParam as PrefabWallDecorateParam, param))
                {
                    CommandManager.Instance.Push(new CmdChangeWallDecorate(w, oldParam, param));
                }
            }
            else
            {
                var param = (w as StraightManualWall).GetDecorateParam() as StraightWallDecorateParam;
                if (NeedUpdate(oldParam as StraightWallDecorateParam, param))
                {
                    CommandManager.Instance.Push(new CmdChangeWallDecorate(w, oldParam, param));
                }
            }
            return l;
        }

        /// <summary>
        /// True when any of show status, height, thickness, type or prefab bundle differs.
        /// </summary>
        bool NeedUpdate(PrefabWallDecorateParam w1, PrefabWallDecorateParam w2)
        {
            return !(w1.ShowStatus == w2.ShowStatus && w1.Height == w2.Height && w1.Thick == w2.Thick && w1.Type == w2.Type && w1.PrefabBundleID == w2.PrefabBundleID);
        }

        bool NeedUpdate(StraightWallDecorateParam w1, StraightWallDecorateParam w2)
        {
            // Also compares shadow flags, both texture bundles, both UV multipliers and the x and
            // z top offsets. The y offset is not compared.
            return !(w1.ShowStatus == w2.ShowStatus && w1.Height == w2.Height && w1.Thick == w2.Thick && w1.Type == w2.Type && w1.UseShadow == w2.UseShadow &&
                    w1.EnableLeftShadow == w2.EnableLeftShadow && w1.EnableRightShadow == w2.EnableRightShadow && w1.RightTexBundleID == w2.RightTexBundleID &&
                    w1.LeftTexBundleID == w2.LeftTexBundleID && w1.UVMultiple[0] == w2.UVMultiple[0] && w1.UVMultiple[1] == w2.UVMultiple[1] &&
                    w1.LocalTopOffSet.x == w2.LocalTopOffSet.x && w1.LocalTopOffSet.z == w2.LocalTopOffSet.z);
        }

        [Prop("水平倾斜 ", "EndEdit")]
        public float HLean
        {
            get
            {
                // Horizontal lean is stored as the x component of the top offset, and vertical
                // lean as the z component.
                return smParam.LocalTopOffSet.x;
            }
            set
            {
                if (!Util.FloatEqual(smParam.LocalTopOffSet.x, value))
                {
                    smParam.LocalTopOffSet.x = value;
                    SetWallParam(smParam);
                }
            }
        }

        [Prop("垂直倾斜 ", "EndEdit")]
        public float VLean
        {
            get
            {
                return smParam.LocalTopOffSet.z;
            }
            set
            {
                if (!Util.FloatEqual(smParam.LocalTopOffSet.z, value))
                {
                    smParam.LocalTopOffSet.z = value;
                    SetWallParam(smParam);
                }
            }
        }

        [Prop("材质宽度 ", "EndEdit")]
        public float MatHeight
        {
            get
            {
                return smParam.UVMultiple[0];
            }
            set
            {
                if (!Util.FloatEqual(smParam.UVMultiple[0], value))
                {
                    smParam.UVMultiple[0] = value;
                    SetWallParam(smParam);
                }
            }
        }

        [Prop("材质高度 ")]
        public float MatWidth
        {
            get
            {
                return smParam.UVMultiple[1];
            }
            set
            {
                if (!Util.FloatEqual(smParam.UVMultiple[1], value))
                {
                    smParam.UVMultiple[1] = value;
                    SetWallParam(smParam);
                }
            }
        }

        /// <summary>
        /// Applies a parameter to the scene: set it, recompute door/window data and positions, then
        /// rebuild walls at both corners so the walls sharing either corner are rebuilt too.
        /// </summary>
        void SetWallParam(WallDecorateParam param)
        {
            target.SetWallDecorateParam(param);
            target.BuildAboutDoorOrWinsInfo();
            target.RefreshDoorOrWinPos();
            target.StartCorner.ReBuildAllWalls();
            target.EndCorner.ReBuildAllWalls();
        }
    }

    /// <summary>
    /// 模型墙的属性
    /// </summary>
    [Skip]
    public class PrefabWallProp : ObjectProp
    {
        Wall target;
        /// <summary>
        /// Kept as the general WallDecorateParam, and read again on every SetTarget call.
        /// </summary>
        WallDecorateParam smParam;
        WallDecorateParam oldParam;
        Vector3 oldEndCornerPos;

        public string Title = "模型墙属性设置";

        public PrefabWallProp(Wall wall)
        {
            SetTarget(wall, true);
        }

        public void SetTarget(Wall wall, bool first)
        {
            target = wall;
            if (target == null)
            {
                return;
            }
            if (wall.ClsID == ObjectFactory.CLSID_SUBPREFABWALL || wall.ClsID == ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL)
            {
                target = wall.ParentObject as Wall;
            }
            if (first)
            {
                // The baseline is taken from the target, after any redirect to the
                // parent.
                oldParam = target.GetDecorateParam();
                oldEndCornerPos = target.EndCorner.Position;
            }

            // Refreshed on every bind, first or not, so the setters act on the wall's current
            // parameter.
            smParam = target.GetDecorateParam();
        }


        [Prop("墙体长度", "EndEditWallLength")]
        public float WallLength
        {
            get
            {
                return target.Length;
            }
            set
            {
                float smL = value;
                Wall w = target;

                // Same immediate length edit as WallProp. Approximately unchanged or negative
                // values are ignored, the end corner moves along the wall direction, and walls at
                // it and at their far corners are rebuilt before door/window data.
                if (Util.IsFloat3ApproximatelyEqual(smL, w.Length))
                {
                    return;
                }

                if (smL < 0)
                {
                    return;
                }

                Vector3 pos1 = w.StartCorner.Position;
                Vector3 smDire = w.GetDirection();
                Vector3 pos2 = pos1 + smDire * smL;

                WallCorner wc = w.EndCorner as WallCorner;
                wc.Position = pos2;
                wc.ReBuildAllWalls();
                //先刷新墙本身 然后刷洞口

                for (int i = 0; i < wc.Walls.Count; i++)
                {
                    wc.Walls[i].GetAnothorCorner(wc).ReBuildAllWalls();
                }

                //再来重算位置
                for (int i = 0; i < wc.Walls.Count; i++)
                {
                    wc.Walls[i].BuildAboutDoorOrWinsInfo();
                }
            }
        }



        /// <summary>
        /// 编辑墙的长度过后，需要重新更新一下洞的位置和材质
        /// </summary>
        /// <param name="corner"></param>
        void CheckDoorOrWinCorrect(WallCorner corner)
        {
            // Removes openings that no longer lie fully on their wall after the corner moved. Each
            // destroy command is executed and pushed into the current group.
            List<Wall> allWalls = corner.Walls;
            List<DoorOrWindow> list = new List<DoorOrWindow>();
            //修墙的逻辑是因为移动了公共墙角的位置，如果这个位置超出了目标墙的范围，说明这个墙的长度变短了，相应的洞需要更新位置
            foreach (var w in allWalls)
            {
                for (int i = 0; i < w.doorOrWinList.Count; i++)
                {
                    DoorOrWindow w1 = w.doorOrWinList[i];
                    Vector3 sP = w1.GetStartPos();
                    Vector3 eP = w1.GetEndPos();

                    if (!w.IsPointOnWall(sP) || !w.IsPointOnWall(eP))
                    {
                        list.Add(w1);
                    }
                }
            }

            //删除刚刚洞上的样式
            for (int i = 0; i < list.Count; i++)
            {
                BaseCommand cmd = new CmdDestroyDoorOrWin(list[i]);
                cmd.Execute();
                CommandManager.Instance.Push(cmd);
            }
        }

        /// <summary>
        /// Records the corner move already made by the setter as one undoable group, together with
        /// opening removal and room regeneration, then advances the baseline. An unmoved corner
        /// adds nothing to the group.
        /// </summary>
        public object EndEditWallLength(object len)
        {
            var l = (float)len;
            Wall target_wall = target;
            CommandManager.Instance.Begin("change wall param");
            if (!Util.IsVector3ApproximatelyEqual(target_wall.EndCorner.Position, oldEndCornerPos))
            {
                var diff = target_wall.EndCorner.Position - oldEndCornerPos;
                CmdMoveWallCorner cmdCorner =
                    new CmdMoveWallCorner(target_wall.EndCorner as WallCorner, diff);
                CommandManager.Instance.Push(cmdCorner);
                CheckDoorOrWinCorrect(target_wall.EndCorner as WallCorner);
                CommandManager.Instance.Execute(new CmdGenerateAllRooms(FloorPlan.current));
                oldEndCornerPos = target_wall.EndCorner.Position;
            }

            CommandManager.Instance.Commit();
            return l;
        }


        [Prop("墙体高度 ", "EndEdit")]
        public float WallHeight
        {
            get
            {
                return smParam.Height * 1.0f;
            }
            set
            {
                // Height is the only decorate value exposed here. Its change is applied at once
                // and recorded by EndEdit.
                if (!Util.FloatEqual(smParam.Height, value))
                {
                    smParam.Height = value;
                    SetWallParam(smParam);
                }
            }
        }


        bool NeedUpdate(PrefabWallDecorateParam w1, PrefabWallDecorateParam w2)
        {
            return !(w1.ShowStatus == w2.ShowStatus && w1.Height == w2.Height && w1.Thick == w2.Thick && w1.Type == w2.Type && w1.PrefabBundleID == w2.PrefabBundleID);
        }

        bool NeedUpdate(StraightWallDecorateParam w1, StraightWallDecorateParam w2)
        {
            return !(w1.ShowStatus == w2.ShowStatus && w1.Height == w2.Height && w1.Thick == w2.Thick && w1.Type == w2.Type && w1.UseShadow == w2.UseShadow &&
                    w1.EnableLeftShadow == w2.EnableLeftShadow && w1.EnableRightShadow == w2.EnableRightShadow && w1.RightTexBundleID == w2.RightTexBundleID &&
                    w1.LeftTexBundleID == w2.LeftTexBundleID && w1.UVMultiple[0] == w2.UVMultiple[0] && w1.UVMultiple[1] == w2.UVMultiple[1] &&
                    w1.LocalTopOffSet.x == w2.LocalTopOffSet.x && w1.LocalTopOffSet.z == w2.LocalTopOffSet.z);
        }

        /// <summary>
        /// Pushes CmdChangeWallDecorate from the first-bind baseline to the wall's current
        /// parameter when NeedUpdate finds a difference. The prefab or straight comparison is
        /// chosen by ClsID.
        /// </summary>
        public object EndEdit(object len)
        {
            var l = (float)len;
            Wall w = target;
            if (w.ClsID == ObjectFactory.CLSID_PREFABWALL)
            {
                var param = (w as PrefabWall).GetDecorateParam() as PrefabWallDecorateParam;
                if (NeedUpdate(oldParam as PrefabWallDecorateParam, param))
                {
                    CommandManager.Instance.Push(new CmdChangeWallDecorate(w, oldParam, param));
                }
            }
            else
            {
                var param = (w as StraightManualWall).GetDecorateParam() as StraightWallDecorateParam;
                if (NeedUpdate(oldParam as StraightWallDecorateParam, param))
                {
                    CommandManager.Instance.Push(new CmdChangeWallDecorate(w, oldParam, param));
                }
            }
            return l;
        }

        /// <summary>
        /// As in WallProp: set the parameter, refresh door/window data and positions, and rebuild
        /// walls at both corners.
        /// </summary>
        void SetWallParam(WallDecorateParam param)
        {
            target.SetWallDecorateParam(param);
            target.BuildAboutDoorOrWinsInfo();
            target.RefreshDoorOrWinPos();
            target.StartCorner.ReBuildAllWalls();
            target.EndCorner.ReBuildAllWalls();
        }


    }
}
