/*
 * Maps game moments to interstitial shows and pauses and resumes play around them through the
 * scene's phoenixManager. Awake publishes the instance as a static singleton and, if injection has
 * not filled the ads manager, looks it up on the "GameCore(Clone)" object; Init must then be given
 * the PlayGameScene before any pause or resume. A shown ad leaves the game paused until
 * InterstitialDismiss is called.
 */
using UnityEngine;
using Zenject;
using MyClasses;

public class AdsROMStateController : MonoBehaviour
{
	[Inject]
	private AdsManager mAdsManager;

	private static AdsROMStateController m_Instance;
	public static AdsROMStateController Instance
	{
		get
		{
			return AdsROMStateController.m_Instance;
		}
	}
	
	private PlayGameScene m_PlayGameScene;

	void Awake()
	{
		AdsROMStateController.m_Instance = this;

		// GameObject.Find returns null when no object has that name, so GetComponent would then
		// throw.
		if(mAdsManager==null)
		{
			GameObject gameCore = GameObject.Find("GameCore(Clone)");
			mAdsManager = gameCore.GetComponent<AdsManager>();
		}
	}

	public void Init(PlayGameScene playGameScene)
	{
		m_PlayGameScene = playGameScene;
	}

	void Start()
	{
	}
	
	void Update()
	{
	}
	
	//SHOW INTERSTITALS
	public void ShowInterstitial(ROMState romState, bool pauseGame = true)
	{
		// Paused before the ad is asked for, so a failure reported at once resumes play.
		if(pauseGame)
		{
			PauseGame();
		}

		// GAME_START, LEVEL_ENDED and GAME_OVER all request a Normal interstitial; other states
		// request nothing.
		switch (romState)
		{
		case ROMState.GAME_START:
			this.ShowInterstitial(InterstitialType.Normal, new InterstitialCallback(this.InterstitialCallback));
			break;
		case ROMState.LEVEL_ENDED:
			this.ShowInterstitial(InterstitialType.Normal, new InterstitialCallback(this.InterstitialCallback));
			break;
		case ROMState.GAME_OVER:
			this.ShowInterstitial(InterstitialType.Normal, new InterstitialCallback(this.InterstitialCallback));
			break;
		default:
			break;
		}
	}
	
	private void ShowInterstitial(InterstitialType type, InterstitialCallback callback)
	{
		switch (type)
		{
		case InterstitialType.Normal:
			// Only an already loaded ad is shown and nothing is loaded here, so a miss reports
			// FAILED and play resumes at once. Video takes the same path as Normal.
			if (this.mAdsManager.IsInterstitialLoaded)
			{
				mAdsManager.ShowInterstitial();
				callback(InterstitialCallbackType.SHOWED);
			}
			else
			{
				callback(InterstitialCallbackType.FAILED);
			}
			break;
		case InterstitialType.Video:
			if (this.mAdsManager.IsInterstitialLoaded)
			{
				mAdsManager.ShowInterstitial();
				callback(InterstitialCallbackType.SHOWED);
			}
			else
			{
				callback(InterstitialCallbackType.FAILED);
			}
			break;
		default:
			return;
		}
	}
	
	private void InterstitialCallback(InterstitialCallbackType callbackType)
	{
		switch (callbackType)
		{
		case InterstitialCallbackType.SHOWED:
			break;
		case InterstitialCallbackType.FAILED:
			ResumeGame();
			break;
		case InterstitialCallbackType.DISMISS:
			ResumeGame();
			break;
		}
	}
	
	public void InterstitialDismiss()
	{
		this.InterstitialCallback(InterstitialCallbackType.DISMISS);
	}
	
	private void PauseGame()
	{
		m_PlayGameScene.phoenixManager.PauseGame();
	}
	
	private void ResumeGame()
	{
		m_PlayGameScene.phoenixManager.ResumeGame();
	}
}
