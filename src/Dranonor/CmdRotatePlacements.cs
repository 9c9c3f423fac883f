/*
 * Rotates placements about the vertical axis by deltaAngle degrees as one undoable command, in one
 * of two modes. With commonSelfAxis set, every placement orbits the group's average position
 * around world up, turning its orientation along with it. Otherwise each placement spins in place
 * about its own local up axis. UnExecute applies the negated angle in the same mode, and JSON
 * carries the center, the angle, the mode flag and the IDs.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Dranonor
{
	public class CmdRotatePlacements : BaseCommand
	{
        public static string CmdName = "RotatePlacements"; //类名

		/// <summary>
		/// Fixed at construction as the mean of the starting positions and never recomputed, so
		/// undo turns about the same point.
		/// </summary>
		Vector3 center = Vector3.zero;
		float deltaAngle;
		bool commonSelfAxis;
        List<string> nameList = new List<string>();

		public CmdRotatePlacements()
		{
		}

		public CmdRotatePlacements(List<BaseObject> objs, float deltaAngle, bool commonSelfAxis)
		{
			for (int i = 0; i < objs.Count; i++)
			{
                BaseObject bo = objs[i];
				this.nameList.Add(bo.ID);
				this.center += bo.transform.position;
			}
			// For example, objects at (0,0,0) and (4,0,2) give a center of (2,0,1).
			this.center = this.center / objs.Count;
			this.deltaAngle = deltaAngle;
			this.commonSelfAxis = commonSelfAxis;
        }

        public override void Execute()
        {
			if (commonSelfAxis)
			{
				foreach (string objname in this.nameList)
				{
					Placement obj = ObjectManager.Instance.FindObject<Placement>(objname);
					if (!obj)
					{
						continue;
					}

					// The object is shifted so the center sits at the origin, rotated around the
					// origin, then shifted back, which amounts to rotating about the center. For
					// example, (4,0,0) with center (2,0,0) at 90° becomes (2,0,-2).
					Vector3 offset = obj.transform.position - this.center;
					obj.transform.position = offset;
					obj.transform.RotateAround(Vector3.zero, Vector3.up, this.deltaAngle);
					obj.transform.position += this.center;
				}
			}
			else
			{
				foreach (string objname in this.nameList)
				{
					Placement obj = ObjectManager.Instance.FindObject<Placement>(objname);
					if (!obj)
					{
						continue;
					}
					// Transform.Rotate turns about the local axis by default, so the position
					// stays the same and only orientation changes.
					obj.transform.Rotate(Vector3.up, this.deltaAngle);
				}
			}
        }

        public override void UnExecute()
        {
			if (commonSelfAxis)
			{
				foreach (string objname in this.nameList)
				{
					Placement obj = ObjectManager.Instance.FindObject<Placement>(objname);
					if (!obj)
					{
						continue;
					}

					Vector3 offset = obj.transform.position - this.center;
					obj.transform.position = offset;
					// Uses the same center and the opposite angle, so each object's position and
					// orientation are turned back by the same amount.
					obj.transform.RotateAround(Vector3.zero, Vector3.up, -this.deltaAngle);
					obj.transform.position += this.center;
				}
			}
			else
			{
				foreach (string objname in this.nameList)
				{
					Placement obj = ObjectManager.Instance.FindObject<Placement>(objname);
					if (!obj)
					{
						continue;
					}
					obj.transform.Rotate(Vector3.up, -this.deltaAngle);
				}
			}
        }

        public override string ToJson()       //序列化
        {
            JsonWriter jw = new JsonWriter();
            jw.WriteObjectStart();

			//cmd name
			jw.WritePropertyName("cmd");
			jw.Write(CmdName);

			//center
			jw.WritePropertyName("center");
			jw.Write(StringConverter.ToString(this.center));

			//rotate degree
			jw.WritePropertyName("angle");
			jw.Write(this.deltaAngle.ToString());

			//rotate use local or global axis
			if (this.commonSelfAxis)
			{
                jw.WritePropertyName("local");
                jw.Write("1");
			}

            jw.WritePropertyName("list");
            jw.WriteArrayStart();
			//write IDs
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
			
			this.center = StringConverter.ParseVector3(jsonData["center"].ToString());
			this.deltaAngle = float.Parse(jsonData["angle"].ToString());

			this.commonSelfAxis = false;
			// Any local key, whatever its value, turns the flag on, and a missing key turns it
			// off.
			if (jsonData.ContainsKey("local"))
			{
				this.commonSelfAxis = true;
			}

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
