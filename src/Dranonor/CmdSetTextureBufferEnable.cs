/*
 * Sets PlacemarkManager's TextureBufferEnable from the JSON "enable" flag.
 */
using LitJson;
using UnityEngine;


namespace Dranonor
{
    class CmdSetTextureBufferEnable : BaseCommand
    {
        /// <summary>
        /// Stays true when the JSON has no "enable" key.
        /// </summary>
        protected bool bufferEnable = true;
        public CmdSetTextureBufferEnable() { }

        public override void Execute()
        {
            PlacemarkManager.Instance.TextureBufferEnable = bufferEnable;
        }

        public override void UnExecute()
        {
        }
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("enable"))
            {
                // When the text can't be parsed, TryParse sets the result to false, so "yes" turns
                // buffering off instead of keeping true.
                bool.TryParse(jsonData["enable"].ToString(), out bufferEnable);
            }
        }
    }

}
