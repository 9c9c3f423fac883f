/*
 * Turns pickability on or off for the objects that ObjectCommand resolves. Execute remembers the
 * previous flag and then applies newPickEnable to each object. UnExecute restores the remembered
 * flag on the single object found by id, or by userId when id is empty. FromJson reads the new
 * flag from enable, and ToJson emits an empty object.
 */
using LitJson;
using System.Collections.Generic;

namespace Dranonor
{
	public class CmdSetPickEnable : ObjectCommand
	{
		// execute flag		
		bool	oldPickEnable;

        // input data
        bool	newPickEnable;

		public CmdSetPickEnable()
		{
		}


		public CmdSetPickEnable(BaseObject bo, bool s)
		{
			this.id = bo.ID;
			this.newPickEnable = s;
		}


        public override void Execute()
        {
        	List<BaseObject> boList = this.FindObjects();
			if (boList == null)
			{
				return;
			}

			for (int i = 0; i < boList.Count; i++)
			{
				BaseObject bo = boList[i];
				// Overwritten for each object, so after the loop it holds the flag of the last
				// object processed.
				this.oldPickEnable = bo.PickEnabled;
				bo.SetPickEnabled(newPickEnable);
			}
        }

        public override void UnExecute()
        {
            BaseObject obj = null;

			if (!string.IsNullOrEmpty(this.id))
			{
				obj = ObjectManager.Instance.FindObject(this.id);
			}
			else
			{
				obj = UserObjectManager.Instance.FindObject(this.userId);
			}

			if (obj == null)
			{
				return;
			}

			obj.SetPickEnabled(oldPickEnable);
        }

        public override string ToJson()       //序列化
        {
            JsonWriter jw = new JsonWriter();
            jw.WriteObjectStart();

            jw.WriteObjectEnd();
		
            return jw.ToString();
        }

        public override void FromJson(JsonData jsonData)      //反序列化
        {
            base.FromJson(jsonData);
            // Requires an enable key whose text bool.Parse accepts; otherwise this throws.
            this.newPickEnable = bool.Parse(jsonData["enable"].ToString());
        }
	}
}
