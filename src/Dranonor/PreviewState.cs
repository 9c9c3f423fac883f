/*
 * While enabled, turns off rectangle selection and records each selection change made with a left
 * click as an undoable command and a ChangedSelection event. OnEnable takes a Selector snapshot;
 * Update compares against it when the left button is released and then takes a new snapshot, so
 * each event describes the difference from the previous recorded release. Pressing B switches to
 * the measure state for areas.
 */
using System.Collections.Generic;
using UnityEngine;
using static Dranonor.Util;


namespace Dranonor{
public class PreviewState : MonoBehaviour
{
	public class EventParamsChangedSelection : EventParams
	{
		public List<BaseObject> _curSelection;
		
		public List<BaseObject> _lastSelection;

		public List<BaseObject> _newSelection;
		
		public List<BaseObject> _removedSelection;

		/// <summary>
		/// The four lists are stored by reference through the properties.
		/// </summary>
		public EventParamsChangedSelection(List<BaseObject> curSel, List<BaseObject> lastSel, List<BaseObject> newSel, List<BaseObject> removedSel)
		{
			curSelection = curSel;
			lastSelection = lastSel;
			newSelection = newSel;
			removedSelection = removedSel;
		}
		
		public List<BaseObject> curSelection
		{
			set{ _curSelection = value; }
			get{ return _curSelection; }
		}
		
		public List<BaseObject> lastSelection
		{
			set{ _lastSelection = value; }
			get{ return _lastSelection; }
		}
		
		public List<BaseObject> newSelection
		{
			set{ _newSelection = value; }
			get{ return _newSelection; }
		}
		
		public List<BaseObject> removedSelection
		{
			set{ _removedSelection = value; }
			get{ return _removedSelection; }
		}
	}

	private void Awake()
	{
		// Each Awake overwrites the static Instance, so the component that woke last wins.
		Instance = this;
	}

	private void OnEnable()
	{
        Selector.Instance.enabled = true;
		Selector.Instance.EnableRectangle = false;
		Selector.Instance.Snapshot();
	}
	
	private void OnDisable()
	{
		Selector.Instance.EnableRectangle = true;
	}

	private void Update()
	{
		bool overUI = GUIManager.Instance.IsMouseOverAny();
		// The pointer counts as over UI if GUIManager says so or, when a measure tool exists, that
		// tool does.
		if (!overUI && MeasureTool.Instance != null)
		{
			overUI = MeasureTool.Instance.OnUI();
		}
		if (Input.GetMouseButtonUp(0) && !overUI && Selector.Instance.CompareSnapshot())
		{
			CommandManager.Instance.Push(new CmdChangeSelection(Selector.Instance.SnapSelection, Selector.Instance.SelectedList));
			{
				// Both selections are mapped to their BaseObject components so the differences
				// compare the same type.
				List<BaseObject> selList = new List<BaseObject>();
				List<BaseObject> snapList = new List<BaseObject>();
				for (int i = 0; i < Selector.Instance.SelectedList.Count; i++)
				{
					selList.Add(Selector.Instance.SelectedList[i].GetComponent<BaseObject>());
				}
				for (int i = 0; i < Selector.Instance.SnapSelection.Count; i++)
				{
					snapList.Add(Selector.Instance.SnapSelection[i].GetComponent<BaseObject>());
				}

				// For example, snapshot {A,B} and current {B,C} give new {C} and removed {A}.
				List<BaseObject> newSelection = Util.SubtractList(selList, snapList);
				List<BaseObject> removedSelection = Util.SubtractList(snapList, selList);
				EventParamsChangedSelection eventParams = new EventParamsChangedSelection(selList, snapList, newSelection,
					                            removedSelection);
				EventManager.Instance.FireEvent(null, EventType.ChangedSelection, eventParams);

			}
			// A new snapshot makes the next release compare against this selection.
			Selector.Instance.Snapshot();
		}
		
		if (Input.GetKeyDown(KeyCode.B))
		{
			// B is ignored while text is being typed, so typing the letter does not change state.
			if (GUIManager.Instance.IsInputingText())
			{
			}
			else
			{
				StateManager.Instance.ChangeState("MeasureState",new LineDrawParam(RuleLineType.Area));
			}			
		}
	}
    
    public static PreviewState Instance
    {
        get;
  		private set;
    }
}
}
