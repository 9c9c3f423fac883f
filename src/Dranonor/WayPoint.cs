/*
 * A waypoint is a node in a directed graph whose links are stored as lists of neighbor IDs: inPts
 * for incoming links and outPts for outgoing ones. Each waypoint draws its outgoing edges with a
 * LineRenderer and looks neighbors up through ObjectManager, so editing a link redraws the lines
 * it affects. A nested memento snapshots and restores the name, ID, position and links, and
 * SaveJson and LoadJson persist the same data. WayEdge tests whether a point lies near the segment
 * between two waypoints.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor {
public class WayPoint : BaseObject {
	public override string Cls
	{
		get {
			return "WayPoint";
		}
	}

	public override int ClsID{
		get {
			return ObjectFactory.CLSID_WAYPOINT;
		}
	}

	public override string TagString {
		get {
			return typeof(WayPoint).Name;
		}
	}

	public class WayPointMemento : IMemento {
		private string _id;
		private string _parentId;
		private Vector3 _pos;
		private string _name;
		private List<string> _inPts = new List<string>();
		private List<string> _outPts = new List<string>();

		public WayPointMemento() {
		}

		/// <summary>
		/// The link lists are copied into the memento, so later edits to the waypoint do not change
		/// the snapshot. The parent must already be set, because its ID is read here.
		/// </summary>
		public WayPointMemento(WayPoint wp) {
			_name = wp.name;
			_id = wp.ID;
			_parentId = wp.ParentObject.ID;
			_pos = wp.transform.localPosition;

			_inPts.Clear();
			_inPts.AddRange(wp.inPts);
			_outPts.Clear();
			_outPts.AddRange(wp.outPts);
		}

		public string GetID() {
			return _id;
		}

		public string GetParentID() {
			return _parentId;
		}

		public string MementoType() {
			return typeof(WayPoint).Name;
		}

		public void SerializeToJson(JsonWriter jsonWriter) {
			jsonWriter.WritePropertyName("type");
			jsonWriter.Write(2);
			jsonWriter.WritePropertyName("id");
			jsonWriter.Write(_id);
			jsonWriter.WritePropertyName("pID");
			jsonWriter.Write(_parentId);
			jsonWriter.WritePropertyName("name");
			jsonWriter.Write(_name);

			jsonWriter.WritePropertyName("pos");
			jsonWriter.Write(StringConverter.ToString(_pos));

			// Memento keys are "_inPts" and "_outPts", unlike the "inPts" and "outPts" keys that
			// SaveJson writes, so each format is read only by its own loader.
			jsonWriter.WritePropertyName("_inPts");
			jsonWriter.WriteArrayStart();
			for (int i = 0; i < _inPts.Count; i++) {
				jsonWriter.Write(_inPts[i]);
			}
			jsonWriter.WriteArrayEnd();

			jsonWriter.WritePropertyName("_outPts");
			jsonWriter.WriteArrayStart();
			for (int i = 0; i < _outPts.Count; i++) {
				jsonWriter.Write(_outPts[i]);
			}
			jsonWriter.WriteArrayEnd();
		}

		public void DeseriallizeFromJson(JsonData jsonData) {
			_name = jsonData["name"].ToString();
			_id = jsonData["id"].ToString();
			_parentId = jsonData["pID"].ToString();
			_pos = StringConverter.ParseVector3(jsonData["pos"].ToString());
			_inPts.Clear();
			_outPts.Clear();
			var inPts = jsonData["_inPts"];
			for (int i = 0; i < inPts.Count; i++) {
				var inId = inPts[i];
				_inPts.Add(inId.ToString());
			}
			var outPts = jsonData["_outPts"];
			for (int i = 0; i < outPts.Count; i++) {
				var outId = outPts[i];
				_outPts.Add(outId.ToString());
			}
		}

		public void Restore(WayPoint wp) {
			wp.name = _name;
			wp.ID = _id;
			// Only the pos field is set here; Build is what copies pos onto the transform.
			wp.pos = _pos;
			// The memento's own lists are assigned, so afterwards the waypoint and this memento
			// share the same list objects.
			wp.inPts = _inPts;
			wp.outPts = _outPts;
		}
	}

	public override IMemento CreateMemento() {
		var memt = new WayPoint.WayPointMemento(this);
		return memt;
	}

	public override void RestoreMemento(IMemento mem) {
		var wpMemt = mem as WayPoint.WayPointMemento;
		wpMemt.Restore(this);
	}

	protected override void NotifyParentChanged() {
		// The parent must be a FloorPlan. The waypoint is moved under its wayPointRoot and added
		// to its wayPointList, and Clear removes that list entry.
		var plan = parentObject as FloorPlan;
		this.transform.parent = plan.wayPointRoot;
		plan.wayPointList.Add(this);
	}

	public void BuildByParam(string name, Vector3 p) {
		this.name = name;
		pos = p;
		Build();
	}

	public override void Build() {
		this.transform.localPosition = pos;

		//Create
		wpBody = Instantiate(WayPointManager.Instance.wayPointPrefab) as GameObject;
		wpBody.transform.parent = this.transform;
		wpBody.transform.localPosition = Vector3.zero;
		WayPointManager.Instance.wayPoints.Add(this);

		lineRenderer = this.gameObject.AddComponent<LineRenderer>();
		// The line renderer starts with no vertices and zero width; ResetEdgeRender sets the
		// vertices and a width of 0.1.
		lineRenderer.SetVertexCount(0);
		lineRenderer.SetWidth(0, 0);

		BuildAfterCallback();
	}

	public override void Clear() {
		base.Clear();
		var plan = parentObject as FloorPlan;
		plan.wayPointList.Remove(this);
		WayPointManager.Instance.wayPoints.Remove(this);
	}

	public override void OnSelect() {
		base.OnSelect();
	}

	public override void OnDeselect() {
		base.OnDeselect();
	}

	public override void Show(bool bShow) {
		isShown = bShow;
		if (wpBody != null) {
			if (bShow) {
				wpBody.SetActive(true);
				lineRenderer.enabled = true;
				// Depth 1 redraws this waypoint's outgoing edges and also those of each incoming
				// neighbor, whose lines end at this point.
				this.ResetEdgeRender(1);
			} else {
				wpBody.SetActive(false);
				lineRenderer.enabled = false;
			}
		}
	}

	public override BaseObject Clone(string cloneId, BaseObject parentObj) {
		// The clone gets copies of the link lists, which name the same neighbor IDs, but the
		// neighbors' own lists are not updated to point back at the clone.
		var wp = this.manager.CreateObject<WayPoint>(cloneId, parentObj);
		wp.name = this.name;
		wp.pos = this.pos;
		wp.inPts.AddRange(inPts);
		wp.outPts.AddRange(outPts);
		return wp;
	}

	public override void SetPickEnabled(bool bEnable) {
		if (isPickEnabled == bEnable) {
			return;
		}
		isPickEnabled = bEnable;
	}

	public override void SaveJson(JsonWriter jsonWriter) {
		jsonWriter.WritePropertyName("name");
		jsonWriter.Write(this.name);

		jsonWriter.WritePropertyName("pos");
		// The transform's current local position is saved rather than the pos field.
		jsonWriter.Write(StringConverter.ToString(this.transform.localPosition));

		jsonWriter.WritePropertyName("outPts");
		jsonWriter.WriteArrayStart();
		for (int i = 0; i < outPts.Count; i++) {
			jsonWriter.Write(outPts[i]);
		}
		jsonWriter.WriteArrayEnd();

		jsonWriter.WritePropertyName("inPts");
		jsonWriter.WriteArrayStart();
		for (int i = 0; i < inPts.Count; i++) {
			jsonWriter.Write(inPts[i]);
		}
		jsonWriter.WriteArrayEnd();
	}

	public override void LoadJson(JsonData jsonData) {
		this.name = jsonData["name"].ToString();
		this.pos = StringConverter.ParseVector3(jsonData["pos"].ToString());
		JsonData outArray = jsonData["outPts"];
		JsonData inArray = jsonData["inPts"];
		outPts.Clear();
		inPts.Clear();
		// A value that is not an array leaves its list empty. The position stays only in pos until
		// Build applies it.
		if (outArray.IsArray) {
			for (int i = 0; i < outArray.Count; ++i) {
				outPts.Add((string)outArray[i]);
			}
		}
		if (inArray.IsArray) {
			for (int i = 0; i < inArray.Count; ++i) {
				inPts.Add((string)inArray[i]);
			}
		}
	}

	#region Property
	private bool bJump = false;
	public List<string> inPts = new List<string>();
	public List<string> outPts = new List<string>();
	private TextMesh textMesh;
	private Vector3 pos;
	private LineRenderer lineRenderer;
	private GameObject wpBody;
	public float RotSpeed = 50f;

	void Start() {
		bJump = false;
		textMesh = transform.GetComponentInChildren<TextMesh>();
		SetName(this.name);
	}

	void Update() {
		// The waypoint spins about the vertical axis at RotSpeed degrees per second, so at 50 a
		// full turn takes 7.2 s.
		transform.Rotate(new Vector3(0, RotSpeed * Time.deltaTime, 0));
	}

	public void SetName(string strName) {
		this.name = strName;
		if (textMesh) {
			textMesh.text = this.name;
		}
	}

	public void SetJump(bool jump) {
		bJump = jump;
		if (!bJump) {
			transform.position = new Vector3(transform.position.x, 0, transform.position.z);
		}
	}

	public bool AddInPoint(WayPoint wp) {
		// A duplicate link returns false. No redraw is needed, because incoming edges are drawn by
		// the other waypoint.
		if (inPts.Contains(wp.ID)) {
			return false;
		}
		inPts.Add(wp.ID);
		return true;
	}

	public bool AddOutPoint(WayPoint wp) {
		if (outPts.Contains(wp.ID)) {
			return false;
		}
		outPts.Add(wp.ID);
		this.ResetEdgeRender(0);
		return true;
	}

	public bool AddNeighborsPoint(WayPoint wp) {
		// Only this waypoint's lists change, so the other waypoint must be linked separately. The
		// result is true even when both links already existed.
		AddInPoint(wp);
		AddOutPoint(wp);
		return true;
	}

	public bool RemoveInPoint(WayPoint wp) {
		return inPts.Remove(wp.ID);
	}

	public bool RemoveOutPoint(WayPoint wp) {
		var result = outPts.Remove(wp.ID);
		this.ResetEdgeRender(0);
		return result;
	}

	public bool RemoveNeighborsPoint(WayPoint wp) {
		RemoveInPoint(wp);
		RemoveOutPoint(wp);
		return true;
	}

	public void Clear(bool bIn, bool bOut) {
		if (bIn) {
			// Each incoming neighbor drops this waypoint from its outgoing list, which also
			// redraws that neighbor's lines; FindObject must resolve every listed ID.
			for (int i = 0; i < inPts.Count; i++) {
				var pWayPoint = ObjectManager.Instance.FindObject<WayPoint>(inPts[i]);
				pWayPoint.RemoveOutPoint(this);
			}
		}
		if (bOut) {
			for (int i = 0; i < outPts.Count; i++) {
				var pWayPoint = ObjectManager.Instance.FindObject<WayPoint>(outPts[i]);
				pWayPoint.RemoveInPoint(this);
			}
		}
		// Both lists are emptied whatever the flags, so a false flag only skips updating the
		// neighbors on that side.
		inPts.Clear();
		outPts.Clear();
	}

	public void ResetEdgeRender(int updateDepth) {
		var lr = this.GetComponent<LineRenderer>();
		// Each outgoing edge takes two vertices, both raised one unit. With outPts A and B the
		// strip runs this, A, this, B, so the joining segments retrace edges and the lines form a
		// star from this point.
		lr.SetVertexCount(outPts.Count * 2);
		lr.SetWidth(0.1f, 0.1f);
		int startIdx = 0;
		for (int i = 0; i < outPts.Count; i++) {
			var wp = ObjectManager.Instance.FindObject<WayPoint>(outPts[i]);
			lr.SetPosition(startIdx++, this.transform.position + new Vector3(0f, 1f, 0f));
			lr.SetPosition(startIdx++, wp.transform.position + new Vector3(0f, 1f, 0f));
		}

		if (updateDepth > 0) {
			// Depth counts down, so from 1 the incoming neighbors redraw at 0 and the recursion
			// stops there.
			updateDepth--;
			for (int i = 0; i < inPts.Count; i++) {
				var wp = ObjectManager.Instance.FindObject<WayPoint>(inPts[i]);
				wp.ResetEdgeRender(updateDepth);
			}
		}
	}
	#endregion
}

public class WayEdge {
	public WayPoint startWP, endWP;

	public WayEdge(WayPoint wpStart, WayPoint wpEnd) {
		startWP = wpStart;
		endWP = wpEnd;
	}

	public bool PointOnLine(Vector3 pos) {
		var sPos = startWP.transform.position + new Vector3(0f, 1f, 0f);
		var ePos = endWP.transform.position + new Vector3(0f, 1f, 0f);

		// The magnitude of (pos-s)x(pos-e) equals the distance to the line times |e-s|, so dis is
		// the squared distance from pos to the infinite line; below 0.1 means within about 0.316.
		// For s=(0,1,0), e=(10,1,0) and pos=(5,1.2,0), dis = 4/100 = 0.04, so the point passes.
		var dis = Vector3.Cross(pos - sPos, pos - ePos).sqrMagnitude / (ePos - sPos).sqrMagnitude;
		if (dis < 0.1f) {
			// The box checks keep the hit between the endpoints rather than anywhere on the
			// extended line, widened by the threshold distance.
			var margin = Mathf.Sqrt(0.1f);
			var MinX = Mathf.Min(sPos.x, ePos.x);
			var MaxX = Mathf.Max(sPos.x, ePos.x);
			if (pos.x < MinX - margin || pos.x > MaxX + margin) {
				return false;
			}

			var MinY = Mathf.Min(sPos.y, ePos.y);
			var MaxY = Mathf.Max(sPos.y, ePos.y);
			if (pos.y < MinY - margin || pos.y > MaxY + margin) {
				return false;
			}

			var MinZ = Mathf.Min(sPos.z, ePos.z);
			var MaxZ = Mathf.Max(sPos.z, ePos.z);
			if (pos.z < MinZ - margin || pos.z > MaxZ + margin) {
				return false;
			}
			return true;
		}
		return false;
	}
}
} //namespace
