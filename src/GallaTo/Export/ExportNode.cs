using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Dranonor;

namespace GallaTo.Export
{
    /// <summary>
    /// What the nodes of the version 4 and GALVORIO export trees share: id, name, class and parent
    /// link of one scene object. T is the tree's own node base, the type of the parent link.
    /// </summary>
    public abstract class ExportNode<T> : BaseClass where T : ExportNode<T>
    {
        protected string id;
        protected string name;
        protected T parent;
        protected string clsId;
        protected Vector3 pos;
        protected Dranonor.BaseObject baseObj;
        protected bool pickedEnable = true;
        protected bool defaultShow = true;

        protected ExportNode()
        {
        }

        /// <summary>
        /// The ID is UserID when set, otherwise sceneID, "_" and the object ID.
        /// </summary>
        protected ExportNode(Dranonor.BaseObject obj, T pt)
        {
            name = obj.name;
            if (string.IsNullOrEmpty(obj.UserID))
            {
                id = UserInfo.sceneID + "_" + obj.ID;
            }
            else
            {
                id = obj.UserID;
            }
            clsId = LanguageE.get("独立设备");
            parent = pt;
            pos = obj.transform.position;
            baseObj = obj;
        }

        /// <summary>
        /// When set, the entry carries no parent link (and a building no offset).
        /// </summary>
        public bool NoExportParent { get; set; }

        public string ID
        {
            get { return id; }
        }

        public virtual Vector3 Position
        {
            get { return pos; }
        }

        public T Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Makes this node the site: the scene name, when set, is both ID and name; otherwise the
        /// ID is built like an object's one and the name is the class.
        /// </summary>
        protected void InitSite(Dranonor.BaseObject obj)
        {
            if (string.IsNullOrEmpty(UserInfo.sceneName))
            {
                id = UserInfo.sceneID + "_" + obj.ID;
                name = obj.Cls;
            }
            else
            {
                id = UserInfo.sceneName;
                name = UserInfo.sceneName;
            }
            clsId = LanguageE.get("园区");
            pos = obj.transform.position;
            baseObj = obj;
        }

        /// <summary>
        /// Writes id, name and class into data, and the parent's ID when withParent.
        /// </summary>
        protected void WriteEntry(JsonData data, bool withParent)
        {
            data[ExportDataKeys.ID] = id;
            data[ExportDataKeys.NAME] = name;
            data[ExportDataKeys.SHAPECLASS] = clsId;
            if (withParent)
            {
                data[ExportDataKeys.BELONGTO] = parent.ID;
            }
        }

        /// <summary>
        /// The offset from the parent with z negated, as a building or floor entry carries it.
        /// </summary>
        protected Vector3 OffsetFromParent()
        {
            Vector3 offset = Position - parent.Position;
            offset.z = -offset.z;
            return offset;
        }

        /// <summary>
        /// Completes the entry of a building or floor: its class is cls and, when withOffset, it
        /// carries offset.
        /// </summary>
        protected static void WriteGroupEntry(JsonData data, string cls, Vector3 offset, bool withOffset)
        {
            data[ExportDataKeys.SHAPECLASS] = cls;
            if (withOffset)
            {
                data["_OFFSET_"] = Util.ChangeVector3ToListF(offset);
            }
        }

        /// <summary>
        /// A wall with sub-walls exports the pieces instead of itself.
        /// </summary>
        protected static List<Dranonor.Wall> Pieces(Dranonor.Wall wall)
        {
            return wall.subWallList.Count > 0 ? wall.subWallList : new List<Dranonor.Wall> { wall };
        }
    }
}
