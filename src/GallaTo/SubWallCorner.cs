/*
 * A wall corner owned by a parent Wall instead of a floor plan. It registers in the wall's
 * subCornerList under subCornerRoot and keeps its height at the wall's y. Its core local position
 * is measured from the wall's own parent.
 */
using UnityEngine;
using LitJson;
using Dranonor;
using System.Collections.Generic;

namespace GallaTo
{
public class SubWallCorner : WallCorner
{
	public SubWallCorner():base()
	{
	}

	private void Awake()
	{
		// Set on Awake so the corner never blocks raycasts, whatever its later pick state.
		gameObject.layer = Global.LayerMaskIgnoreRaycast;
	}

	public override Vector3 Position
	{
		// Unlike the base getter, this one has no mIsLoaded branch: the transform is read and
		// written into the core data on every access.
		get
		{
			Vector3 pos = Vector3.zero;
			if (trans == null)
			{
				trans = transform;
			}
			pos =trans.position;

            CoreWallCorner.Position = pos;        
            CoreWallCorner.LocalPosition = pos - ParentObject.ParentObject.transform.position;

			return pos;
		}
		set
		{
			value.y = ParentObject.transform.position.y;
			transform.position = value;

            CoreWallCorner.Position = value;
            CoreWallCorner.LocalPosition = value - ParentObject.ParentObject.transform.position;
		}
	}

	protected override void NotifyParentChanged()
	{
		Wall wall = parentObject as Wall;
		wall.subCornerList.Add(this);
		transform.parent = wall.subCornerRoot;
	}

	public override void Clear()
	{
		// Destroys the attached walls that Walls counts and the marker prefab, then leaves the
		// wall's corner registry.
		for (int i = 0; i < Walls.Count; i++)
		{
			ObjectManager.Instance.DestroyObject(Walls[i]);
		}

		GameObject.Destroy(mPrefab);
		Wall wall = parentObject as Wall;
		wall.subCornerList.Remove(this);
		transform.parent = null;
	}
}
}
