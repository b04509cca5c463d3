/*
 * Fills one leaderboard row with rank, name and score, and names the row's GameObject after the
 * rank. The player's own row turns on the Outline on all three texts instead of recoloring. Other
 * rows ranked 1 to 3 get the matching podium color on the rank text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUserController : MonoBehaviour {

	public Color mFirstPlaceColor;
	public Color mSecondPlaceColor;
	public Color mThirdPlaceColor;
	public Text mRankText;
	public Text mNameText;
	public Text mScoreText;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void Init(int rank,string name,long score,bool isMine = false)
	{
		mRankText.text = rank.ToString();
		mNameText.text = name;
		mScoreText.text = score.ToString();
		if (isMine) {
			mRankText.GetComponent<Outline>().enabled = true;
			mNameText.GetComponent<Outline>().enabled = true;
			mScoreText.GetComponent<Outline>().enabled = true;
		}
		else if (rank < 4) {
			var color = mRankText.color;
			if (rank == 1)
				color = mFirstPlaceColor;
			else if (rank == 2)
				color = mSecondPlaceColor;
			else if (rank == 3)
				color = mThirdPlaceColor;
			mRankText.color = color;
		}
		this.gameObject.name = rank.ToString();
	}
}
