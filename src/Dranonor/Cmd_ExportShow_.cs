/*
 * Reads a show flag and an export type from JSON, then copies them into UserInfo's export settings
 * on execute. Undo leaves those settings unchanged.
 */
using UnityEngine;
using LitJson;

namespace Dranonor
{
    class Cmd_ExportShow_ : BaseCommand
    {

        private int type = 0;

        //是否显示或关闭上传DCV文件选项
        /// <summary>
        /// true表示打开该功能
        /// </summary>
        protected bool shown = true;

        public Cmd_ExportShow_(): base()
        {
        }


        public override void Execute()
        {
            UserInfo.exportToDCV = shown;
            UserInfo.exportToType = type;

        }

        public override void UnExecute()
        {

        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("shown"))
            {
                // A missing key keeps the default true. A present but unparsable value makes
                // TryParse write false.
                bool.TryParse(jsonData["shown"].ToString(), out shown);
            }
            if (jsonData.ContainsKey("type"))
            {
                // An unparsable value makes TryParse write 0, which matches the default.
                int.TryParse(jsonData["type"].ToString(), out type);
            }
        }

    }
}
