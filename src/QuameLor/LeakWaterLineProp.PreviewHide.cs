/*
 * Exposes a preview-hide flag for the target, read from and stored in the scene loader's display
 * setting under the target's ID.
 */
using System;

using UnityEngine;

using Dranonor;

namespace QuameLor{

	public partial class LeakWaterLineProp: ObjectProp
	{
		[Prop("预览时隐藏")]
		public bool PreviewHide
		{
			get { return SceneLoader.Instance.GetDisplaySetting().GetHidden(this.target.ID);}
			set
			{
				SceneLoader.Instance.GetDisplaySetting().SetHidden(target.ID, value);
			}
		}
	}
}
