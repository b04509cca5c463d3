/*
 * Keeps a tab in an active or inactive look by toggling two objects. Clicking an inactive tab
 * activates it and calls the stored action, while clicking an active one does nothing. Only
 * DeActiveTap returns a tab to inactive, and neither it nor Init calls the action.
 */
using UnityEngine;
using System;

public class TapButtonController : MonoBehaviour {

	public GameObject mActiveObj;
	public GameObject mInActiveObj;

	bool mIsActive = false;

	public Action showLeaderboardAction;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Init(bool active, Action callback = null)
	{
		showLeaderboardAction = callback;
		mIsActive = active;
		mActiveObj.SetActive(mIsActive);
		mInActiveObj.SetActive(!mIsActive);
	}

	public void OnTapClicked(){
		if(mIsActive)
		{
			return;
		}
		mIsActive = !mIsActive;
		mActiveObj.SetActive(mIsActive);
		mInActiveObj.SetActive(!mIsActive);
		if (showLeaderboardAction != null) {
			showLeaderboardAction();
		}
	}

	public void DeActiveTap()
	{
		if(!mIsActive)
		{
			return;
		}
		mIsActive = false;
		mActiveObj.SetActive(mIsActive);
		mInActiveObj.SetActive(!mIsActive);
	}
}
