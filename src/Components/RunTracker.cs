using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Managers;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine.Rendering;
using _ValsaDex.Scripts.Interfaces;

namespace _ValsaDex.Scripts.Components
{
    /// <summary>
    /// Per-run damage and kill totals for one unit.
    /// </summary>
    public class RunTracker : MonoBehaviour
    {
        public UnitComponentManager Unit { get; private set; }
        public event Action OnDamageDealt;

        private double _damageDealt;
        private double _damageTaken;

        private double _bleedDamageDealt;
        private double _igniteDamageDealt;
        private double _poisonDamageDealt;
        private int _kills;

        public double DamageDealt => _damageDealt;
        public int Kills => _kills;

        private Dictionary<Ability.Ability, double> _abilityDamageDealt = new();
        public Dictionary<Ability.Ability, double> AbilityDamageDealt => _abilityDamageDealt;

        public void Init(UnitComponentManager unit)
        {
            Unit = unit;
        }

        /// <summary>
        /// Clears every total and the per-ability table; nothing resets these otherwise.
        /// </summary>
        public void StartRun()
        {
            _damageDealt = 0;
            _damageTaken = 0;

            _igniteDamageDealt = 0;
            _bleedDamageDealt = 0;
            _poisonDamageDealt = 0;
            _kills = 0;
            _abilityDamageDealt.Clear();
        }

        public void EndRun()
        {

        }

        public void DamageTaken(double damage)
        {
            _damageTaken += damage;
        }

        public void AddToDamageDealt(Damage damage, double damageDealt)
        {
            // Damage() is the type sent with null ability and type too
            if (damage.Ability == null)
                return;

            _damageDealt += damageDealt;
            // Totals per ability, keyed by the ability instance.
            if (_abilityDamageDealt.ContainsKey(damage.Ability))
                _abilityDamageDealt[damage.Ability] += damageDealt;
            else
                _abilityDamageDealt.Add(damage.Ability, damageDealt);

            OnDamageDealt?.Invoke();
        }

        /// <summary>
        /// Damage-over-time entries named by string; any type counts toward the total even if it
        /// matches none of the three names.
        /// </summary>
        public void AddToDamageDealt(string damageType, double damageDealt)
        {
            _damageDealt += damageDealt;
            if (damageType == "Ignite")
                _igniteDamageDealt += damageDealt;
            if (damageType == "Bleed")
                _bleedDamageDealt += damageDealt;
            if (damageType == "Poison")
                _poisonDamageDealt += damageDealt;
            OnDamageDealt?.Invoke();
        }

        public void AddToKills()
        {
            _kills += 1;
        }
    }
}
