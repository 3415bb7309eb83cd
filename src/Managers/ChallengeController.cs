using System.Collections.Generic;
using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.UI;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Owns the challenge toggles and each challenge's gold factor. It computes the combined gold
    /// multiplier together with the bestiary and world records.
    /// </summary>
    public class ChallengeController : MonoBehaviour, ISaveable
    {
        [SerializeField] private TextMeshProUGUI goldMultiplierBox;
        [SerializeField] private ChallengeButtonUI[] challengeButtonUI;

        public Dictionary<ChallengeType, bool> ChallengeStatus { get; private set; } = new ();
        public Dictionary<ChallengeType, float> GoldMultiplier { get; private set; } = new ();
        
        private EnemyManager _enemyManager;
        private BestiaryManager _beastManager;
        private WorldController _worldController;
        
        public void Init(SaveLoadManager saveLoadManager,EnemyManager enemyManager)
        {
            _enemyManager = enemyManager;
            // Expects BestiaryManager and WorldController on the same GameObject.
            _beastManager = GetComponent<BestiaryManager>();
            _worldController = GetComponent<WorldController>();
            
            ChallengeStatus = new Dictionary<ChallengeType, bool>();
            GoldMultiplier = new Dictionary<ChallengeType, float>();
            
            // Every ChallengeType used by Toggle or IsChallengeActive needs an entry here, or the
            // indexer read throws.
            ChallengeStatus.Add(ChallengeType.ENEMIESMOVEFAST, false);
            ChallengeStatus.Add(ChallengeType.PLAYERSDONOTMOVE, false);
            ChallengeStatus.Add(ChallengeType.FIRSTABILITYONLY, false);
            ChallengeStatus.Add(ChallengeType.TOGETHERASONE, false);
            
            ChallengeStatus.Add(ChallengeType.THOUSANDENEMIES, false);
            ChallengeStatus.Add(ChallengeType.NOSANITYTIME, false);
            ChallengeStatus.Add(ChallengeType.NOREWARDS, false);
            ChallengeStatus.Add(ChallengeType.JUSTGOLDNOEXP, false);
            ChallengeStatus.Add(ChallengeType.WAVECOUNTDOUBLES, false);
            ChallengeStatus.Add(ChallengeType.RANDOMABILITIES, false);
            
            ChallengeStatus.Add(ChallengeType.ABSOLUTEUNIT, false);
            ChallengeStatus.Add(ChallengeType.CONTINEOUSSPAWN, false);

            // Factors multiply together: CONTINEOUSSPAWN and WAVECOUNTDOUBLES both on give 1.1 ×
            // 1.3 = 1.43.
            GoldMultiplier.Add(ChallengeType.CONTINEOUSSPAWN, 1.1f);
            GoldMultiplier.Add(ChallengeType.WAVECOUNTDOUBLES, 1.3f);
            GoldMultiplier.Add(ChallengeType.PLAYERSDONOTMOVE, 1.5f);

            GoldMultiplier.Add(ChallengeType.FIRSTABILITYONLY, 1.7f);
            GoldMultiplier.Add(ChallengeType.TOGETHERASONE, 1.9f);
            GoldMultiplier.Add(ChallengeType.NOSANITYTIME, 2.1f);

            GoldMultiplier.Add(ChallengeType.NOREWARDS, 2.3f);
            GoldMultiplier.Add(ChallengeType.JUSTGOLDNOEXP, 2.5f);
            GoldMultiplier.Add(ChallengeType.ENEMIESMOVEFAST, 2.7f);

            GoldMultiplier.Add(ChallengeType.RANDOMABILITIES, 2.9f);
            GoldMultiplier.Add(ChallengeType.ABSOLUTEUNIT, 3.1f);
            GoldMultiplier.Add(ChallengeType.THOUSANDENEMIES, 3.3f);
            
            // Load must run after the defaults so that only known keys are overwritten, and before
            // the buttons read their state.
            Load(saveLoadManager);
            foreach (var challenge in challengeButtonUI)
            {
                challenge.Init(this);
            }
         
            UpdateGoldMultiplier();
        }

        public void UpdateGoldMultiplier()
        {
            goldMultiplierBox.text = "Gold Multiplier: x" + GetGoldMultiplier().ToString("f2");
        }

        public float GetGoldMultiplier()
        {
            var gold = 1f;
            foreach (var challenge in GoldMultiplier)
            {
                // While a bestiary challenge runs, every modifier counts as inactive, so it adds
                // no gold.
                if (IsChallengeActive(challenge.Key))
                {
                    gold *= challenge.Value;
                }
            }

            // Same per-beast factor as BestiaryManager.GetGoldMultiplier, then combined with the
            // world records.
            foreach (var beasts in _beastManager.Beasts.Values)
            {
                gold *= (float)(1.0 + beasts.BestiaryStats.maxWave / 100.0);
            }
            
            foreach (var worlds in _worldController.Worlds.Values)
            {
                gold *= (float) (1.0 + worlds.WorldStats.maxWave / 100.0);
            }

            return gold;
        }

        public void Toggle(ChallengeType challengeType,bool isOff)
        {
            // The parameter means "off", so the stored value is its inverse.
            ChallengeStatus[challengeType] = !isOff;
            UpdateGoldMultiplier();
        }

        public bool IsChallengeActive(ChallengeType challengeType)
        {
            if (_enemyManager.InChallenge)
            {
                return false;
            }
            return ChallengeStatus[challengeType];
        }

        #region Saving

        public void PrepareForSave(SaveGameState gameState)
        {
            // Saves the live dictionary itself rather than a copy.
            gameState.ChallengeStatus = ChallengeStatus;
        }
        
        private void Load(SaveLoadManager saveLoadManager)
        {
            saveLoadManager.RegisterHandler(this);
            if (saveLoadManager.IsNewGame)
            {
                return;
            }

            foreach (var status in saveLoadManager.SavedState.ChallengeStatus)
            {
                // Saved keys with no matching ChallengeType in this version are dropped.
                if(ChallengeStatus.ContainsKey(status.Key))
                {
                    ChallengeStatus[status.Key] = status.Value;
                }
            }
        }
        
        #endregion
    }
}
