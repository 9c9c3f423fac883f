/*
 * Shows or hides the objects that ObjectCommand resolves as an undoable command. Execute records
 * the visibility of the first object and then applies newShow to all of them. UnExecute restores
 * that one recorded value on the object found by id, or by userId when id is empty. JSON carries
 * cmd, id and the new state.
 */
using LitJson;
using System.Collections.Generic;

namespace Dranonor
{
	public class CmdShow : ObjectCommand
	{
        public static string CmdName = "Show"; //类名

		// execute flag		
		bool	oldShow;

        // input data
        bool	newShow;

		public CmdShow()
		{
		}


		public CmdShow(BaseObject bo, bool s)
		{
			this.id = bo.ID;
			this.newShow = s;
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
				// Only the first object's prior visibility is kept, even when the list holds
				// several objects.
				if (i == 0)
				{
					this.oldShow = bo.IsShown;
				}
				bo.Show(this.newShow);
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

			obj.Show(this.oldShow);
        }

        public override string ToJson()       //序列化
        {
            JsonWriter jw = new JsonWriter();
            jw.WriteObjectStart();

            jw.WritePropertyName("cmd");
            jw.Write(CmdName);

			//id
			jw.WritePropertyName("id");
			jw.Write(this.id);

			//show
			jw.WritePropertyName("shown");
			// The state is written as a JSON boolean under shown.
			jw.Write(this.newShow);
            
            jw.WriteObjectEnd();
		
            return jw.ToString();
        }

        public override void FromJson(JsonData jsonData)      //反序列化
        {
            base.FromJson(jsonData);

			if (jsonData.ContainsKey("shown"))
			{
            	this.newShow = bool.Parse(jsonData["shown"].ToString());
			}

			// Either key is accepted, and enable is read last, so it wins. For example,
			// {"shown":true,"enable":false} yields hidden.
			if (jsonData.ContainsKey("enable"))
			{
				this.newShow = bool.Parse(jsonData["enable"].ToString());
			}
        }
	}
}
