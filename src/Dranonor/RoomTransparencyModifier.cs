/*
 * Makes a room's floor, the floor's first child, the ceiling, the hung ceiling and the roof
 * see-through by swapping their materials for copies of a legacy transparent diffuse material, and
 * restores the originals on reset. For each room ID it keeps two five-slot lists in the same
 * order, originals in orgMatDic and copies in copyMatDic: 0 floor, 1 floor child, 2 ceiling, 3
 * hung ceiling, 4 roof. Missing parts get DefaultResources.FloorMaterial as a filler in the
 * originals list. Both lists are built on a room's first apply and reused afterwards.
 * SetTransparency only stores the alpha, which takes effect on the next apply.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
	public class RoomTransparencyModifier : Modifier
	{
		private Material transparentMat;
		private Dictionary<string, List<Material>> orgMatDic = new Dictionary<string, List<Material>>();
		private Dictionary<string, List<Material>> copyMatDic = new Dictionary<string, List<Material>>();
		public float transparency;

		private void Awake()
		{
			// Template cloned for every copy; it is created once per component.
			this.transparentMat = new Material(Shader.Find("Legacy Shaders/Transparent/Diffuse"));
		}

		protected override void applyModify(BaseObject bo)
		{
			// Only rooms are handled, and only those with ShouldBuild set.
			if (bo.ClsID != ObjectFactory.CLSID_ROOM) return;

			Room room = bo as Room;
			if (!room.ShouldBuild) return;

			string id = room.ID;
			Floor floor = room.GetFloor();
			Ceiling ceiling = room.GetCeiling();
			Roof roof = room.GetRoof();
			HungCeiling hungCeiling = room.GetHungCeiling();
			MeshRenderer floorMR = null;
			MeshRenderer ceilingMR = null;
			MeshRenderer hungCeilingMR = null;
			MeshRenderer roofMR = null;
			MeshRenderer lightMR = null;
			if (floor != null)
			{
				floorMR = floor.GetComponent<MeshRenderer>();
				// The floor's first child, if any, is the renderer kept in slot 1.
				if (floor.transform.childCount != 0)
				{
					Transform childFloor = floor.transform.GetChild(0);
					lightMR = childFloor.GetComponent<MeshRenderer>();
				}
			}
			if (ceiling != null)
			{
				ceilingMR = ceiling.GetComponent<MeshRenderer>();
			}
			if (roof != null)
			{
				roofMR = roof.GetComponent<MeshRenderer>();
			}
			if (hungCeiling != null)
			{
				hungCeilingMR = hungCeiling.GetComponent<MeshRenderer>();
			}
			// A room with none of the four main renderers is left untouched and gets no dictionary
			// entries.
			if (floorMR == null && ceilingMR == null && roofMR == null && hungCeilingMR == null)
			{
				return;
			}

			// -- 存储原始材质
			if (!orgMatDic.ContainsKey(id))
			{
				// Originals are captured only on a room's first apply; later applies reuse that
				// first capture.
				orgMatDic.Add(id, new List<Material>());
				List<Material> mats = orgMatDic[id];
				if (floorMR != null)
				{
					mats.Add(floorMR.material);
					if (lightMR != null)
					{
						mats.Add(lightMR.material);
					}
					else
					{
						mats.Add(DefaultResources.FloorMaterial);
					}
				}
				else
				{
					// Without a floor renderer, both slot 0 and slot 1 get the filler, so the slot
					// indexes stay aligned.
					mats.Add(DefaultResources.FloorMaterial);
					mats.Add(DefaultResources.FloorMaterial);
				}
				if (ceilingMR != null)
				{
					mats.Add(ceilingMR.material);
				}
				else
				{
					mats.Add(DefaultResources.FloorMaterial);
				}
				if (hungCeilingMR != null)
				{
					mats.Add(hungCeilingMR.material);
				}
				else
				{
					mats.Add(DefaultResources.FloorMaterial);
				}
				if (roofMR != null)
				{
					mats.Add(roofMR.material);
				}
				else
				{
					mats.Add(DefaultResources.FloorMaterial);
				}
			}

			// 拷贝材质, 设置材质
			if (!copyMatDic.ContainsKey(id))
			{
				copyMatDic.Add(id, new List<Material>());
				List<Material> coypMats = copyMatDic[id];
				// Five copies, one for each slot.
				coypMats.Add(new Material(transparentMat));
				coypMats.Add(new Material(transparentMat));
				coypMats.Add(new Material(transparentMat));
				coypMats.Add(new Material(transparentMat));
				coypMats.Add(new Material(transparentMat));
			}
			List<Material> orgMat = orgMatDic[id];
			List<Material> copyMat = copyMatDic[id];
			// Textures are copied only for parts that exist now; other copies keep whatever
			// texture they had.
			if (floorMR != null)
			{
				copyMat[0].mainTexture = orgMat[0].mainTexture;
				copyMat[1].mainTexture = orgMat[1].mainTexture;
			}
			if (ceilingMR != null)
			{
				copyMat[2].mainTexture = orgMat[2].mainTexture;
			}
			if (hungCeilingMR != null)
			{
				copyMat[3].mainTexture = orgMat[3].mainTexture;
			}
			if (roofMR != null)
			{
				copyMat[4].mainTexture = orgMat[4].mainTexture;
			}
			Color color = Color.white;
			// Every copy gets white with the stored alpha; for example, transparency 0.3 gives
			// (1,1,1,0.3).
			color.a = transparency;
			for (int i = 0; i < copyMat.Count; i++)
			{
				copyMat[i].color = color;
			}
			if (floorMR != null)
			{
				floorMR.material = copyMat[0];
				// The floor child gets its copy only when the floor renderer exists.
				if (lightMR != null)
				{
					lightMR.material = copyMat[1];
				}
			}
			if (ceilingMR != null)
			{
				ceilingMR.material = copyMat[2];
			}
			if (hungCeilingMR != null)
			{
				hungCeilingMR.material = copyMat[3];
			}
			if (roofMR != null)
			{
				roofMR.material = copyMat[4];
			}
		}

		/// <summary>
		/// Does nothing unless originals were recorded for this room. Both dictionary entries are
		/// kept, so a later apply reuses the same originals and copies.
		/// </summary>
		protected override void resetModify(BaseObject bo)
		{
			if (bo.ClsID != ObjectFactory.CLSID_ROOM) return;
			string id = bo.ID;
			if (orgMatDic.ContainsKey(id))
			{
				List<Material> orgMat = orgMatDic[id];
				Room room = bo as Room;
				Floor floor = room.GetFloor();
				Ceiling ceiling = room.GetCeiling();
				HungCeiling hungCeiling = room.GetHungCeiling();
				Roof roof = room.GetRoof();
				MeshRenderer floorMR = null;
				MeshRenderer ceilingMR = null;
				MeshRenderer hungCeilingMR = null;
				MeshRenderer roofMR = null;
				MeshRenderer lightMR = null;
				if (floor != null)
				{
					floorMR = floor.GetComponent<MeshRenderer>();
					if (floor.transform.childCount != 0)
					{
						Transform childFloor = floor.transform.GetChild(0);
						lightMR = childFloor.GetComponent<MeshRenderer>();
					}
				}
				if (ceiling != null)
				{
					ceilingMR = ceiling.GetComponent<MeshRenderer>();
				}
				if (hungCeiling != null)
				{
					hungCeilingMR = hungCeiling.GetComponent<MeshRenderer>();
				}
				if (roof != null)
				{
					roofMR = roof.GetComponent<MeshRenderer>();
				}
				if (floorMR == null && ceilingMR == null && roofMR == null && hungCeilingMR == null)
				{
					return;
				}
				if (floorMR != null)
				{
					floorMR.material = orgMat[0];
				}
				// Unlike in apply, the floor child is restored whenever it exists.
				if (lightMR != null)
				{
					lightMR.material = orgMat[1];
				}
				if (ceilingMR != null)
				{
					ceilingMR.material = orgMat[2];
				}
				if (hungCeilingMR != null)
				{
					hungCeilingMR.material = orgMat[3];
				}
				if (roofMR != null)
				{
					roofMR.material = orgMat[4];
				}
			}
		}

		/// <summary>
		/// Does not touch any materials; the value is used the next time applyModify runs for a
		/// room.
		/// </summary>
		public void SetTransparency(float trans)
		{
			transparency = trans;
		}
	}
}
