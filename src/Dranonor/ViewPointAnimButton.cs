/*
 * Manages one list row for a view animation, showing its name, screenshot and show-in-3D toggle
 * and letting the user rename, play, delete or select it. Setup finds the child widgets by name
 * and connects their listeners, and SetViewPointAnim binds the animation and fills the row.
 * Selection is tracked by sibling index in ViewPointAnimPanel.animIdx. Playback waits for
 * ViewPointAnimManager to load the keys when they are not yet in memory.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LitJson;
using static Dranonor.Util;

namespace Dranonor{
public class ViewPointAnimButton : ViewPointButton
{
	//视点组导航按钮UI
	private InputField txtName;
	private Button btnPlay;
	private Button btnEdit;
	private Button btnDel;
	private Toggle tglGIF;

	private GameObject btnPlayObj;
	private GameObject lblNameObj;
	private GameObject txtNameObj;

	private bool isEditing = false;

	private ViewPointAnim vpAnim;

	/// <summary>
	/// The named child paths must exist under this row; the play button starts hidden.
	/// </summary>
	protected override void Setup()
	{
		viewIdx = transform.FindChild("idx/lbl_index").GetComponent<Text>();
		screenShot = transform.FindChild("img_screenshot").GetComponent<RawImage>();
		txtName = transform.FindChild("txt_name").GetComponent<InputField>();
		btnPlay = transform.FindChild("btn_play").GetComponent<Button>();
		btnEdit = transform.FindChild("btn_edit").GetComponent<Button>();
		btnDel = transform.FindChild("btn_del").GetComponent<Button>();
		showIn3D = transform.FindChild("tgl_showIn3D").GetComponent<Toggle>();
		lblNameObj = transform.FindChild("lbl_name").gameObject;
		txtNameObj = transform.FindChild("txt_name").gameObject;
		selectImage = transform.FindChild("img_forcus").GetComponent<Image>();
		btnPlayObj = transform.FindChild("btn_play").gameObject;

		btnPlayObj.SetActive(false);

		txtName.onEndEdit.AddListener(OnEditNameEnd);
		btnPlay.onClick.AddListener(OnClickPlay);
		btnEdit.onClick.AddListener(OnClickEdit);
		btnDel.onClick.AddListener(OnClickDelete);
		showIn3D.onValueChanged.AddListener(OnChangeShow);

        bgImage = this.GetComponent<Image>();
	}

	public void ResetInfo()
	{
		txtName.text = vpAnim.name;
		screenShot.texture = vpAnim.screenShot;
		showIn3D.isOn = vpAnim.showIn3D;
		
		// Play is revealed only on the row whose index matches the panel's selection, and this
		// method never hides it.
		if (ViewPointAnimPanel.Instance.animIdx == transform.GetSiblingIndex())
		{
			if (vpAnim.GetAnimKeyCount() > 0)
			{
				btnPlayObj.SetActive(true);
			}
		}
	}

	public void SetViewPointAnim(ViewPointAnim anim)
	{
		vpAnim = anim;
		ResetInfo();
	}

	public ViewPointAnim GetViewPointAnim()
	{
		return vpAnim;
	}

	public void Deselect()
	{
		selectImage.gameObject.SetActive(false);
		if (isEditing)
		{
			EndEditName();
		}
		btnPlayObj.SetActive(false);
	}

	public override void Select()
	{
		selectImage.gameObject.SetActive(true);
		ViewPointAnimPanel.Instance.animIdx = transform.GetSiblingIndex();
		// Play needs at least one key and a positive total time.
		if (vpAnim.GetAnimKeyCount() > 0 && vpAnim.GetAnimTime() > 0)
		{
			btnPlayObj.SetActive(true);
		}
	}

	public void EditAnim()
	{
		// Deselect is sent to every row under the parent, this one included, before this row is
		// selected again.
		transform.parent.BroadcastMessage("Deselect");
		Select();
		ViewPointKeyPanel.Instance.SetInfo(vpAnim);
		ViewPointUI.Instance.ShowViewKeyPanel(true);
	}

	public void StartEditName()
	{
		txtName.text = vpAnim.name;
		isEditing = true;
		btnPlayObj.SetActive(false);
	}

	/// <summary>
	/// Empty or duplicate names restore the old text, an unchanged name just ends the edit, and any
	/// other name is applied. Every path ends through EndEdit.
	/// </summary>
	private void OnEditNameEnd(string input)
	{
		if (string.IsNullOrEmpty(input))
		{
			//不能为空
			txtName.text = vpAnim.name;
			StartCoroutine(EndEdit());
			return;
		}
		else if(input == vpAnim.name)
		{
			//没有修改
			StartCoroutine(EndEdit());
			return;
		}
		else
		{
			if (ViewPointAnimManager.Instance.CheckSameName(input))
			{
				//名称重复
				txtName.text = vpAnim.name;
				StartCoroutine(EndEdit());
				return;
			}
		}

		//OK
		txtName.text = input;
		vpAnim.name = input;
		StartCoroutine(EndEdit());
	}

	private IEnumerator EndEdit()
	{
		yield return new WaitForEndOfFrame();
		EndEditName();
	}

	/// <summary>
	/// Saves all animations even when the name was unchanged or restored. Play shows only when keys
	/// are already in the list.
	/// </summary>
	public void EndEditName()
	{
		isEditing = false;
		if (vpAnim.keys.Count > 0)
		{
			btnPlayObj.SetActive(true);
		}
		ViewPointAnimManager.Instance.SaveAnims();
	}

	public void OnClickPlay()
	{
		// State 0 plays at once, -1 subscribes and then starts loading, and 1 only subscribes
		// without starting a load.
		if (vpAnim.loadState == 0)
		{
			PlayFilm();
		}
		else if(vpAnim.loadState == -1)
		{
			ViewPointAnimManager.Instance.OnAnimKeyComplete += OnPlayFilm;	
			ViewPointAnimManager.Instance.LoadAnimKey(vpAnim, true);
		}
		else if(vpAnim.loadState == 1)
		{
			ViewPointAnimManager.Instance.OnAnimKeyComplete += OnPlayFilm;	
		}
	}

	private void PlayFilm()
	{
		JsonData jd = new JsonData();
		// Keys are serialized into a JSON array string for SnapshotAnimTools.
		for(int i = 0; i < vpAnim.keys.Count; i++)
		{
			JsonData key = vpAnim.keys[i].ToJson();
			jd.Add(key);
		}

		string anim = jd.ToJson();
		SnapshotAnimTools.Instance.Play (anim);
		ViewPointAnimPlayMenu.Instance.ShowPlayMenu(true);
	}

	private void OnPlayFilm(ViewPointAnim anim)
	{
		// Completion is reported for any animation, so the handler checks identity and
		// unsubscribes only after its own animation plays.
		if (vpAnim == anim)
		{
			PlayFilm();
			ViewPointAnimManager.Instance.OnAnimKeyComplete -= OnPlayFilm;	
		}
	}

    private void OnChangeShow(bool show)
    {
        // No save happens when ResetInfo sets the toggle to the value the animation already holds.
        if(vpAnim.showIn3D != show)
        {
            vpAnim.showIn3D = show;
            ViewPointAnimManager.Instance.SaveAnims();
            ViewPointPreviewPanel.Instance.UpdateUI();
        }
    }

    public void OnClickDelete()
    {
        ViewPointAnimPanel.Instance.DeleteViewPointAnim(idx);
    }

	public void OnClickEdit()
	{
	}

	public void OnClickStop()
	{
		SnapshotAnimTools.Instance.Stop();
	}
}
}
