using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.Steam
{
	public class LeaderboardEntry : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI rankText;
		[SerializeField] private TextMeshProUGUI userIdText;
		[SerializeField] private TextMeshProUGUI scoreText;

		public void Init(int rank, string userId, int score)
		{
			// Rank 1234 shows as "#1,234" under a culture that groups with commas.
			rankText.text = "#" + rank.ToString("n0");
			userIdText.text = userId; 
			scoreText.text = score.ToString("n0");
			// Activation doubles as the "slot used" flag the UI manager reads when filling rows.
			gameObject.SetActive(true);
		}
	}
}
