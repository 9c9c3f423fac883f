/*
 * Moves objects by a fixed offset as one undoable command, tracking them by ID rather than by
 * reference. Execute adds the offset to each object's world position and UnExecute subtracts it,
 * so each pair cancels exactly. IDs that no longer resolve are skipped by both. ToJson and
 * FromJson carry the offset as a string and the IDs as an array.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
	public class CmdMoveObjects : BaseCommand
	{
        public static string CmdName = "MoveObjects"; //类名

		Vector3 offset;
        /// <summary>
        /// Holds object IDs, not display names.
        /// </summary>
        List<string> nameList = new List<string>();

		public CmdMoveObjects()
		{
		}

		public CmdMoveObjects(List<BaseObject> objs, Vector3 p_offset)
		{
			for (int i = 0; i < objs.Count; ++i)
			{
                BaseObject bo = objs[i];
				this.nameList.Add(bo.ID);
			}
			this.offset = p_offset;
        }

        /// <summary>
        /// Every GameObject must carry a BaseObject, because its ID is read without a null check.
        /// </summary>
        public CmdMoveObjects(List<GameObject> objs, Vector3 p_offset)
        {
            for (int i = 0; i < objs.Count; ++i)
            {
                GameObject go = objs[i];
                string id = go.GetComponent<BaseObject>().ID;
                this.nameList.Add(id);
            }
            this.offset = p_offset;
        }

        public override void Execute()
        {
            for (int i = 0; i < this.nameList.Count; i++)
            {
				string objname = this.nameList[i];
                BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objname);

                if (!obj)
                {
                    continue;
                }

				// The move is relative. With offset (1,0,2), an object at (3,0,0) goes to (4,0,2)
				// and UnExecute brings it back to (3,0,0); running Execute twice would move it by
				// (2,0,4).
				obj.transform.position += this.offset;
            }
        }

        public override void UnExecute()
        {
            for (int i = 0; i < this.nameList.Count; i++)
            {
                string objname = this.nameList[i];
                BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objname);
				
				if (!obj)
				{
					continue;
				}

				obj.transform.position -= this.offset;
            }
        }

        public override string ToJson()       //序列化
        {
            JsonWriter jw = new JsonWriter();
            jw.WriteObjectStart();

            jw.WritePropertyName("cmd");
            jw.Write(CmdName);

			//write IDs
			jw.WritePropertyName("offset");
			// The offset is stored as a string through StringConverter, and FromJson parses it
			// back with ParseVector3.
			jw.Write(StringConverter.ToString(this.offset));

            jw.WritePropertyName("list");
            jw.WriteArrayStart();

            for (int i = 0; i < nameList.Count; ++i)
            {
                jw.Write(nameList[i]);
            }
            jw.WriteArrayEnd();

            jw.WriteObjectEnd();
		
			return jw.ToString();
        }

        public override void FromJson(JsonData jsonData)      //反序列化
        {
            base.FromJson(jsonData);

			this.offset = StringConverter.ParseVector3(jsonData["offset"].ToString());

			// The list is cleared first, so repeated loads replace the IDs rather than adding to
			// them.
			this.nameList.Clear();
            JsonData ja = jsonData["list"];
            for (int i = 0; i < ja.Count; i++)
            {
                string objName = ja[i].ToString();
                this.nameList.Add(objName);
            }
        }
	}
}
