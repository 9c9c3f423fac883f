/*
 * Command that copies the ObjectManager RunBuffer entry stored under
 * lastClickedButtonPlacemarkHost into the buffer named by toBuffer.
 */
using LitJson;

namespace Dranonor
{
	public class CmdGetLastClickedButtonPlacemarkHost : ObjectCommand
    {
		public CmdGetLastClickedButtonPlacemarkHost()
        {

		}

        public override void Execute()
        {
            SaveToBuffer(toBuffer, ObjectManager.Instance.RunBuffer["lastClickedButtonPlacemarkHost"]);
        }

        public override void UnExecute()
        {

        }

        /// <summary>
        /// Serialises to an empty string, so none of this command's fields are written out.
        /// </summary>
        public override string ToJson()
        {
            return string.Empty;
        }

        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
        }
    }
}
