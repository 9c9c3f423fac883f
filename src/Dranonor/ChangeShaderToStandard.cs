/*
 * Converts materials in a built scene to Unity's Standard shader. ChangeWorld walks the buildings
 * and then the world's own plan, and ChangeBuilding and ChangeFloorPlan fan out over each object
 * list. Every path ends in one of two methods: ChangeWall converts only the given object's
 * renderer, while ChangeTransform also recurses into all children. Each renderer material whose
 * shader name lacks "Standard" is swapped for a new Standard material, which receives the old
 * textures through CopyTextures and the old color. The class keeps no state beyond its fixed
 * property-name strings.
 */
namespace Dranonor
{
	using UnityEngine;

	public class ChangeShaderToStandard
	{
		private string standardShaderName = "Standard";
		private string wallLightMapPropName = "_LightMap";
		private string standardShaderDetailAlbedoMapPropName = "_DetailAlbedoMap";
		private string straightWallShaderName = "NoLighting";
		private string standardShaderEmissionColor = "_EmissionColor";

		/// <summary>
		/// Texture properties CopyTextures tries to carry over; a name the old material lacks is
		/// skipped by its HasProperty check.
		/// </summary>
		private string[] commonTextureNames = new string[]{"_AlphaTex","_BumpMap","_BackTex","_BumpMap","_Control","_DecalTex","_Detail",
			"_DownTex","_FrontTex","_LeftTex","_LightMap","_MainTex","_RightTex","_Splat0","_Splat1","_Splat2","_Splat3","_UpTex"};

		/// <summary>
		/// World-level entry point: buildings are converted before the world's plan, and the plan
		/// is skipped when null.
		/// </summary>
		public void ChangeWorld(World world)
		{
			for (int i = 0; i < world.buildingList.Count; i++)
			{
				ChangeBuilding(world.buildingList[i]);
			}

			if(world.plan != null)
			{
				ChangeFloorPlan(world.plan);
			}
		}

		/// <summary>
		/// Floor plans go through ChangeFloorPlan, while facades and facade groups are treated as
		/// plain objects whose whole transform hierarchy is converted.
		/// </summary>
		public void ChangeBuilding(Building bd)
		{
			for (int i = 0; i < bd.planList.Count; i++)
			{
				ChangeFloorPlan(bd.planList[i]);
			}

			for (int i = 0; i < bd.facadeList.Count; i++)
			{
				BaseObject facde = bd.facadeList[i];
				ChangeBaseObject(facde);
			}
				
			for (int i = 0; i < bd.groupList.Count; i++)
			{
				BaseObject groupObject = bd.groupList[i];
				ChangeBaseObject(groupObject);
			}
		}

		public void ChangeFloorPlan( FloorPlan plan )
		{
			// Combined walls use ChangeWall, which converts only the renderer on the wall object
			// itself and applies the NoLighting light-map handling; the other combined lists below
			// go through ChangeTransform and so reach children too.
			for (int i=0;i<plan.combineWallList.Count;i++)
			{
				GameObject wall = plan.combineWallList[i];
				ChangeWall(wall);
			}

			for (int i=0;i<plan.combineCeilingList.Count;i++)
			{
				GameObject ceiling = plan.combineCeilingList[i];
				ChangeCombineObject(ceiling);
			}

			for (int i=0;i<plan.combineFloorList.Count;i++)
			{
				GameObject floor = plan.combineFloorList[i];
				ChangeCombineObject(floor);
			}

			for (int i=0;i<plan.combineRoofList.Count;i++)
			{
				GameObject roof = plan.combineRoofList[i];
				ChangeCombineObject(roof);
			}

			for (int i=0;i<plan.combinePlacementList.Count;i++)
			{
				GameObject placement = plan.combinePlacementList[i];
				ChangeCombineObject(placement);
			}

			for (int i=0;i<plan.placementList.Count;i++)
			{
				BaseObject placementObj = plan.placementList[i];
				ChangeBaseObject(placementObj);
			}

			for (int i=0;i<plan.doorOrWindowList.Count;i++)
			{
				BaseObject doorOrWindowObj = plan.doorOrWindowList[i];
				ChangeBaseObject(doorOrWindowObj);
			}

			// Groups nest, so ChangePlacementGroup recurses through sub-groups.
			for (int i=0;i<plan.groupList.Count;i++)
			{
				PlacementGroup placementGroup = plan.groupList[i];

				ChangePlacementGroup(placementGroup);
			}

			// Each room contributes its ceiling, hung ceiling, roof and floor objects, each
			// converted through its transform.
			for (int i = 0; i < plan.roomList.Count; i++)
			{
				Room room = plan.roomList[i];

				ChangeBaseObject(room.GetCeiling());

				ChangeBaseObject(room.GetHungCeiling ());

				ChangeBaseObject(room.GetRoof());

				ChangeBaseObject(room.GetFloor());
			}

			for(int i=0 ;i<plan.curveLineList.Count;i++)
			{
				CurveLine line = plan.curveLineList [i];
				ChangeBaseObject(line);
			}

			for(int i=0 ;i<plan.arrowDataLineList.Count;i++)
			{
				CurveLine line = plan.arrowDataLineList [i];
				ChangeBaseObject(line);
			}

			for(int i=0 ;i<plan.arrowLineList.Count;i++)
			{
				CurveLine line = plan.arrowLineList [i];
				ChangeBaseObject(line);
			}

			for(int i=0 ;i<plan.pipeLineList.Count;i++)
			{
				PipeLine line = plan.pipeLineList [i];
				ChangeBaseObject(line);
			}

			for(int i=0 ;i<plan.leakWaterLineList.Count;i++)
			{
				LeakWaterLine line = plan.leakWaterLineList [i];
				ChangeBaseObject(line);
			}

			for(int i=0 ;i<plan.routeList.Count;i++)
			{
				Route route = plan.routeList[i];
				ChangeBaseObject(route);
			}
		}

