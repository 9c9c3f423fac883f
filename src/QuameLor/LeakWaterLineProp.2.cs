using System;

using UnityEngine;

using Dranonor;

namespace QuameLor{

	[Beebyte.Obfuscator.Skip]
	public class LeakWaterLineProp: ObjectProp
	{
		LeakWaterLine target;
		public string Title = "漏水线属性设置";

		string tempID;

		public LeakWaterLineProp(LeakWaterLine line)
		{
			SetTarget(line);
		}
		public void SetTarget(LeakWaterLine line)
		{
			if(line != null)
			{
				// Reloading only on a new target keeps unsaved text when the same line is selected
				// again.
				if(target != line)
				{
					target = line;
					this.tempID = target.UserID;
				}
			}
		}
		public override void Reset ()
		{
			target = null;
			this.tempID = string.Empty;
		}
		[Prop("自定义ID", "EditEndUseID")]
		public string UserID
		{
			get
			{
				return this.tempID;
			}
			set
			{
				this.tempID = value;
			}
		}
		/// <summary>
		/// Commits an edited ID, and the returned value is what the field shows. Blank or
		/// whitespace-only input clears the ID. An ID held by another object is refused: that
		/// object flashes and the current ID is shown again.
		/// </summary>
		public object EditEndUseID(object uid)
		{
			string uidStr = ((string) uid).Trim();
			if(string.IsNullOrEmpty(uidStr))
			{
				if( target.UserID != uidStr)
				{
					ObjCommands cmd = new CmdChangeUserID(target, string.Empty);
					Dranonor.CommandManager.Instance.Execute(cmd);
				}
				return uid;
			}
			BaseObject other = UserObjectManager.Instance.FindObject(uidStr);
			if(other == null)
			{
				if(target.UserID != uidStr)
				{
					ObjCommands cmd = new CmdChangeUserID(target, uidStr);
					Dranonor.CommandManager.Instance.Execute(cmd);
					return uid;
				}
			}
			else if( other != target)
			{
				if(InfoPushPanel.Instance != null)
				{
					InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + uidStr, 3f);
				}
				else
				{
					UnityEngine.Debug.Log("存在同名的UserID : " + uidStr);
				}
				ColorFlash cf = other.gameObject.AddComponent<ColorFlash>();
				cf.id = other.ID;
			}
			return target.UserID;
		}
		[Prop("预览时隐藏")]
		public bool PreviewHide
		{
			get { return SceneLoader.Instance.GetDisplaySetting().GetHidden(this.target.ID);}
			set
			{
				SceneLoader.Instance.GetDisplaySetting().SetHidden(target.ID, value);
			}
		}
		[Prop("预览时可选")]
		public bool PickEnabled
		{
			get { return SceneLoader.Instance.GetDisplaySetting().GetPickable(this.target.ID);}
			set
			{
				SceneLoader.Instance.GetDisplaySetting().SetPickable(this.target.ID, value);
			}
		}
	}
}
