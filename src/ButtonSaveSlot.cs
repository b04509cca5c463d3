/*
 * Drives one save-slot button through mutually exclusive looks: SetNew, SetEnable and SetEmpty
 * each show one of the new, enabled or disabled roots, hide the rest along with the content root,
 * and set whether the button takes clicks. SetData fills in the slot title and the local save
 * time, and records whether the slot's language matches the current save language. SetInteractable
 * then shows the content root and dims the texts of unusable slots. It must therefore follow a
 * state method, which would hide that root again.
 */
using UnityEngine;
using UnityEngine.UI;
using MyClasses;

public class ButtonSaveSlot : MonoBehaviour
{
	public GameObject mObjNew;
	public GameObject mObjEnable;
	public GameObject mObjDisable;
	
	public GameObject mObjContent;
	public GameObject mObjCheck;
	
	public Button mBtnButton;
	public Text mTxtGame;
	public Text mTxtDate;

	public Text mTxtLanguage;
	public Text mTxtCheat;

	public bool isExist = false;
	public bool interactable;
	public bool skipLanguageValdidation = false;
	
	public Button Button { get { return mBtnButton; } }
	
	/// <summary>
	/// A slot counts as checked only while both the enabled root and the check mark are active, so
	/// a check mark on a new or disabled slot reads as unchecked.
	/// </summary>
	public bool IsCheck { get { return mObjEnable.activeSelf && mObjCheck.activeSelf; } }
	
	public void SetCheck(bool isCheck)
	{
		mObjCheck.SetActive(isCheck);
	}
	
	public void SetNew()
	{
		mObjNew.SetActive(true);
		mBtnButton.interactable = true;
		
		mObjEnable.SetActive(false);
		mObjDisable.SetActive(false);
		mObjContent.SetActive(false);
	}
	
	public void SetEnable()
	{
		mObjEnable.SetActive(true);
		mBtnButton.interactable = true;
		
		mObjNew.SetActive(false);
		mObjDisable.SetActive(false);
		mObjContent.SetActive(false);
	}
	
	public void SetEmpty()
	{
		mObjDisable.SetActive(true);
		
		mObjNew.SetActive(false);
		mObjEnable.SetActive(false);
		mObjContent.SetActive(false);

		mBtnButton.interactable = false;
	}

	public void SetData(int slotIndex, long saveTime, string languageCode = "", bool cheat = false)
	{
		PhoenixDebug.LogFormat("SAVELOAD", "ButtonSaveSlot: {0} - {1} - {2}", slotIndex, saveTime, languageCode);
		// Slot indexes are zero-based, so slot 0 is titled with the number 1 before upper-casing.
		mTxtGame.text = string.Format(MyLocalizationManager.LoadKey("_SAVE_LOAD_GAME"), (slotIndex + 1).ToString()).ToUpper();
		mTxtDate.text = MyTime.GetTimeSinceUnixEpoch(saveTime).ToLocalTime().ToString("dd/MM/yyyy HH:mm:ss");

		mTxtLanguage.gameObject.SetActive(false);
		mTxtCheat.gameObject.SetActive(false);

		interactable = languageCode.ToLower().Equals(GameSave.Instance.CurrentSaveLanguage.ToLower());
	}

	public void SetInteractable(bool isInteractable)
	{
		mObjContent.SetActive (true);
		mObjNew.SetActive(false);
		mObjEnable.SetActive(isInteractable);
		mObjDisable.SetActive(!isInteractable);
		mBtnButton.interactable = isInteractable;
		PhoenixDebug.LogError("SAVELOAD", gameObject.name + " - interactable = " + interactable);
		// Only alpha changes, keeping each text's color: 1 when usable, 0.5 otherwise.
		mTxtGame.color = new Color(mTxtGame.color.r, mTxtGame.color.g, mTxtGame.color.b, isInteractable ? 1 : 0.5f);
		mTxtDate.color = new Color(mTxtDate.color.r, mTxtDate.color.g, mTxtDate.color.b, isInteractable ? 1 : 0.5f);
        mTxtLanguage.color = new Color(mTxtLanguage.color.r, mTxtLanguage.color.g, mTxtLanguage.color.b, isInteractable ? 1 : 0.5f);
    }
}
