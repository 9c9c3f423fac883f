/*
 * Base wall-corner object with static helpers for one shared move icon, plus virtual members whose
 * defaults do nothing: Position is zero, the setters ignore their value and the tallest wall
 * height is -1. The icon is scaled by camera distance and placed above a corner from that corner's
 * Position and tallest wall height.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Dranonor {
public class WallCorner : BaseObject {
	public static GameObject MoveIconObj = null;
	public static Vector3 OrgScale = new Vector3(1f, 1f, 1f);
	private static float curDistance = -1f;
	public static bool AlwaysHide = false;
	public static string Layer = typeof(WallCorner).Name;
	public static string TAG = "WallCorner";

	public static Color DefaultColor = Color.white;
	private static float Height = Brush.MANUALWALL_HEIGHT;
	public bool DoNotSave = false;

	public static void ShowMoveIcon(bool flag) {
		MoveIconObj.SetActive(flag);
	}

	public static void ResetIconScale() {
		iTween.ScaleTo(MoveIconObj, OrgScale, 0.2f);
	}

	public static void UpdateIconsScale() {
		// Distance bands pick the target scale: 5 gives 1, 20 gives 2 and 40 gives 4. At exactly
		// 10 or 30 no branch matches, so the previous scale stays.
		if (OrbitCamera.Instance.distance > 10f && OrbitCamera.Instance.distance < 30f) {
			OrgScale = new Vector3(2, 2, 2);
		} else if (OrbitCamera.Instance.distance < 10f) {
			OrgScale = new Vector3(1, 1, 1);
		} else if (OrbitCamera.Instance.distance > 30f) {
			OrgScale = new Vector3(4, 4, 4);
		}
		// The tween restarts only when the camera distance differs from the last call, so calling
		// this every frame does not restart the animation while the camera holds still.
		if (curDistance != OrbitCamera.Instance.distance) {
			ResetIconScale();
			curDistance = OrbitCamera.Instance.distance;
		}
	}

	public static void UpdateMoveIconPos(WallCorner corner) {
		// With the default GetMaxHeightOfWalls of -1, the icon sits at the corner's own height (-1
		// + 1 = 0).
		MoveIconObj.transform.position = corner.Position + new Vector3(0, corner.GetMaxHeightOfWalls() + 1f, 0);
	}

	public override string Cls {
		get {
			return "WallCorner";
		}
	}

	public override int ClsID {
		get {
			return ObjectFactory.CLSID_WALLCORNER;
		}
	}

	public override string TagString {
		get {
			return typeof(WallCorner).Name;
		}
	}

	//Wall Corner
	public virtual void ReBuildAllWalls() {
		
	}

	public virtual List<Wall> Walls {
		get;
		set;
	}

	public virtual TorveLin.Core_WallCorner CoreWallCorner {
		get;
		set;
	}

	public virtual Vector3 Position {
		get {
			return Vector3.zero;
		}

		set {
		}
	}

	public virtual bool EnableReferenceMode {
		get {
			return false;
		}

		set {
		}
	}

	public virtual bool IsDataDirty {
		get { return false; }
		set { }
	}

	public virtual void AddWall(Wall wall) {
	}

	public virtual void RemoveWall(Wall wall) {
	}

	protected virtual float GetMaxHeightOfWalls() {
		return -1f;
	}

	public virtual void Switch3D(bool flag) {
	}
}
}
