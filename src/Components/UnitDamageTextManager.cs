using System.Collections.Generic;
using UnityEngine;
using _ValsaDex.Scripts.Interfaces;

namespace _ValsaDex.Scripts.Components
{
	public class UnitDamageTextManager : MonoBehaviour
	{
		[SerializeField] private UnitDamageText damageTextPrefab;
		[SerializeField] private List<UnitDamageText> damageTexts;

		private Damageable _damageable;

		public void Init(Damageable damageable)
        {
            _damageable = damageable;
        }

        private void DisplayText(string textToDisplay, Color color, float size = 1)
        {
        }

        /// <summary>
        /// Reuses the first inactive pooled text, otherwise instantiates one under this object and
        /// adds it to the pool, so the pool only grows.
        /// </summary>
        private UnitDamageText GetTextInstance()
		{
			foreach (var text in damageTexts)
			{
				if (!text.gameObject.activeSelf)
				{
					return text;
				}
			}

			var inst = Instantiate(damageTextPrefab, transform);
			damageTexts.Add(inst);
			return inst;
		}

		private void OnEnable()
		{
        }

		/// <summary>
		/// Hides every pooled text so none stay visible when the unit comes back.
		/// </summary>
		private void OnDisable()
		{
            foreach (UnitDamageText unitDamageText in damageTexts)
            {
				if(unitDamageText.gameObject.activeSelf)
					unitDamageText.gameObject.SetActive(false);
            }
        }
	}
}