		/// <summary>
		/// Depth-first: a group's own placements are converted before its sub-groups are entered.
		/// </summary>
		public void ChangePlacementGroup(PlacementGroup group )
		{
			for (int i=0;i<group.placementList.Count;i++)
			{
				Placement placement = group.placementList[i];
				ChangeBaseObject(placement);
			}

			for (int i=0;i<group.groupList.Count;i++)
			{
				PlacementGroup subGroup = group.groupList[i];
				ChangePlacementGroup(subGroup);
			}
		}

		public void ChangeBaseObject(BaseObject baseObj)
		{
			Transform tr = baseObj.transform;
			ChangeTransform( tr );
		}

		public void ChangeWall(GameObject wall)
		{
			Renderer renderer = wall.GetComponent<Renderer>();
			if( renderer!= null )
			{
				// Renderer.materials hands back an array of this renderer's material instances,
				// and replacements only take effect once the array is assigned back at the end.
				Material[] oldMats = renderer.materials;
				Material[] newMats = new Material[oldMats.Length];
				for(int i=0;i<oldMats.Length ;i++)
				{
					Material oldMat = oldMats[i];

					// Substring match on the shader name: "Standard (Specular setup)" contains
					// "Standard" and is kept, while "Legacy Shaders/Diffuse" gives -1 and is
					// replaced.
					if(oldMat.shader.name.IndexOf(standardShaderName) == -1 )
					{
						Material newMat = new Material(Shader.Find(standardShaderName));

						CopyTextures(oldMat,ref newMat);

						if( oldMat.HasProperty("_Color"))
							newMat.color = oldMat.color;

						// For walls whose shader name contains NoLighting, the old _LightMap
						// texture is moved into the Standard detail albedo slot so it is not lost.
						if(oldMat.shader.name.IndexOf(straightWallShaderName)!=-1 )
						{
							Texture mainTexture = oldMat.GetTexture(wallLightMapPropName);

							newMat.SetTexture(standardShaderDetailAlbedoMapPropName, mainTexture);
							newMat.SetFloat(standardShaderEmissionColor, 0.5f);
						}

						oldMats[i] = newMat;
					}
				}
				renderer.materials = oldMats;
			};
		}

		/// <summary>
		/// Performs the same replacement as ChangeWall without the light-map branch, then repeats
		/// it for every child, so one root converts its whole hierarchy.
		/// </summary>
		public void ChangeTransform( Transform tr )
		{
			Renderer renderer = tr.GetComponent<Renderer>();
			if( renderer!= null )
			{
				Material[] oldMats = renderer.materials;
				Material[] newMats = new Material[oldMats.Length];
				for(int i=0;i<oldMats.Length ;i++)
				{
					Material oldMat = oldMats[i];

					if(oldMat.shader.name.IndexOf(standardShaderName) == -1 )
					{
						Material newMat = new Material(Shader.Find(standardShaderName));

						CopyTextures(oldMat,ref newMat);

						if( oldMat.HasProperty("_Color"))
							newMat.color = oldMat.color;

						oldMats[i] = newMat;
					}
				}
				renderer.materials = oldMats;
			};

			if(tr.childCount !=0 )
			{
				for( int i=0 ;i<tr.childCount ;i++)
				{
					Transform child = tr.GetChild(i);

					ChangeTransform(child);
				}
			}
		}


		public void ChangeCombineObject(GameObject obj)
		{
			Transform tr = obj.transform;

			ChangeTransform(tr);
		}

		/// <summary>
		/// Copies each listed texture present on the old material into the new one, plus a _Cube
		/// cubemap when present. A texture that is null or unnamed is logged and not copied, which
		/// leaves that slot of the new material unset.
		/// </summary>
		void CopyTextures(Material material,ref Material newMat)
		{
			foreach(string propName in commonTextureNames)
			{
				if (string.IsNullOrEmpty(propName))
					continue;

				if (!material.HasProperty(propName))
					continue;

				var texture = (Texture2D)material.GetTexture(propName);

				if (texture==null || string.IsNullOrEmpty(texture.name))
				{
					Debug.Log ("!!Texture reference name is blank");
				} 
				else
				{
					newMat.SetTexture(propName, texture );
				}
			}

			if (material.HasProperty("_Cube"))
			{
				var prop = (Cubemap)material.GetTexture("_Cube");
				newMat.SetTexture("_Cube",prop);
			}

		}
	}
}
