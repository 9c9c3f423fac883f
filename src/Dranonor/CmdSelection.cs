/*
 * Selection and candidate commands that act on the shared Selector singleton, and in two cases
 * also on OrbitCamera's left-button input. Commands with a working undo save object IDs, either
 * the current selection at construction time or explicit old and new lists, and turn them back
 * into objects through ObjectManager when they run. ObjectCommand subclasses get their targets
 * from the inherited FindObjects, and CmdGetSelection returns its result through SaveToBuffer.
 * Every class here except CmdMirrorSelection sets dirtyScene to false. Many commands have an empty
 * UnExecute, so undoing them leaves the Selector as it is.
 */
using System.Collections.Generic;
using UnityEngine;
using Dranonor;
using LitJson;
namespace Dranonor
{
	/// <summary>
	/// 清空选择
	/// </summary>
	public class CmdClearSelection : BaseCommand
	{
		/// <summary>
		/// IDs of the objects that were selected when the command was constructed, or the IDs read
		/// by FromJson.
		/// </summary>
		private List<string> selObjList = new List<string>();

		public CmdClearSelection()
		{
			dirtyScene = false;
			// The selection is saved at construction, so objects selected between construction and
			// Execute are cleared by Execute but not restored by UnExecute.
			for(int i = 0; i < Selector.Instance.SelectedList.Count; i ++)
			{
				BaseObject bo = Selector.Instance.SelectedList[i].GetComponent<BaseObject>();
				selObjList.Add(bo.ID);
			}
		}
		
		public static string CmdName = "ClearSelection";	
		public override void Execute ()
		{		
			Selector.Instance.ClearSelection();
		}
		
		public override void UnExecute ()
		{
			// Each saved object is reselected one at a time through Select, without clearing
			// first, so anything selected after Execute also stays selected.
			for(int i = 0; i < selObjList.Count; i ++)
			{
				BaseObject photo = ObjectManager.Instance.FindObject<BaseObject>(selObjList[i]);
				Selector.Instance.Select(photo);
			}
		}
		
		public override string ToJson ()
		{
			JsonWriter writer = new JsonWriter();
			writer.WriteObjectStart();
			writer.WritePropertyName("cmd");
			writer.Write(CmdName);
			// The array is left out when nothing was selected, and FromJson treats a missing key
			// as an empty list.
			if(selObjList.Count > 0)
			{
				writer.WritePropertyName("selObjList");
				writer.WriteArrayStart();
				for(int i = 0; i < selObjList.Count; i++)
				{
					writer.Write(selObjList[i]);
				}
				writer.WriteArrayEnd();
			}
			writer.WriteObjectEnd();
			return writer.ToString();
		}
		
		public override void FromJson (JsonData jsonData)
		{
			selObjList.Clear();
			if(jsonData.ContainsKey("selObjList"))
			{
				JsonData _pathData = jsonData["selObjList"];
				for(int i = 0; i < _pathData.Count; i ++)
				{
					JsonData _dataItem = _pathData[i];
					selObjList.Add(_dataItem.ToString());
				}
			}
		}
	}
	/// <summary>
	/// 选择某对象列表。
	/// </summary>
	public class CmdSelectList : BaseCommand
	{
		private List<string> oldObjList = new List<string>();
		private List<string> newObjList = new List<string>();
		public CmdSelectList()
		{
			dirtyScene = false;
		}
		/// <summary>
		/// newObjList comes from the argument and oldObjList from the Selector's selection at
		/// construction. Execute and UnExecute each clear the selection and then select one of the
		/// two lists, so the command switches between them.
		/// </summary>
		public CmdSelectList(List<BaseObject> resultObjs)
		{
			dirtyScene = false;
			for(int i = 0; i < resultObjs.Count; i ++)
			{
				BaseObject bo = resultObjs[i].GetComponent<BaseObject>();
				newObjList.Add(bo.ID);
			}
			for(int i = 0; i < Selector.Instance.SelectedList.Count; i ++)
			{
				BaseObject bo = Selector.Instance.SelectedList[i].GetComponent<BaseObject>();
				oldObjList.Add(bo.ID);
			}
		}
		
		public static string CmdName = "SelectList";	
		public override void Execute ()
		{		
			List<BaseObject> objs = new List<BaseObject>();
			// IDs are looked up at run time, so the objects must still be registered in
			// ObjectManager when the command runs.
			for(int i = 0; i < newObjList.Count; i ++)
			{
				string id = newObjList[i];
				BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(id);
				objs.Add(obj);
			}
			Selector.Instance.ClearSelection();
			Selector.Instance.SelectList(objs);
		}
		
