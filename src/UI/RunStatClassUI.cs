using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Components;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Per-class run statistics panel: total damage, kills, and one row for each ability slot.
    /// </summary>
    public class RunStatClassUI : MonoBehaviour
    {
        [SerializeField] private RunStatUI damageRunStat;
        [SerializeField] private RunStatUI killStat;
        [SerializeField] private RunStatUI[] abilityDamage;


        /// <summary>
        /// Each ability's Index picks its row, so every Index must be below abilityDamage.Length.
        /// </summary>
        public void Init(RunTracker runTracker)
        {
            damageRunStat.UpdateValue(runTracker.DamageDealt.ToString("n0"));
            killStat.UpdateValue(runTracker.Kills.ToString("n0"));

            foreach (var kvp in runTracker.AbilityDamageDealt)
            {
                abilityDamage[kvp.Key.Index].UpdateNameIconAndValue(kvp.Key.AbilitySo.AbilityName, kvp.Key.AbilitySo.Icon, kvp.Value.ToString("n0"));
                abilityDamage[kvp.Key.Index].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Resets every row to zero and shows only the unit's current abilities. Hides the whole
        /// panel for units marked skip.
        /// </summary>
        public void RunStart(RunTracker runTracker)
        {
            gameObject.SetActive(!runTracker.Unit.skip);

            foreach (var t in abilityDamage)
            {
                t.gameObject.SetActive(false);
            }

            damageRunStat.UpdateValue(0.ToString("n0"));
            killStat.UpdateValue(0.ToString("n0"));
            foreach (Ability.Ability ability in runTracker.Unit.AbilityManager.Abilities)
            {
                abilityDamage[ability.Index].UpdateNameIconAndValue(ability.AbilitySo.AbilityName, ability.AbilitySo.Icon, 0.ToString("n0"));
                abilityDamage[ability.Index].gameObject.SetActive(true);
            }
        }
    }
}
