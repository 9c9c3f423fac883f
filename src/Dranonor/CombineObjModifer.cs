/*
 * Makes the merged meshes of a floor plan transparent by giving each one copy materials cloned
 * from a legacy transparent diffuse template, and puts the recorded originals back on reset.
 * applyModify and resetModify walk the same six lists of merged objects in the same order and call
 * the per-object helpers. Those helpers share two dictionaries keyed by GameObject instance ID.
 * Objects of any other class are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
	public class CombineObjModifer : Modifier
	{
		//增加了一个透明的材质
		private Material transparentMat;
		/// <summary>
		/// Alpha for the copies, read only when applyModify runs, so SetTransparency has no visible
		/// effect until the next apply.
		/// </summary>
		public float transparency = 0;
		private Dictionary<int, Material[]> orgMatDic = new Dictionary<int, Material[]> ();
		private Dictionary<int, Material[]> copyMatDic = new Dictionary<int, Material[]> ();


		/// <summary>
		/// Template that each material slot's copy is cloned from; created once per modifier.
		/// </summary>
		void Awake ()
		{
			transparentMat = new Material(Shader.Find("Legacy Shaders/Transparent/Diffuse"));
		}

		protected override void applyModify (BaseObject bo)
		{
			if (bo.ClsID != BaseObject.CLASS_ID.FLOOR_PLAN) {
				return;
			}
			
			FloorPlan floor = bo as FloorPlan;
			List<GameObject> combineWallList = floor.combineWallList;
			// 天花板合并后的OBJ
			List<GameObject> combineCeilingList = floor.combineCeilingList;
			// 屋顶合并后的OBJ
			List<GameObject> combineRoofList = floor.combineRoofList;
			// 地板合并后的Obj
			List<GameObject> combineFloorList = floor.combineFloorList;
			// 放置物合并后的OBJ
			List<GameObject> combinePlacementList = floor.combinePlacementList;
			// 楼层内的放置点组
			List<PlacementGroup> grouplist = floor.groupList;
			
			// Placement-group merged objects come first, then placements, walls, ceilings, roofs
			// and floors.
			for (int i = 0; i < grouplist.Count; i++) {
				List<GameObject> groupCombineObjList = grouplist[i].combineGroupObjList;
				for (int j=0; j < groupCombineObjList.Count; j++) {
					this.ApplyCombineObjModify (groupCombineObjList[j]);
				}
			}
			for (int k = 0; k < combinePlacementList.Count; k++) {
				this.ApplyCombineObjModify (combinePlacementList[k]);
			}
			
			for (int i=0; i < combineWallList.Count; i++) {
				this.ApplyCombineObjModify (combineWallList[i]);
			}
			
			for (int j=0; j < combineCeilingList.Count; j++) {
				this.ApplyCombineObjModify (combineCeilingList[j]);
			}
			for (int k=0; k < combineRoofList.Count; k++) {
				this.ApplyCombineObjModify (combineRoofList[k]);
			}
			for (int q=0; q < combineFloorList.Count; q++) {
				this.ApplyCombineObjModify (combineFloorList[q]);
			}
		} 
		
		private void ApplyCombineObjModify (GameObject combineObj)
		{
			Color _color = Color.white;
			_color.a = transparency;
			GameObject gobj = combineObj;
			int objId = gobj.GetInstanceID ();
			MeshRenderer rend = gobj.GetComponent<MeshRenderer> ();
			// The renderer may sit on the first child when the merged object itself has none;
			// other children are not touched.
			if (rend == null && gobj.transform.childCount != 0) {
				rend = gobj.transform.GetChild (0).GetComponent<MeshRenderer> ();
			}
			//记录原材质			
			if (!orgMatDic.ContainsKey (objId)) {
				orgMatDic.Add (objId, new Material[rend.materials.Length]);
				Material[] orgMatArr = orgMatDic [objId];
				orgMatDic [objId] = rend.materials;
			}
			
			// One copy per material slot, cloned from the template once; later applies reuse them.
			if (!copyMatDic.ContainsKey (objId)) {
				copyMatDic.Add (objId, new Material[rend.materials.Length]);
				Material[] copyMatArr = copyMatDic [objId];
				for (int i=0; i<copyMatArr.Length; i++) {
					copyMatArr [i] = new Material (transparentMat);
				}
			}
			
			Material[] copyMats = copyMatDic [objId];
			Material[] orgMats = orgMatDic [objId];
			// Every apply recolours the copies white with the current alpha and the matching
			// original texture; for example, transparency 0.3 gives (1, 1, 1, 0.3).
			for (int i=0; i<copyMats.Length; i++) {
				Material mat = copyMats [i];
				mat.color = _color;
				mat.mainTexture = orgMats [i].mainTexture;
			}
			rend.materials = copyMats;
		}
		
		
		/// <summary>
		/// Puts the recorded array back on the renderer found by the same first-child rule as
		/// apply.
		/// </summary>
		private void ResetCombineObjModify (GameObject combineObj)
		{
			GameObject gobj = combineObj;
			int objId = gobj.GetInstanceID ();
			MeshRenderer rend = gobj.GetComponent<MeshRenderer> ();
			if (rend == null && gobj.transform.childCount != 0) {
				rend = gobj.transform.GetChild (0).GetComponent<MeshRenderer> ();
			}
			// Objects that were never applied have no record and are left as they are.
			if (!orgMatDic.ContainsKey (objId)) {
				return;
			}
			Material[] orgMats = orgMatDic [objId];
			rend.materials = orgMats;
		}

		
		protected override void resetModify (BaseObject bo)
		{
			if (bo.ClsID != BaseObject.CLASS_ID.FLOOR_PLAN) {
				return;
			}
			
			FloorPlan floor = bo as FloorPlan;
			List<GameObject> combineWallList = floor.combineWallList;
			// 天花板合并后的OBJ
			List<GameObject> combineCeilingList = floor.combineCeilingList;
			// 屋顶合并后的OBJ
			List<GameObject> combineRoofList = floor.combineRoofList;
			// 地板合并后的Obj
			List<GameObject> combineFloorList = floor.combineFloorList;
			// 放置物合并后的OBJ
			List<GameObject> combinePlacementList = floor.combinePlacementList;
			// 楼层内的放置点组
			List<PlacementGroup> grouplist = floor.groupList;
			
			for (int i=0; i < grouplist.Count; i++) {
				List<GameObject> groupCombineObjList = grouplist[i].combineGroupObjList;
				for (int j=0; j < groupCombineObjList.Count; j++) {
					this.ResetCombineObjModify (groupCombineObjList[j]);
				}
			}
			for (int k=0; k < combinePlacementList.Count; k++) {
				this.ResetCombineObjModify (combinePlacementList[k]);
			}
			for (int i=0; i<combineWallList.Count; i++) {
				this.ResetCombineObjModify (combineWallList[i]);
			}
			
			for (int j=0; j<combineCeilingList.Count; j++) {
				this.ResetCombineObjModify (combineCeilingList[j]);
			}
			for (int k=0; k<combineRoofList.Count; k++) {
				this.ResetCombineObjModify (combineRoofList[k]);
			}
			for (int q=0; q<combineFloorList.Count; q++) {
				this.ResetCombineObjModify (combineFloorList[q]);
			}
		}
		
		public void SetTransparency (float trans)
		{
			this.transparency = trans;
		}
	}
}