		public override void UnExecute ()
		{
			List<BaseObject> objs = new List<BaseObject>();
			for(int i = 0; i < oldObjList.Count; i ++)
			{
				string id = oldObjList[i];
				BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(id);
				objs.Add(obj);
			}
			Selector.Instance.ClearSelection();
			Selector.Instance.SelectList(objs);
		}
		
		public override string ToJson ()
		{
			JsonWriter writer = new JsonWriter();
			writer.WriteObjectStart();
			writer.WritePropertyName("cmd");
			writer.Write(CmdName);
			writer.WritePropertyName("oldObjList");
			writer.WriteArrayStart();
			for(int i = 0; i < oldObjList.Count; i++)
				writer.Write(oldObjList[i]);
			writer.WriteArrayEnd();
			writer.WritePropertyName("newObjList");
			writer.WriteArrayStart();
			for(int i = 0; i < newObjList.Count; i++)
				writer.Write(newObjList[i]);
			writer.WriteArrayEnd();
			writer.WriteObjectEnd();
			return writer.ToString();
		}
		
		/// <summary>
		/// Both keys must be present. The lists are cleared first, so repeated reads do not append
		/// to them.
		/// </summary>
		public override void FromJson (JsonData jsonData)
		{
			oldObjList.Clear();
			newObjList.Clear();
			JsonData _oldData = jsonData["oldObjList"];
			for(int i = 0; i < _oldData.Count; i ++)
			{
				JsonData _dataItem = _oldData[i];
				oldObjList.Add(_dataItem.ToString());
			}
			JsonData _newData = jsonData["newObjList"];
			for(int i = 0; i < _newData.Count; i ++)
			{
				JsonData _dataItem = _newData[i];
				newObjList.Add(_dataItem.ToString());
			}
		}
	}
	/// <summary>
	/// 取消选中对象列表。
	/// </summary>
	public class CmdUnselectList : ObjectCommand
	{
		private List<string> objList = new List<string>();
		public CmdUnselectList()
		{
			dirtyScene = false;
		}
		public CmdUnselectList(List<GameObject> resultObjs)
		{
			dirtyScene = false;
		}
		
		public static string CmdName = "UnselectList";	
		/// <summary>
		/// Each target found is unselected. UnExecute selects the same targets back with SelectList
		/// without clearing first, so other selected objects are kept.
		/// </summary>
		public override void Execute ()
		{		
			List<BaseObject> objs = FindObjects();
			for(int i = 0; i < objs.Count; i ++)
			{
				Selector.Instance.Unselect(objs[i]);
			}
		}
		
		public override void UnExecute ()
		{
			List<BaseObject> objs = FindObjects();
			Selector.Instance.SelectList(objs);
		}
		
		/// <summary>
		/// Only the command name is written.
		/// </summary>
		public override string ToJson ()
		{
			JsonWriter writer = new JsonWriter();
			writer.WriteObjectStart();
			writer.WritePropertyName("cmd");
			writer.Write(CmdName);
			writer.WriteObjectEnd();
			return writer.ToString();
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson(jsonData);
		}
	}
	
	/// <summary>
	/// 更改选择。
	/// </summary>
	public class CmdChangeSelection : BaseCommand
	{
		private List<string> oldObjList = new List<string>();
		private List<string> newObjList = new List<string>();

		public CmdChangeSelection()
		{
			dirtyScene = false;
		}
		/// <summary>
		/// oldList is the selection before the change, and singleObj alone becomes the new
		/// selection.
		/// </summary>
		public CmdChangeSelection(List<BaseObject> oldList, BaseObject singleObj)
		{
			dirtyScene = false;
			for(int i = 0; i < oldList.Count; i ++)
			{
				oldObjList.Add(oldList[i].ID);
			}
			newObjList.Add(singleObj.ID);
		}
		public CmdChangeSelection(List<BaseObject> oldList, List<BaseObject> newList)
		{
			dirtyScene = false;
			for(int i = 0; i < oldList.Count; i ++)
			{
				oldObjList.Add(oldList[i].ID);
			}
			for(int i = 0; i < newList.Count; i ++)
			{
				newObjList.Add(newList[i].ID);
			}
		}
		
