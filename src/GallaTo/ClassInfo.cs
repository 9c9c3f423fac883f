/*
 * Describes a model's place in a three-level classification (family, genus, species) together with
 * an id and optional folder and file-name data. The two shorter constructors chain to the
 * six-argument one, giving pay false and ok true with empty floder and title. The folder
 * constructor then overwrites those. The three index properties are plain get/set wrappers that no
 * constructor sets, so they start at 0. UIFamilyHead pairs a heading name with empty tips and a
 * new GUIStyle.
 */
using UnityEngine;
using UnityEngine.UI;
namespace GallaTo
{
    /// <summary>
    /// 模型分类结构信息
    /// </summary>
    public class ClassInfo
    {

        public string family;  // 一级
        public string genus;      // 二级
        public string species;      // 三级
        public string id;   // ID
        public string floder; //文件目录(三级名称或根名称)
        public string title; // 文件名

        public bool isFloder;
        public string icon;
        public bool ok = true;

        public bool pay;
        public int speciesOffset;
        public ClassInfo(string family, string genus, string species, string id, bool pay, bool ok)
        {
            this.family = family;
            this.genus = genus;
            this.species = species;
            this.id = id;
            this.pay = pay;
            this.ok = ok;
            this.floder = string.Empty;
            this.title = string.Empty;
            this.isFloder = false;
        }
        public ClassInfo(string family, string genus, string species, string id) : this(family, genus, species, id, false, true)
        {
        }
        /// <summary>
        /// Chaining runs first, so floder, title and isFloder here replace the empty defaults.
        /// </summary>
        public ClassInfo(string family, string genus, string species, string id, string floder, string title, bool isFloder) : this(family, genus, species, id, false, true)
        {
            this.floder = floder;
            this.isFloder = isFloder;
            this.title = title;
           
        }
        /// <summary>
        /// Index fields are protected, so subclasses can set them without going through the
        /// properties.
        /// </summary>
        protected int familyIdx;
        public int FamilyIndex
        {
            get { return familyIdx; }
            set { familyIdx = value; }
        }

        protected int genusIdx;
        public int GenusyIndex
        {
            get { return genusIdx; }
            set { genusIdx = value; }
        }

        protected int speciesIdx;
        public int SpeciesIndex
        {
            get { return speciesIdx; }
            set { speciesIdx = value; }
        }


    }



    /// <summary>
    /// 分类列表显示和文件打开格式
    /// </summary>
    public class UIFamilyHead
    {
        public string familyName;
        public string familyTips;
        public GUIStyle headStyle;

        public UIFamilyHead(string title)
        {
            this.familyName = title;
            this.familyTips = string.Empty;
            this.headStyle = new GUIStyle();
        }
    }
}
