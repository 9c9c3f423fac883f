/*
 * Defines editor commands that carry out an action and can reverse it, plus one web request that
 * is polled until it finishes. Each command can be written to and read from JSON through LitJson.
 * CmdWebCall runs across repeated Update calls: the first call starts a coroutine on BaseApp,
 * later calls return false until that coroutine marks completion, and then the parsed value is
 * written to toBuffer. CmdChangeState records the current StateManager state when it is
 * constructed, so UnExecute returns to the state that was active at creation time. The position,
 * move and rotation commands keep object IDs rather than references and look them up through
 * ObjectManager on every Execute and UnExecute, so the objects must still be registered then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dranonor;
using LitJson;
namespace Dranonor
{
	/// <summary>
	/// 网络访问
	/// </summary>
	public class CmdWebCall : ObjectCommand
	{
		/// <summary>
		/// Progress of the request: 0 means not started, 1 means waiting for the coroutine, and 2
		/// means the response has been handled. Update reads it and both Update and DoAjax write
		/// it.
		/// </summary>
		int state = 0;
		string url = string.Empty;
		/// <summary>
		/// Starts as an empty string, and that empty string is what reaches the buffer if the first
		/// response cannot be parsed.
		/// </summary>
		object result = string.Empty;
		public CmdWebCall()
		{
			// Unlike the other commands here, this one clears oneShot, and Execute is empty. Its
			// work happens over several Update calls instead.
			oneShot = false;
		}

		public override void Execute ()
		{
		}
		
		public override void UnExecute ()
		{
		}
		public override string ToJson()
		{
			LitJson.JsonWriter writer = new LitJson.JsonWriter();
			return writer.ToString();
		}
		
		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			// url is read only when the key is present; otherwise it keeps its empty default.
			if(jsonData.ContainsKey("url"))
			{
				url = jsonData["url"].ToString();
			}
		}
		
		/// <summary>
		/// Example sequence: on the first call state is 0, so the coroutine starts, state becomes 1
		/// and the call returns false. Calls made while the download runs also return false. After
		/// DoAjax sets state to 2, the next call saves result and returns true. Moving to state 1
		/// in the same call that starts the coroutine stops a second request from being launched on
		/// the next frame.
		/// </summary>
		public override bool Update ()
		{
			if (state == 0) 
			{
				BaseApp.Instance.StartCoroutine (DoAjax ());
				state = 1;
				return false;
			}  
			else if (state == 1) 
			{
				return false;
			}
			// This line runs only when state is 2. Nothing resets state, so any later call saves
			// result again and returns true.
			SaveToBuffer(toBuffer, result);
			return true;
		}
		
		private IEnumerator DoAjax()
		{
			WWW www = new WWW(url);
			yield return www;
			string ret = www.text;
			// The response must be a JSON object with a "value" key. If the text cannot be parsed,
			// or the key is missing, result keeps its previous value and state still becomes 2.
			try
			{
				JsonData js = JsonMapper.ToObject(ret);
				result = Util.GetValueByJsonData(js["value"]);
			}
			catch (System.Exception e)
			{
				Debug.LogWarning(e.Message);
			}
			state = 2;
		}
	}

    class CmdChangeState : BaseCommand
    {
        string oldName;
        object oldParam;
        string newName;
        object newParam;

        public CmdChangeState()
        {

        }

        /// <summary>
        /// The old name and param are read from StateManager here, at construction, not when
        /// Execute runs. UnExecute therefore restores the state that was current when the command
        /// was built.
        /// </summary>
        public CmdChangeState(string stateName)
        {
            oldName = StateManager.Instance.CurState.name;
            oldParam = StateManager.Instance.Param;
            newName = stateName;
            newParam = null;
        }

        public CmdChangeState(string stateName, object stateParam)
        {
            oldName = StateManager.Instance.CurState.name;
            oldParam = StateManager.Instance.Param;
            newName = stateName;
            newParam = stateParam;
        }

        public override void Execute()
        {
            StateManager.Instance.ChangeState(newName, newParam);
        }

        public override void UnExecute()
        {
            StateManager.Instance.ChangeState(oldName, oldParam);
        }

        /// <summary>
        /// Only the target is filled in. oldName and oldParam keep whatever the constructor set,
        /// which is null for the parameterless constructor. The param is stored as its JSON text
        /// through ToString, so newParam is a string whatever its JSON type was.
        /// </summary>
        public override void FromJson(JsonData jsonData)
        {
            base.FromJson(jsonData);
            if (jsonData.ContainsKey("name"))
                newName = jsonData["name"].ToString();
            if (jsonData.ContainsKey("param"))
                newParam = jsonData["param"].ToString();
        }
    }

	/// <summary>
	/// 设定相对位置
	/// </summary>
	public class CmdSetPositon : BaseCommand
	{
		string objId;
		Vector3 oldPosition;
		Vector3 newPosition;
		
		public CmdSetPositon()
		{
			
		}
		
		/// <summary>
		/// Both positions are absolute world positions. UnExecute puts the object back at the
		/// position captured here, wherever it was moved after Execute.
		/// </summary>
		public CmdSetPositon(BaseObject bo, Vector3 newPos)
		{
			newPosition = newPos;
			oldPosition = bo.transform.position;
			objId = bo.ID;
		}
		
		public static string CmdName = "SetPositon";

		public override void Execute ()
		{
			BaseObject go = ObjectManager.Instance.FindObject<BaseObject>(objId);
			go.transform.position = newPosition;
		}
		
		public override void UnExecute ()
		{
			BaseObject go = ObjectManager.Instance.FindObject<BaseObject>(objId);
			go.transform.position = oldPosition;
		}
		
		public override string ToJson ()
		{
			JsonWriter writer = new JsonWriter();
			writer.WriteObjectStart();
			writer.WritePropertyName("cmd");
			writer.Write(CmdName);
			writer.WritePropertyName("objId");
			writer.Write(objId);
			writer.WritePropertyName("oldPosition");
			writer.Write(StringConverter.ToString(oldPosition));
			writer.WritePropertyName("newPosition");
			writer.Write(StringConverter.ToString(newPosition));
			writer.WriteObjectEnd();
			return writer.ToString();
		}
		
		/// <summary>
		/// All three keys are read without ContainsKey checks, and unlike the web and state
		/// commands this method does not call base.FromJson. Vectors are parsed with
		/// StringConverter.ParseVector3, the counterpart of the StringConverter.ToString used in
		/// ToJson.
		/// </summary>
		public override void FromJson (JsonData jsonData)
		{
			objId = jsonData["objId"].ToString();
			oldPosition = StringConverter.ParseVector3(jsonData["oldPosition"].ToString());
			newPosition = StringConverter.ParseVector3(jsonData["newPosition"].ToString());
		}
	}
	
	/// <summary>
	/// 移动操作
	/// </summary>
	public class CmdMovePositon : BaseCommand
	{
		/// <summary>
		/// The offset is applied to every object in objIDs: Execute adds it and UnExecute subtracts
		/// it, so undo is relative. For example, a position of (1,0,0) with deltaPos (0,2,0)
		/// becomes (1,2,0) and then returns to (1,0,0). An ID listed twice moves that object twice.
		/// </summary>
		Vector3 deltaPos;
		List<string> objIDs = new List<string>();
		
		public CmdMovePositon()
		{
			
		}
		
		public CmdMovePositon(BaseObject obj, Vector3 offset)
		{
			objIDs.Add(obj.ID);
			deltaPos = offset;
		}
		
		/// <summary>
		/// If the GameObject has no BaseObject, nothing is added and deltaPos stays zero, so
		/// Execute and UnExecute do nothing.
		/// </summary>
		public CmdMovePositon(GameObject go, Vector3 offset)
		{
			BaseObject obj = go.GetComponent<BaseObject>();
			if(obj != null)
			{
				objIDs.Add(obj.ID);
				deltaPos = offset;
			}
		}
		
		public CmdMovePositon(List<BaseObject> objs, Vector3 offset)
		{
			for(int i = 0; i < objs.Count; i ++)
			{
				objIDs.Add(objs[i].ID);
			}
			deltaPos = offset;
		}

		/// <summary>
		/// GameObjects without a BaseObject are skipped, and deltaPos is set even if no objects
		/// remain.
		/// </summary>
		public CmdMovePositon(List<GameObject> goList, Vector3 offset)
		{
			for(int i = 0; i < goList.Count; i ++)
			{
				BaseObject obj = goList[i].GetComponent<BaseObject>();
				if(obj == null)
					continue;
				objIDs.Add(obj.ID);
			}
			deltaPos = offset;
		}
		
		public static string CmdName = "MovePositon";
		public override void Execute ()
		{
			for(int i = 0; i < objIDs.Count; i ++)
			{
				BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objIDs[i]);
				obj.transform.position += deltaPos;
			}
		}
		
		public override void UnExecute ()
		{
			for(int i = 0; i < objIDs.Count; i ++)
			{
				BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objIDs[i]);
				obj.transform.position -= deltaPos;
			}
		}
		
		public override string ToJson ()
		{
			JsonWriter writer = new JsonWriter();
			writer.WriteObjectStart();
			writer.WritePropertyName("cmd");
			writer.Write(CmdName);
			writer.WritePropertyName("deltaPos");
			writer.Write(StringConverter.ToString(deltaPos));
			writer.WritePropertyName("objIDs");
			writer.WriteArrayStart();
			for(int i = 0; i < objIDs.Count; i++)
			{
				writer.Write(objIDs[i]);
			}
			writer.WriteArrayEnd();
			writer.WriteObjectEnd();
			return writer.ToString();
		}
		
		public override void FromJson (JsonData jsonData)
		{
			objIDs.Clear();
			deltaPos = StringConverter.ParseVector3(jsonData["deltaPos"].ToString());
			JsonData _objData = jsonData["objIDs"];
			for(int i = 0; i < _objData.Count; i ++)
			{
				JsonData _dataItem = _objData[i];
				objIDs.Add(_dataItem.ToString());
			}
		}
	}
	/// <summary>
	/// 旋转模型
	/// </summary>
	public class CmdRotation : BaseCommand
	{
		/// <summary>
		/// rotType selects the mode. A value of 0 multiplies each rotation by deltaRot, and 1
		/// orbits each object about anchor and axis by angle degrees. The other mode's fields keep
		/// their defaults but are still serialized.
		/// </summary>
		Quaternion deltaRot;
		int rotType;
		Vector3 anchor;
		Vector3 axis;
		float angle;
		List<string> objIDs = new List<string>();
		
		public CmdRotation()
		{
			
		}
		
		public CmdRotation(List<BaseObject> objs, Vector3 eulerAngle)
		{
			for(int i = 0; i < objs.Count; i ++)
			{
				objIDs.Add(objs[i].ID);
			}
			// Quaternion.Euler takes degrees, so (0,90,0) gives a quarter turn about Y.
			deltaRot = Quaternion.Euler(eulerAngle);
			rotType = 0;
		}
		
		public CmdRotation(List<BaseObject> objs, Vector3 anchor, Vector3 axis, float angle)
		{
			for(int i = 0; i < objs.Count; i ++)
			{
				objIDs.Add(objs[i].GetComponent<BaseObject>().ID);
			}
			this.anchor = anchor;
			this.axis = axis;
			this.angle = angle;
			rotType = 1;
		}
		public CmdRotation(BaseObject obj, Quaternion rotation)
		{
			objIDs.Add(obj.GetComponent<BaseObject>().ID);
			deltaRot = rotation;
			rotType = 0;
		}
		public CmdRotation(List<BaseObject> objs, Quaternion rotation)
		{
			for(int i = 0; i < objs.Count; i ++)
			{
				objIDs.Add(objs[i].GetComponent<BaseObject>().ID);
			}
			deltaRot = rotation;
			rotType = 0;
		}
		
		public static string CmdName = "Rotation";
		public override void Execute ()
		{
			if(rotType == 0)
			{
				for(int i = 0; i < objIDs.Count; i ++)
				{
					BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objIDs[i]);
					// Multiplying on the right applies deltaRot in the object's local frame.
					obj.transform.rotation *= deltaRot;
				}
			}
			else if(rotType == 1)
			{
				for(int i = 0; i < objIDs.Count; i ++)
				{
					BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objIDs[i]);
					obj.transform.RotateAround(anchor, axis, angle);
				}
			}
		}
		
		public override void UnExecute ()
		{
			if(rotType == 0)
			{
				// Right-multiplying by the inverse cancels Execute: r times d times the inverse of
				// d gives r back. This holds exactly only if nothing else rotated the object in
				// between.
				Quaternion invRot = Quaternion.Inverse(deltaRot);
				for(int i = 0; i < objIDs.Count; i ++)
				{
					BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objIDs[i]);
					obj.transform.rotation *= invRot;
				}
			}
			else if(rotType == 1)
			{
				for(int i = 0; i < objIDs.Count; i ++)
				{
					BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(objIDs[i]);
					// Orbiting by the negated angle about the same anchor and axis reverses both
					// the position change and the rotation change made by Execute.
					obj.transform.RotateAround(anchor, axis, -angle);
				}
			}
		}
		
		public override string ToJson ()
		{
			JsonWriter writer = new JsonWriter();
			writer.WriteObjectStart();
			writer.WritePropertyName("cmd");
			writer.Write(CmdName);
			writer.WritePropertyName("rotType");
			// rotType and angle are written as strings, and FromJson reads them back with
			// int.Parse and float.Parse.
			writer.Write(rotType.ToString());
			writer.WritePropertyName("angle");
			writer.Write(angle.ToString());
			writer.WritePropertyName("deltaRot");
			writer.Write(StringConverter.ToString(deltaRot));
			writer.WritePropertyName("anchor");
			writer.Write(StringConverter.ToString(anchor));
			writer.WritePropertyName("axis");
			writer.Write(StringConverter.ToString(axis));
			writer.WritePropertyName("objIDs");
			writer.WriteArrayStart();
			for(int i = 0; i < objIDs.Count; i++)
			{
				writer.Write(objIDs[i]);
			}
			writer.WriteArrayEnd();
			writer.WriteObjectEnd();
			return writer.ToString();
		}
		
		public override void FromJson (JsonData jsonData)
		{
			objIDs.Clear();
			// Every key must be present. objIDs is cleared first, so a reused instance does not
			// keep IDs from an earlier read.
			rotType = int.Parse(jsonData["rotType"].ToString());
			angle = float.Parse(jsonData["angle"].ToString());
			deltaRot = StringConverter.ParseQuaternion(jsonData["deltaRot"].ToString());
			anchor = StringConverter.ParseVector3(jsonData["anchor"].ToString());
			axis = StringConverter.ParseVector3(jsonData["axis"].ToString());
			JsonData _objData = jsonData["objIDs"];
			for(int i = 0; i < _objData.Count; i ++)
			{
				JsonData _dataItem = _objData[i];
				objIDs.Add(_dataItem.ToString());
			}
		}
	}
}
