using _ValsaDex.Scripts.Scriptable.Components;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
	/// <summary>
	/// Redraws only when the wave value changes; a change to the maximum alone leaves the bar and
	/// texts as they were.
	/// </summary>
	public class WaveHealthUI : MonoBehaviour
	{
		[SerializeField] private Transform bar;
		[SerializeField] private FloatValueSo wave;
		[SerializeField] private FloatValueSo waveMax;
		[SerializeField] private TextMeshProUGUI waveText;
		[SerializeField] private TextMeshProUGUI waveMaxText;

		private void OnEnable()
		{
			wave.OnValueChanged += UpdateUI;
		}

		private void OnDisable()
		{
			wave.OnValueChanged -= UpdateUI;
		}

		private void UpdateUI()
		{
			waveText.text = wave.RuntimeValue > 0 ? wave.RuntimeValue.ToString("n0") : "0";
			waveMaxText.text = waveMax.RuntimeValue.ToString("n0");
			bar.localScale = new Vector3(Ratio,  1, 1);
		}

		private float Ratio
		{
			get
			{
				if (wave.RuntimeValue <= 0) return 0;
				// Wave 30 of max 120 gives 0.25, scaling the bar to a quarter of its width on X.
				return (float)(wave.RuntimeValue / waveMax.RuntimeValue);
			}
		}
	}
}