		public static string CmdName = "ChangeSelection";	
		/// <summary>
		/// The selection is cleared first, then only IDs that still resolve are selected. An ID
		/// whose lookup returns null is dropped, so the new selection can be shorter than
		/// newObjList. UnExecute does the same with oldObjList.
		/// </summary>
		public override void Execute ()
		{	
			Selector.Instance.ClearSelection();
			List<BaseObject> objs = new List<BaseObject>();
			for(int i = 0; i < newObjList.Count; i ++)
			{
				string id = newObjList[i];
				BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(id);
				if(obj != null)
				{
					objs.Add(obj);
				}
			}
			Selector.Instance.SelectList(objs);
		}
		
		public override void UnExecute ()
		{	
			Selector.Instance.ClearSelection();
			List<BaseObject> objs = new List<BaseObject>();
			for(int i = 0; i < oldObjList.Count; i ++)
			{
				string id = oldObjList[i];
				BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(id);
				if(obj != null)
				{
					objs.Add(obj);
				}
			}
			Selector.Instance.SelectList(objs);
		}
		
		public override string ToJson ()
		{
			JsonWriter writer = new JsonWriter();
			writer.WriteObjectStart();
			writer.WritePropertyName("cmd");
			writer.Write(CmdName);
			writer.WritePropertyName("oldObjList");
			writer.WriteArrayStart();
			for(int i = 0; i < oldObjList.Count; i++)
				writer.Write(oldObjList[i]);
			writer.WriteArrayEnd();
			writer.WritePropertyName("newObjList");
			writer.WriteArrayStart();
			for(int i = 0; i < newObjList.Count; i++)
				writer.Write(newObjList[i]);
			writer.WriteArrayEnd();
			writer.WriteObjectEnd();
			return writer.ToString();
		}
		
		public override void FromJson (JsonData jsonData)
		{
			oldObjList.Clear();
			newObjList.Clear();
			JsonData _oldData = jsonData["oldObjList"];
			for(int i = 0; i < _oldData.Count; i ++)
			{
				JsonData _dataItem = _oldData[i];
				oldObjList.Add(_dataItem.ToString());
			}
			JsonData _newData = jsonData["newObjList"];
			for(int i = 0; i < _newData.Count; i ++)
			{
				JsonData _dataItem = _newData[i];
				newObjList.Add(_dataItem.ToString());
			}
		}
	}
	/// <summary>
	/// 反转选择的对象
	/// </summary>
	public class CmdMirrorSelection : BaseCommand
	{
		private List<string> sourceIdList = new List<string>();
		/// <summary>
		/// The parameterless constructor also records the live selection, and FromJson then clears
		/// that list and replaces it with the stored IDs.
		/// </summary>
		public CmdMirrorSelection()
		{
			for(int i = 0; i < Selector.Instance.SelectedList.Count; i ++)
			{
				BaseObject bo = Selector.Instance.SelectedList[i].GetComponent<BaseObject>();
				sourceIdList.Add(bo.ID);
			}
		}
		
		public static string CmdName = "MirrorSelection";	
		/// <summary>
		/// Rotate uses its default self space, so each object turns 180 degrees about its own up
		/// axis. Undo repeats the same half turn because two half turns make a full turn: a yaw of
		/// 30 becomes 210, then 390, which is 30 again.
		/// </summary>
		public override void Execute ()
		{	
			for(int i = 0; i < sourceIdList.Count; i ++)
			{
				BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(sourceIdList[i]);
				obj.transform.Rotate(Vector3.up, 180f);
			}
		}
		
		public override void UnExecute ()
		{	
			for(int i = 0; i < sourceIdList.Count; i ++)
			{
				BaseObject obj = ObjectManager.Instance.FindObject<BaseObject>(sourceIdList[i]);
				obj.transform.Rotate(Vector3.up, 180f);
			}
		}
		
		public override string ToJson ()
		{
			JsonWriter writer = new JsonWriter();
			writer.WriteObjectStart();
			writer.WritePropertyName("cmd");
			writer.Write(CmdName);
			writer.WritePropertyName("sourceIdList");
			writer.WriteArrayStart();
			for(int i = 0; i < sourceIdList.Count; i++)
				writer.Write(sourceIdList[i]);
			writer.WriteArrayEnd();
			writer.WriteObjectEnd();
			return writer.ToString();
		}
		
		public override void FromJson (JsonData jsonData)
		{
			sourceIdList.Clear();
			JsonData _srcData = jsonData["sourceIdList"];
			for(int i = 0; i < _srcData.Count; i ++)
			{
				JsonData _dataItem = _srcData[i];
				sourceIdList.Add(_dataItem.ToString());
			}
		}
	}
	/// <summary>
	/// 添加到候选列表
	/// </summary>
	public class CmdAddToCandidate : ObjectCommand
	{
		public CmdAddToCandidate()
		{
			dirtyScene = false;
		}
		
