/*
 * Fills a leaderboard row, showing dashes for rank 0 or a score string of exactly "0", and turns
 * all three texts yellow for the player's own row.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerLeaderboards : MonoBehaviour {

	[SerializeField]private Text textRank;
	[SerializeField]private Text textName;
	[SerializeField]private Text textScore;
	
	public void SetInfo(int a_rank, string a_name, string a_score,bool ismine = false)
	{
		textRank.text 	= a_rank == 0 ? "---" : a_rank.ToString();
		textName.text = a_name;
		textScore.text 	= a_score == "0" ? "-----" : a_score;
		if (ismine) {
			textRank.color = Color.yellow;
			textName.color = Color.yellow;
			textScore.color = Color.yellow;
		}
	}
}
