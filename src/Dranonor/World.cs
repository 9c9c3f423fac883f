/*
 * World is the scene root: Awake publishes the instance as World.current and creates a Buildings
 * child transform. Build creates the FloorPlan once through BuildSelf and then builds each
 * building. Clear destroys the buildings and the plan so that a later Build starts over, and
 * buildings exposes the building list to the script engine.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jurassic.Library;
using LitJson;
namespace Dranonor {
public class World : BaseObject {
	public static World current = null;
	public override string Cls
	{
		get {
			return "World";
		}
	}

	public override int ClsID{
		get {
			return ObjectFactory.CLSID_WORLD;
		}
	}

	public override string TagString {
		get {
			return typeof(World).Name;
		}
	}

	void Awake() {
		this.name = typeof(World).Name;
		current = this;
		buildingRoot = new GameObject("Buildings").transform;
		buildingRoot.parent = this.transform;
	}

	public override void Build() {
		BuildSelf();

		for (int i = 0; i < buildingList.Count; i++) {
			var bd = buildingList[i];
			bd.Build();
		}
		inited = true;
		BuildAfterCallback();
	}

	public void BuildSelf() {
		// inited makes this a no-op after the first call, until Clear resets it.
		if (inited) {
			return;
		}

		if (plan == null) {
			plan = manager.CreateObject<FloorPlan>(manager.GenObjectID(), this);
			plan.IsInner = false;
		}
		plan.BuildParam("FloorPlan", 0f);
		inited = true;
	}

	public override void Clear() {
		base.Clear();
		// base.Clear runs even when nothing was built; in that case the teardown below is skipped.
		if (!inited) {
			return;
		}
		for (int i = buildingList.Count - 1; i >= 0; i--) {
			var bd = buildingList[i];
			bd.transform.parent = null;
			manager.DestroyObject(bd.ID);
		}
		buildingList.Clear();

		manager.DestroyObject(plan.ID);
		// Setting plan to null makes the next BuildSelf create a new plan with a fresh ID.
		plan = null;
		inited = false;
	}

	public void LoadSelfJson(JsonData jsonData) {
		base.LoadJson(jsonData);
		World.current = this;
	}

	public Transform buildingRoot;
	public List<Building> buildingList = new List<Building>();
	public FloorPlan plan;
	#region UIDProperty
	private ArrayInstance buildingsJurArray;

	public ArrayInstance buildings
	{
		get {
			// The script array is built on the first read and then cached, so buildings added to
			// buildingList later are not in it.
			if (buildingsJurArray == null) {
				buildingsJurArray = JSManager.Instance.engine.Array.Construct();
				for (uint i = 0; i < buildingList.Count; i++) {
					buildingsJurArray.SetPropertyValue(i, buildingList[(int)i].jsObject, false);
				}
			}
			return buildingsJurArray;
		}
	}
	#endregion
}
} //namespace
