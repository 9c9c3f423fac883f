/*
 * Command that splits named child transforms out of Placements into Placements of their own. For
 * each Placement found and each name in childNameList, every matching descendant transform is
 * moved under a new GameObject that carries the child's old name. The child itself is renamed
 * "RealObject", and the new GameObject is registered with ObjectManager as a Placement that copies
 * the source's bundle. Renderer caches are rebuilt for both the new and the source Placements, and
 * the created Placements are saved to toBuffer.
 */
using System.Collections.Generic;
using LitJson;
using Dranonor;
using UnityEngine;

namespace QuameLor
{
	public class CmdCreatePlacementFromChildren : ObjectCommand
	{
		/// <summary>
		/// Copied to each new Placement's ReceiveDataEnabled. It is false unless FromJson parses
		/// "receiveData" as true, because a failed TryParse also writes false.
		/// </summary>
		protected bool receiveData;

		protected List<string> childNameList = new List<string>();

		public CmdCreatePlacementFromChildren()
		{
		}

		public override void Execute()
		{
			List<BaseObject> sources = FindObjects();
			List<BaseObject> createdList = new List<BaseObject>();
			ObjectManager instance = ObjectManager.Instance;
			int i = 0;
			for (int count = sources.Count; i < count; i++)
			{
				int j = 0;
				for (int count2 = childNameList.Count; j < count2; j++)
				{
					string childName = childNameList[j];
					BaseObject baseObject = sources[i];
					Placement placement = baseObject as Placement;
					if (placement == null)
					{
						continue;
					}
					Transform[] componentsInChildren = baseObject.gameObject.GetComponentsInChildren<Transform>();
					foreach (Transform transform in componentsInChildren)
					{
						if (!(childName == transform.name))
						{
							continue;
						}
						string newID = instance.GenObjectID();
						GameObject gameObject = new GameObject(transform.name);
						// Moving the child under the new GameObject takes it out of the source
						// Placement's hierarchy. The loop keeps walking the array it captured
						// before the move.
						transform.parent = gameObject.transform;
						transform.name = "RealObject";
						Placement newPlacement = instance.CreateObjectFrom<Placement>(newID, baseObject.ParentObject, gameObject);
						// For example, source UserID "Desk" and child name "Lamp" give "Desk_Lamp"
						// as both the GameObject name and the UserID.
						string userID = (newPlacement.name = baseObject.UserID + "_" + childName);
						Renderer[] newRenderers = newPlacement.GetComponentsInChildren<Renderer>(true);
						newPlacement.cachedRenderers = new RendererWrapper[newRenderers.Length];
						for (int k = 0; k < newPlacement.cachedRenderers.Length; k++)
						{
							newPlacement.cachedRenderers[k] = new RendererWrapper();
							newPlacement.cachedRenderers[k].Init(newRenderers[k]);
						}
						newPlacement.BundleObj = placement.BundleObj;
						newPlacement.BundleId = placement.BundleId;
						newPlacement.UserID = userID;
						newPlacement.ReceiveDataEnabled = receiveData;
						createdList.Add(newPlacement);
					}
					// The source's cache is rebuilt after the split, so it no longer lists
					// renderers that moved to new Placements.
					Renderer[] remainingRenderers = placement.GetComponentsInChildren<Renderer>(true);
					placement.cachedRenderers = new RendererWrapper[remainingRenderers.Length];
					for (int l = 0; l < placement.cachedRenderers.Length; l++)
					{
						placement.cachedRenderers[l] = new RendererWrapper();
						placement.cachedRenderers[l].Init(remainingRenderers[l]);
					}
				}
			}
			// Nothing is saved when no child name matched.
			if (createdList.Count > 0)
			{
				SaveToBuffer(base.toBuffer, createdList);
			}
		}

		public override void UnExecute()
		{
		}

		public override string ToJson()
		{
			JsonWriter jsonWriter = new JsonWriter();
			jsonWriter.WriteObjectStart();
			jsonWriter.WriteObjectEnd();
			return jsonWriter.ToString();
		}

		public override void FromJson(JsonData jsonData)
		{
			base.FromJson(jsonData);
			if (jsonData.ContainsKey("childNameList"))
			{
				JsonData jsonData2 = jsonData["childNameList"];
				for (int i = 0; i < jsonData2.Count; i++)
				{
					string item = jsonData2[i].ToString();
					childNameList.Add(item);
				}
			}
			if (jsonData.ContainsKey("receiveData"))
			{
				bool.TryParse(jsonData["receiveData"].ToString(), out receiveData);
			}
		}
	}
}
