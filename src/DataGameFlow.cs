/*
 * Base for the slot flows that the save/load dialog runs. Construction finds the GameManager. Init
 * then stores the completion callback and the current scene, and takes the ads or analytics
 * manager from the GameCore clone object wherever injection left it unset. The dialog calls
 * OnStartFlow on a slot press, UpdateFlow each frame and OnResetFlow on refresh, and
 * OnCompleteFlow passes a result to the stored callback.
 */
using MyClasses;
using static CaldeZa.PhoenixSDK;
using Zenject;
using UnityEngine;

public class DataGameFlow
{
    public delegate void CBOnComplete(bool status);

    protected GameManager gameManager;

    [Inject] protected AnalyticsManager mAnalyticsManager;
    [Inject] protected AdsManager mAdsManager;

    protected BaseGameScene currentScene;
    CBOnComplete cbOnComplete;

    protected int mCurSlotIndex;

    protected DataGameFlow()
    {
        if (gameManager == null)
        {
            gameManager = Object.FindObjectOfType<GameManager>();
        }

    }

    ~DataGameFlow()
    {
        cbOnComplete = null;
    }

    public virtual void OnStartFlow(int index) { }

    public virtual void OnCompleteFlow(bool status)
    {
        if (cbOnComplete != null)
            cbOnComplete(status);
    }

    public virtual void OnResetFlow() { }

    public void Init(CBOnComplete cb = null)
    {
        cbOnComplete = cb;
        currentScene = gameManager.CurrenetScene;

        if (mAdsManager == null)
        {
            GameObject gameCore = GameObject.Find("GameCore(Clone)");
            mAdsManager = gameCore.GetComponent<AdsManager>();
        }

		if (mAnalyticsManager == null)
		{
			GameObject gameCore = GameObject.Find ("GameCore(Clone)");
			mAnalyticsManager = gameCore.GetComponent<AnalyticsManager> ();
		}
    }

    public virtual void UpdateFlow() { }
}
