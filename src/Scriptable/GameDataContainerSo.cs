using System;
using System.Collections.Generic;
using _ValsaDex.Scripts.Components;
using _ValsaDex.Scripts.Managers;
using UnityEngine;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using Random = System.Random;

namespace _ValsaDex.Scripts.Scriptable
{
    public abstract class GameDataContainerSo : ScriptableObject
    {
        public abstract void Reset();
    }

    [CreateAssetMenu(fileName = "GameStateSo", menuName = "GameStateSo", order = 0)]
    public class GameStateSo : GameDataContainerSo
    {
        [HideInInspector]
        public List<RunEvent> CurrentEvents = new List<RunEvent>();
        
        [SerializeField] private FloatValueSo goldSo;
        [SerializeField] private FloatValueSo goldSoMax;
        [SerializeField] private FloatValueSo goldSoPerRun;
        
        [SerializeField] private FloatValueSo gameTimeSo;
        [SerializeField] private FloatValueSo sanityTimeSo;
        [SerializeField] private FloatValueSo gameOverTimeSo;

        [SerializeField] private FloatValueSo runEventCooldownSo;
        [SerializeField] private FloatValueSo runEventActiveSo;

        [SerializeField] private FloatValueSo waveDamageRequiredSo;
        [SerializeField] private FloatValueSo waveDamageRequiredSoMax;
        
        [SerializeField] private IntValueSo enemyAlive;
        [SerializeField] private IntValueSo enemyKills;
        [SerializeField] private IntValueSo waveCountSo;
        
        [SerializeField] private LevelAttributeValueSo experienceSo;
        [SerializeField] private LevelAttributeValueSo experiencePerRunSo;
        
        [SerializeField] private List<AbilitySo> abilitySos;

        [SerializeField] private UnitSo[] enemyUnitSo;
        
        [field: SerializeField] public _ValsaDex.Scripts.Components.DeathAnimation DeathAnimationPrefab { get; private set; }
        [field: SerializeField] public GameObject CelebrationAnimationPrefab { get; private set; }

        [ContextMenu("AddGold")]
        void AddGold()
        {
            // Editor cheat from the context menu. It adds the same amount to gold and to the gold
            // maximum.
            ModifyGold(100000000000000000000f);
            GoldMax += 100000000000000000000f;
        }

        #region Getters (change formats)

        public FloatValueSo GoldSo => goldSo;

        public List<AbilitySo> AbilitySos => abilitySos;

        public double Gold
        {
            get => goldSo.RuntimeValue;
            set => goldSo.RuntimeValue = value;
        }
        
        public double GoldMax
        {
            get => goldSoMax.RuntimeValue;
            set => goldSoMax.RuntimeValue = value;
        }

        public double GoldPerRun
        {
            get => goldSoPerRun.RuntimeValue;
            set => goldSoPerRun.RuntimeValue = value;
        }

        public void ModifyGold(double val)
        {
            goldSo.RuntimeValue += val;
        }

        public double GameTime
        {
            get => gameTimeSo.RuntimeValue;
            set => gameTimeSo.RuntimeValue = value;
        }

        public double SanityTime
        {
            get => sanityTimeSo.RuntimeValue;
            set => sanityTimeSo.RuntimeValue = value;
        }

        public double GameOverTime
        {
            get => gameOverTimeSo.RuntimeValue;
            set => gameOverTimeSo.RuntimeValue = value;
        }

        public double RunEventCooldown
        {
            get => runEventCooldownSo.RuntimeValue;
            set => runEventCooldownSo.RuntimeValue = value;
        }

        public double RunEventActive
        {
            get => runEventActiveSo.RuntimeValue;
            set => runEventActiveSo.RuntimeValue = value;
        }

        public double WaveDamageRequired
        {
            get => waveDamageRequiredSo.RuntimeValue;
            set => waveDamageRequiredSo.RuntimeValue = value;
        }
        
        public double WaveDamageRequiredMax
        {
            get => waveDamageRequiredSoMax.RuntimeValue;
            set => waveDamageRequiredSoMax.RuntimeValue = value;
        }
        
        public int EnemyAlive
        {
            get => enemyAlive.RuntimeValue;
            set => enemyAlive.RuntimeValue = value;
        }
        
        public int EnemyKills
        {
            get => enemyKills.RuntimeValue;
            set => enemyKills.RuntimeValue = value;
        }

        public int WaveCount
        {
            get => waveCountSo.RuntimeValue;
            set => waveCountSo.RuntimeValue = value;
        }
        
        public int LevelCurrentPerRun
        {
            get => experiencePerRunSo.RuntimeCurrentLevel;
            set => experiencePerRunSo.RuntimeCurrentLevel = value;
        }

        public float ExperienceCurrentPerRun
        {
            get => experiencePerRunSo.RuntimeCurrentValue;
            set => experiencePerRunSo.RuntimeCurrentValue = value;
        }

        public float ExperienceMaxPerRun
        {
            get => experiencePerRunSo.RuntimeMaxValue;
            set => experiencePerRunSo.RuntimeMaxValue = value;
        }

        public int LevelCurrent
        {
            get => experienceSo.RuntimeCurrentLevel;
            set => experienceSo.RuntimeCurrentLevel = value;
        }

        public float ExperienceCurrent
        {
            get => experienceSo.RuntimeCurrentValue;
            set => experienceSo.RuntimeCurrentValue = value;
        }

        public float ExperienceMax
        {
            get => experienceSo.RuntimeMaxValue;
            set => experienceSo.RuntimeMaxValue = value;
        }

        public UnitSo[] EnemyUnitSo
        {
            get => enemyUnitSo;
        }
        
        /// <summary>
        /// Runtime-only flags and scales. They are not serialized and are not cleared by either
        /// reset.
        /// </summary>
        public bool DiscardCommon { get; set; }
        public bool DiscardMagic { get; set; }
        public bool DiscardRare { get; set; }
        public bool DiscardEpic { get; set; }
        public bool DiscardLegendary { get; set; }
        public bool DiscardUnique { get; set; }
        
        public float DamageScale { get; set; }
        public float HealthScale { get; set; }
        public float SpeedScale { get; set; }
        
        #endregion
        
        /// <summary>
        /// Clears only gold and its maximum; run values are left alone.
        /// </summary>
        public void OnGameColdStartReset()
        {
            goldSo.ResetValue();
            goldSoMax.ResetValue();
        }

        /// <summary>
        /// Clears per-run counters and timers. Persistent gold and experience are kept, and per-run
        /// experience is handled by RunReset.
        /// </summary>
        public override void Reset()
        {
            goldSoPerRun.ResetValue();
            gameTimeSo.ResetValue();
            sanityTimeSo.ResetValue();
            gameOverTimeSo.ResetValue();
            enemyAlive.ResetValue();
            enemyKills.ResetValue();
            waveCountSo.ResetValue();
            waveDamageRequiredSo.ResetValue();
            waveDamageRequiredSoMax.ResetValue();
        }

        /// <summary>
        /// The UI is refreshed right after the reset so the displayed experience matches.
        /// </summary>
        public void RunReset()
        {
            experiencePerRunSo.RunReset();
            experiencePerRunSo.UpdateUI();
        }

        public void UpdateExpUI()
        {
            experienceSo.UpdateUI();
            goldSo.UpdateUI();
        }
    }
}
