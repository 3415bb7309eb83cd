using System;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.UI;
using TMPro;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Tracks per-run totals for the stats window and applies run experience to unit and global
    /// levels on victory.
    /// </summary>
    public class RunStatController : MonoBehaviour
    {
        public event Action OnLevelUp;
        /// <summary>
        /// runStatClasses is indexed in parallel with the players, so it must not be longer than
        /// the players array.
        /// </summary>
        public void Init(ref UnitComponentManager[] unitComponentManagers, GameStateSo gameStateSo,
            ChallengeController challengeController, LevelController levelController)
        {
            _players = unitComponentManagers;
            _gameStateSo = gameStateSo;
            // Subscribed in Init and removed only at destroy, so calling Init twice makes each
            // handler fire twice.
            _gameStateSo.GoldSo.OnValueChanged += UpdateGoldRunStat;
            _challengeController = challengeController;
            _levelController = levelController;

            foreach (var unitComponentManager in _players)
            {
                unitComponentManager.RunTracker.OnDamageDealt += DamageDealt;
            }
            
            victoryStats.SetActive(false);
            for (var i = 0; i < runStatClasses.Length; i++)
            {
                runStatClasses[i].RunStart(_players[i].RunTracker);
            }
        }

        private void OnDestroy()
        {
            if (_gameStateSo != null) _gameStateSo.GoldSo.OnValueChanged -= UpdateGoldRunStat;
            if (_players == null) return;
            foreach (var unitComponentManager in _players)
            {
                if (unitComponentManager == null) continue;
                unitComponentManager.RunTracker.OnDamageDealt -= DamageDealt;
            }
        }

        public void ToggleRunStatWindow(bool toggle)
        {
            if (toggle)
            {
                runStatWindowOpen.OnClick();
            }
            else
            {
                runStatWindowClose.OnClick();
            }
        }

        /// <summary>
        /// Sums the damage of every player whenever any one of them deals damage, and refreshes
        /// every class panel as well.
        /// </summary>
        private void DamageDealt()
        {
            double temp = 0;
            foreach (var unit in _players)
            {
                temp += unit.RunTracker.DamageDealt;
            }
            damageRunStat.UpdateValue(temp.ToString("n0"));
            for (var i = 0; i < runStatClasses.Length; i++)
            {
                runStatClasses[i].Init(_players[i].RunTracker);
            }
        }

        public void RunStart()
        {
            _totalSanityTime = 0.0f;
            _maxWave = 0;
            _clearedWaveCount = 0;
            _partyWiped = 0;
            _runRewards = 0;
            _dropCount = 0;
            _exp = 0;
            
            victoryText.SetActive(false);
            defeatText.SetActive(false);
            victoryStats.SetActive(false);
            
            RefreshChallenges();
            
            for (var i = 0; i < runStatClasses.Length; i++)
            {
                runStatClasses[i].RunStart(_players[i].RunTracker);
            }
            
            goldRunStat.UpdateValue(0.ToString("n0"));
            timeRunStat.UpdateValue(FormatToTime(0));
            totalSanityTimeRunStat.UpdateValue(FormatToTime(_totalSanityTime));
            totalKillsRunStat.UpdateValue(0.ToString("n0"));
            totalWavesRunStat.UpdateValue(_clearedWaveCount.ToString("n0"));
            maxWavesRunStat.UpdateValue(_maxWave.ToString("n0"));
            expRunStat.UpdateValue(_exp.ToString("n0"));
            partyWipedRunStat.UpdateValue(_partyWiped.ToString("n0"));
            runRewardsRunStat.UpdateValue(_runRewards.ToString("n0"));
            dropsRunStat.UpdateValue(_dropCount.ToString("n0"));
        }
        
        private void RefreshChallenges()
        {
            foreach (var t in challengeButtonUI)
            {
                t.Init(_challengeController);
                t.RefreshIcon();
            }
        }

        /// <summary>
        /// Throttles the time displays to one refresh per second. _oneSecond starts at 0, so the
        /// first frame refreshes right away.
        /// </summary>
        private void Update()
        {
            _oneSecond -= Time.deltaTime;
            if (_oneSecond > 0.0f) return;
            
            _oneSecond = 1.0f;
            UpdateOneSecondRunStat();
        }

        private void UpdateGoldRunStat()
        {
            goldRunStat.UpdateValue(_gameStateSo.GoldPerRun.ToString("n0"));
        }

        private void UpdateOneSecondRunStat()
        {
            timeRunStat.UpdateValue(FormatToTime((float)_gameStateSo.GameTime));
            totalSanityTimeRunStat.UpdateValue(FormatToTime(_totalSanityTime));
        }

        /// <summary>
        /// Shown as minutes:seconds. Minutes can go past 99, so 3725 seconds displays as 62:05.
        /// </summary>
        private string FormatToTime(float time)
        {
            var t1 = (int)Mathf.FloorToInt(time/60);
            var t2 = (int)Mathf.FloorToInt(time - t1*60);
            return $"{t1:00}:{t2:00}";
        }

        public void AddToSanityTime(float sanityTime)
        {
            _totalSanityTime += sanityTime;
        }

        public void UpdateKillCount()
        {
            totalKillsRunStat.UpdateValue(_gameStateSo.EnemyKills.ToString("n0"));
        }
        
        public void AddToWaveCleared(int waveCount)
        {
            // The highest wave number reached, which is separate from the count of waves cleared.
            _maxWave = waveCount > _maxWave ? waveCount : _maxWave;
            _clearedWaveCount++;
            totalWavesRunStat.UpdateValue(_clearedWaveCount.ToString("n0"));
            maxWavesRunStat.UpdateValue(_maxWave.ToString("n0"));
        }

        public void AddToExp(int exp)
        {
            _exp += exp;
            expRunStat.UpdateValue(_exp.ToString("n0"));
        }

        public void AddToPartyWiped()
        {
            _partyWiped++;
            partyWipedRunStat.UpdateValue(_partyWiped.ToString("n0"));
        }

        public void AddToRunRewards()
        {
            _runRewards++;
            runRewardsRunStat.UpdateValue(_runRewards.ToString("n0"));
        }

        public void AddToDrops()
        {
            _dropCount++;
            dropsRunStat.UpdateValue(_dropCount.ToString("n0"));
        }

        public void VictoryOrDefeat(bool victory)
        {
            victoryText.SetActive(victory);
            victoryStats.SetActive(victory);
            defeatText.SetActive(!victory);
        }

        /// <summary>
        /// Must run after all AddToExp calls for the run, since it uses _exp as that run's total.
        /// </summary>
        public void VictoryStats(int worldId, double extraGold)
        {
            apGainedText.text = worldId.ToString("n0");
            extraGoldText.text = extraGold.ToString("n0");
            extraExpText.text = _exp.ToString("n0");
            // The reward shown is 4 plus the world id, so world 2 shows 6.
            uniqueStones.text = (4 + worldId).ToString("n0");
            uniqueAbilities.text = (4 + worldId).ToString("n0");
            
            // add exp to levels
            foreach (var unit in _players)
            {
                // Only units that took part in the run and are not marked skip receive experience.
                if (!unit.skip && unit.PlayedThisRun)
                {
                    _levelController.OnExpAdd(unit.UnitSo.RootNodeID, _exp);
                }
            }
            
            _gameStateSo.ExperienceCurrent += _exp;
            // A loop, so one large reward can grant several levels, with the leftover carried each
            // time.
            while (_gameStateSo.ExperienceCurrent >= _gameStateSo.ExperienceMax)
            {
                GlobalMessageManager.Instance.Show("Global Level up!", 5.0f);
                _gameStateSo.ExperienceCurrent -= _gameStateSo.ExperienceMax;
                _gameStateSo.LevelCurrent++;
                // The threshold for the next level, computed after the level is incremented.
                // Reaching level 2 sets it to 100 + (3*2)^3 = 316.
                _gameStateSo.ExperienceMax = 100f + Mathf.Pow((_gameStateSo.LevelCurrent+1) * 2f, 3f);
                AudioManager.Instance.PlaySound(SoundType.LevelUp, 0.4f);
                OnLevelUp?.Invoke();
            }
        }

        [SerializeField] private ButtonOnClickAction runStatWindowOpen;
        [SerializeField] private ButtonOnClickAction runStatWindowClose;
        
        [SerializeField] private ChallengeButtonUI[] challengeButtonUI;
        [SerializeField] private RunStatClassUI[] runStatClasses;
        
        [SerializeField] private RunStatUI goldRunStat;
        [SerializeField] private RunStatUI timeRunStat;
        [SerializeField] private RunStatUI totalSanityTimeRunStat;
        [SerializeField] private RunStatUI totalKillsRunStat;
        [SerializeField] private RunStatUI totalWavesRunStat;
        [SerializeField] private RunStatUI maxWavesRunStat;
        [SerializeField] private RunStatUI expRunStat;
        [SerializeField] private RunStatUI partyWipedRunStat;
        [SerializeField] private RunStatUI runRewardsRunStat;
        [SerializeField] private RunStatUI dropsRunStat;
        [SerializeField] private RunStatUI damageRunStat;

        [SerializeField] private GameObject victoryText;
        [SerializeField] private GameObject defeatText;
        [SerializeField] private GameObject victoryStats;
        [SerializeField] private TextMeshProUGUI apGainedText;
        [SerializeField] private TextMeshProUGUI extraGoldText;
        [SerializeField] private TextMeshProUGUI extraExpText;
        [SerializeField] private TextMeshProUGUI uniqueStones;
        [SerializeField] private TextMeshProUGUI uniqueAbilities;

        private GameStateSo _gameStateSo;

        /// <summary>
        /// Counts down in Update. It starts at 0 so the first frame refreshes.
        /// </summary>
        private float _oneSecond = 0.0f;
        private float _totalSanityTime = 0.0f;
        private int _maxWave = 0;
        private int _clearedWaveCount = 0;
        private int _partyWiped = 0;
        private int _runRewards = 0;
        private int _dropCount = 0;
        private int _exp = 0;

        private ChallengeController _challengeController;

        private UnitComponentManager[] _players;
        
        private LevelController _levelController;
    }
}
