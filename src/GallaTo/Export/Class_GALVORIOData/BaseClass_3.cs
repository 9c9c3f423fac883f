/*
 * Common base for the export records here. It holds the ID, name, class ID, parent link, position
 * and show/pick flags, and writes the shared keys. The main constructor copies these from the
 * source object. Subclasses either call the base Export or write the same keys themselves.
 */
using LitJson;
using HUAWEIDATA;
using UnityEngine;

namespace GallaTo.Export.Class_GALVORIOData
{
    public class BaseClass_3 : BaseClass
    {
        protected string id;
        protected string name;
        protected BaseClass_3 parent;
        protected string clsId;
        protected Vector3 pos;
        protected bool isShow=true;
        protected bool pickedEnable=true;
        protected bool defaultShow = true;
        protected HUAWEIDATA.BaseObject baseObj;
        public bool NoExportParent { get; set; }
        
        /// <summary>
        /// Leaves every field at its default. Callers such as the prefab wall's pieces set ID,
        /// parent and position by hand.
        /// </summary>
        public BaseClass_3()
        {

        }
        public BaseClass_3(HUAWEIDATA.BaseObject obj, BaseClass_3 pt) {
            id = obj.ID;
            // The name starts as the ID until a subclass replaces it.
            name = obj.ID;
            clsId =LanguageE.get("独立设备");
            parent = pt;
            pos = obj.Position;
            baseObj = obj;
            // Records whose direct parent is the world are not pickable by default.
            if (pt is World)
                pickedEnable = false;
        }

        public string ID
        {
            get{return id;}
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Virtual so that subclasses can report a different position; offsets throughout the
        /// export are computed from it.
        /// </summary>
        virtual public Vector3 Position
        {
            get { return pos; }
        }

        public BaseClass_3 Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public override void Export(ref LitJson.JsonData data)
        {
            data[ExportDataKeys.ID] = id;
            data[ExportDataKeys.NAME] = name;
            data[ExportDataKeys.SHAPECLASS] = clsId;
            // Set NoExportParent for records without a parent; otherwise parent must be non-null
            // here.
            if (!NoExportParent)
            {
                data[ExportDataKeys.BELONGTO] = parent.ID;
            }
        }
    }
}