		public override void Execute ()
		{
			List<BaseObject> objs = FindObjects();
			for(int i = 0; i < objs.Count; i ++)
			{
				BaseObject obj = objs[i];
				// Objects whose IsShown is false are skipped and never become candidates.
				if( !obj.IsShown )
					continue;
				Selector.Instance.AddCandidate(obj);
			}
		}
		
		public override void UnExecute ()
		{
			
		}
		
		public override string ToJson ()
		{
			LitJson.JsonWriter writer = new LitJson.JsonWriter();
			writer.WriteObjectStart();
			writer.WriteObjectEnd();
			return writer.ToString();
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson(jsonData);
		}
	}
	
	/// <summary>
	/// 清空候选列表
	/// </summary>
	public class CmdClearCandidate : ObjectCommand
	{
		public CmdClearCandidate()
		{
			dirtyScene = false;
		}
		
		public override void Execute ()
		{
			// No ToJson or FromJson override here, so serialization is left to the base class.
			Selector.Instance.ClearCandidate();
		}
		
		public override void UnExecute ()
		{
			
		}
	}
	
	/// <summary>
	/// 删除某候选列表
	/// </summary>
	public class CmdRemoveFromCandidate : ObjectCommand
	{
		public CmdRemoveFromCandidate()
		{
			dirtyScene = false;
		}
		
		public override void Execute ()
		{
			List<BaseObject> objs = FindObjects();
			for(int i = 0; i < objs.Count; i ++)
			{
				BaseObject obj = objs[i];
				// Every target is removed, hidden or not, unlike CmdAddToCandidate, which skips
				// hidden objects.
				Selector.Instance.RemoveCandidate(obj);
			}
		}
		
		public override void UnExecute ()
		{
			
		}
		
		public override string ToJson ()
		{
			LitJson.JsonWriter writer = new LitJson.JsonWriter();
			writer.WriteObjectStart();
			writer.WriteObjectEnd();
			return writer.ToString();
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson(jsonData);
		}
	}

	/// <summary>
	/// 允许长方形选择
	/// </summary>
	public class CmdEnableRectangleSelect : BaseCommand
	{
		/// <summary>
		/// Defaults to false, so a command whose JSON lacks an "enable" key turns rectangle and
		/// multi-select off and gives left-button input back to OrbitCamera.
		/// </summary>
		private bool enable = false;
		
		public CmdEnableRectangleSelect()
		{
			dirtyScene = false;
		}
		
		public override void Execute ()
		{
			Selector.Instance.EnableRectangle = enable;
			// The camera's left-button input is turned off while rectangle selection is on and
			// turned back on when it is off.
			OrbitCamera.Instance.enableLBInput = !enable;
			Selector.Instance.MultiSelect = enable;
		}
		
		public override void UnExecute ()
		{
			
		}
		
		public override string ToJson ()
		{
			LitJson.JsonWriter writer = new LitJson.JsonWriter();
			writer.WriteObjectStart();
			writer.WriteObjectEnd();
			return writer.ToString();
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson(jsonData);
			if(jsonData.ContainsKey("enable"))
			{
				// bool.Parse accepts "true" or "false" in any letter case and throws
				// FormatException on anything else.
				enable = bool.Parse(jsonData["enable"].ToString());
			}
		}
	}

	/// <summary>
	/// 禁止选择
	/// </summary>
	public class CmdLockSelection : BaseCommand
	{
		public CmdLockSelection()
		{
			dirtyScene = false;
		}
		
		public override void Execute ()
		{
			// Undo is empty, so it does not resume selection; CmdUnlockSelection is what sets
			// Pause back to false.
			Selector.Instance.Pause = true;
		}
		
		public override void UnExecute ()
		{
			
		}
	}

	/// <summary>
	/// 允许选择
	/// </summary>
	public class CmdUnlockSelection : BaseCommand
	{
		public CmdUnlockSelection()
		{
			dirtyScene = false;
		}
		
		public override void Execute ()
		{
			Selector.Instance.Pause = false;
		}
		
		public override void UnExecute ()
		{
			
		}
	}

	/// <summary>
	/// 添加选择对象
	/// </summary>
	public class CmdAddToSelection : ObjectCommand
	{
		public CmdAddToSelection()
		{
			dirtyScene = false;
		}
		
