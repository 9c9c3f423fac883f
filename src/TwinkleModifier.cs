/*
 * Makes every MeshRenderer under a target GameObject pulse between its own colors and targetColor,
 * using an iTween value tween that loops ping-pong. Execute records each renderer's main color and
 * _EmissionColor by GameObject instance ID, then starts the tween. OnColorUpate blends both colors
 * toward targetColor by the tween value, and Restore stops the tween and writes the recorded
 * colors back. SetTargetColor and SetTweenTime restore but don't restart, so Execute must be
 * called after them.
 */
using UnityEngine;
using System.Collections.Generic;

public class TwinkleModifier : MonoBehaviour
{
	private GameObject target;
	private Color targetColor = Color.red;
	private float tweenTime = 1f;
	/// <summary>
	/// Original main colors, keyed by the renderer GameObject's instance ID.
	/// </summary>
	private Dictionary<int, Color> rawColors = new Dictionary<int, Color>();
	private Dictionary<int, Color> rawEmission = new Dictionary<int, Color>();
	private Renderer[] renders;

	void Start()
	{
		if (target == null) SetTarget(this.gameObject);
		else SetTarget(target);
		Execute();
	}

	void Update()
	{

	}

	void OnDestroy()
	{
		this.Restore();
	}

	/// <summary>
	/// Restores the previous target before switching, so the old objects get their colors back.
	/// </summary>
	public void SetTarget(GameObject obj)
	{
		Restore();
		target = obj;
		Execute();
	}

	public void ResetTarget(GameObject obj, Color color, float time)
	{
		Restore();
		target = obj;
		targetColor = color;
		tweenTime = time;
		Execute();
	}

	public void SetTargetColor(Color color)
	{
		Restore();
		targetColor = color;
	}

	public void SetTweenTime(float time)
	{
		Restore();
		tweenTime = time;
	}

	public void Execute()
	{
		// Without a target, nothing is recorded and no tween starts.
		if (!target) return;
		rawColors.Clear();
		rawEmission.Clear();
		var mrs = target.GetComponentsInChildren<MeshRenderer>();
		renders = mrs;
		for (int i = 0; i < renders.Length; i++)
		{
			rawColors.Add(renders[i].gameObject.GetInstanceID(), renders[i].material.color);
			rawEmission.Add(renders[i].gameObject.GetInstanceID(), renders[i].material.GetColor("_EmissionColor"));
		}
		// Tweens a value from 0 to 1 and back with easing, calling OnColorUpate on this GameObject
		// on each update.
		var hash = iTween.Hash(
			"from", 0,
			"to", 1,
			"time", tweenTime,
			"delay", 0,
			"looptype", iTween.LoopType.pingPong,
			"easetype", iTween.EaseType.easeInOutQuad,
			"onupdate", "OnColorUpate",
			"onupdatetarget", this.gameObject
			);
		iTween.ValueTo(target, hash);
	}

	public void OnColorUpate(float v)
	{
		var mrs = renders;
		if (mrs != null)
		{
			for (int i = 0; i < mrs.Length; i++)
			{
				var id = mrs[i].gameObject.GetInstanceID();
				// The tween value v is the blend weight: 0 keeps the recorded color, 1 gives
				// targetColor, and 0.5 gives the midpoint.
				mrs[i].material.color = Color.Lerp(rawColors[id], targetColor, v);
				mrs[i].material.SetColor("_EmissionColor", Color.Lerp(rawEmission[id], targetColor, v));
			}
		}
	}

	/// <summary>
	/// Returns early when there is no target, which leaves any recorded colors in place.
	/// </summary>
	public void Restore()
	{
		var obj = this.target;
		if (!obj) return;
		iTween.Stop(target, true);
		var mrs = renders;
		if (mrs != null)
		{
			for (int i = 0; i < mrs.Length; i++)
			{
				var id = mrs[i].gameObject.GetInstanceID();
				mrs[i].material.color = rawColors[id];
				mrs[i].material.SetColor("_EmissionColor", rawEmission[id]);
			}
		}
		// With renders cleared, any late OnColorUpate call does nothing.
		this.renders = null;
		this.rawColors.Clear();
		this.rawEmission.Clear();
	}

	/// <summary>
	/// Restores colors before the component is destroyed.
	/// </summary>
	public void Exit()
	{
		Restore();
		UnityEngine.Object.Destroy(this);
	}
}