		public override void Execute ()
		{
			List<BaseObject> objs = FindObjects();
			for(int i = 0; i < objs.Count; i ++)
			{
				BaseObject obj = objs[i];
				// Each target found is passed to Select, with no check on whether it is already
				// selected.
				Selector.Instance.Select(obj);
			}
		}
		
		public override void UnExecute ()
		{
			
		}
	}

	/// <summary>
	/// 移除选择对象
	/// </summary>
	public class CmdRemoveFromSelection : ObjectCommand
	{
		public CmdRemoveFromSelection()
		{
			dirtyScene = false;
		}
		
		public override void Execute ()
		{
			List<BaseObject> objs = FindObjects();
			for(int i = 0; i < objs.Count; i ++)
			{
				BaseObject obj = objs[i];
				Selector.Instance.Unselect(obj);
			}
		}
		
		public override void UnExecute ()
		{
			
		}
	}

	/// <summary>
	/// 多个选择的最大数量
	/// </summary>
	public class CmdLimitRectangleSelectNum : BaseCommand
	{
		/// <summary>
		/// int.MaxValue is used when the "num" key is absent.
		/// </summary>
		private int num = int.MaxValue;
		
		public CmdLimitRectangleSelectNum()
		{
			dirtyScene = false;
		}
		
		public override void Execute ()
		{
			Selector.Instance.limitRectangleSelectNum = num;
		}
		
		public override void UnExecute ()
		{
			
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson(jsonData);
			if(jsonData.ContainsKey("num"))
			{
				// int.Parse throws on text that is not an integer, leaving num unchanged.
				num = int.Parse(jsonData["num"].ToString());
			}
		}
	}

	public class CmdEnalbeCheckRectangleUpdate : ObjectCommand
	{
		/// <summary>
		/// Read from the "enable" key, not "keep", and true when that key is absent.
		/// </summary>
		private bool keep = true;
		
		public CmdEnalbeCheckRectangleUpdate()
		{
			dirtyScene = false;
		}
		
		public override void Execute ()
		{
			Selector.Instance.EnalbeCheckRectangleUpdate = keep;
		}
		
		public override void UnExecute ()
		{
			
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson(jsonData);
			if(jsonData.ContainsKey("enable"))
			{
				keep = bool.Parse(jsonData["enable"].ToString());
			}
		}
	}
	/// <summary>
	/// 得到现在的选择
	/// </summary>
	public class CmdGetSelection : ObjectCommand
	{
		public CmdGetSelection()
		{
			dirtyScene = false;
		}
		
		public static string CmdName = "GetSelection";
		
		/// <summary>
		/// Copies the current selection into a new list of BaseObject components and stores it in
		/// toBuffer. The Selector is not changed, so UnExecute has nothing to undo.
		/// </summary>
		public override void Execute ()
		{
			List<BaseObject> objs = new List<BaseObject>();
			for(int i = 0; i < Selector.Instance.SelectedList.Count; i ++)
			{
				objs.Add(Selector.Instance.SelectedList[i].GetComponent<BaseObject>());
			}
			SaveToBuffer(toBuffer, objs);
		}
		
		public override void UnExecute ()
		{
			
		}
		
		public override string ToJson ()
		{
			// Returns an empty string rather than a JSON object.
			return string.Empty;
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson(jsonData);
		}
	}

	/// <summary>
	/// 启动多选
	/// </summary>
	public class CmdEnableMultiSelect : ObjectCommand
	{
		private bool enable = false;
		
		public CmdEnableMultiSelect()
		{
			dirtyScene = false;
		}
		
		public override void Execute ()
		{
			// Both branches set the same three flags, to the same values, that
			// CmdEnableRectangleSelect.Execute sets for the same enable value.
			if(enable)
			{
				Selector.Instance.EnableRectangle = true;
				Selector.Instance.MultiSelect = true;
				OrbitCamera.Instance.enableLBInput = false;
			}
			else
			{
				Selector.Instance.EnableRectangle = false;
				Selector.Instance.MultiSelect = false;
				OrbitCamera.Instance.enableLBInput = true;
			}
		}
		
		public override void UnExecute ()
		{
			
		}
		
		public override string ToJson ()
		{
			return string.Empty;
		}
		
		public override void FromJson (JsonData jsonData)
		{
			base.FromJson(jsonData);
			if(jsonData.ContainsKey("enable"))
				enable = bool.Parse(jsonData["enable"].ToString());
		}
	}
}
