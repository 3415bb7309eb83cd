/*
 * Tracks a unit's life, energy shield and mana and resolves every hit it takes. Init fetches the
 * three stats from the StatController and, for player units, mirrors them into AttributeValueSo
 * assets that UpdateStat keeps in sync. TryToDealDamage runs DealFinalDamage, which rolls evasion
 * and block, then applies the loss through ModifyLife (energy shield first, then the Mind Over
 * Matter share to mana, then life), then rolls knockback, culling strike and ailments. Each
 * ailment runs as a coroutine with its own handle field; ailments share state such as the stack
 * dictionaries and _currentShockEffect, which scales later damage. Tick drives energy shield
 * recharge, and SetDead and Revive both stop every ailment through CleanUp; Init must run before
 * any of these.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Interfaces;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.Stats;
using UnityEngine;

namespace _ValsaDex.Scripts.Components
{
    /// <summary>
    /// Tick is the only per-frame entry point and is called from outside through ITick; all other
    /// work is driven by hits and by coroutines started on this component.
    /// </summary>
    public class Damageable : MonoBehaviour, ITick
    {
        /// <summary>
        /// One cached instance is yielded on every second of ignite, bleed and poison, so those
        /// loops do not allocate a new wait object per tick.
        /// </summary>
        private WaitForSeconds _waitOneSecond = new WaitForSeconds(1f);
        /// <summary>
        /// Used only for the short chilled tail that follows a freeze.
        /// </summary>
        private WaitForSeconds _waitOneThirdSecond = new WaitForSeconds(.3f);

        private UnitComponentManager _unitSelf;
        /// <summary>
        /// Set only for player units in Init; for all other units these stay null and the UI
        /// mirroring is skipped.
        /// </summary>
        private AttributeValueSo _unitLifeSo;
        private AttributeValueSo _unitESSo;
        private AttributeValueSo _unitManaSo;
        private StatController _statController;
        private Stat _life;
        private Stat _energyShield;
        private Stat _mana;
        /// <summary>
        /// Checked at the top of nearly every method; set by SetDead and cleared only by Init and
        /// Revive.
        /// </summary>
        private bool _isDead;
        
        public event Action<Color, float> OnStatModifiedColor;
        public event Action<double, Color, UnitComponentManager> OnLifeModified;
        public event Action<string, Color, UnitComponentManager> OnDisplayUnitMessage;
        public event Action OnDeath;

        private Coroutine _poisonRoutine;
        /// <summary>
        /// Key is the per-second damage of a stack and value its remaining seconds; because damage
        /// is the key, equal damage values are jittered before insertion so they can coexist.
        /// </summary>
        private Dictionary<double, float> _poisonStacks;
        
        private Coroutine _igniteRoutine;
        /// <summary>
        /// Same layout as the poison stacks, but only the largest key is dealt each second.
        /// </summary>
        private Dictionary<double, float> _igniteStacks;
        
        private Coroutine _bleedRoutine;
        /// <summary>
        /// Damage of the single active bleed, or 0 when none runs; a new bleed must be at least
        /// this strong to replace it.
        /// </summary>
        private double _currentBleedDamage;
        
        private Coroutine _freezeRoutine;

        private Coroutine _chillRoutine;
        
        private Coroutine _maimRoutine;
        
        private Coroutine _blindRoutine;
        
        private Coroutine _shockRoutine;
        /// <summary>
        /// Extra fraction added to the damage multiplier in ModifyLife; 0.3 turns a 100 hit into
        /// 130.
        /// </summary>
        private float _currentShockEffect;

        /// <summary>
        /// Tints passed to OnStatModifiedColor and to the floating ailment messages.
        /// </summary>
        private Color _chillColor = new Color32(73, 125, 200, 255);
        private Color _freezeColor = new Color32(13, 105, 140, 255);
        private Color _shockColor = new Color32(243, 246, 100, 255);
        private Color _stunColor = new Color32(100, 50, 50, 255);
        private Color _igniteColor = new Color32(255, 172, 67, 255);
        private Color _poisonColor = new Color32(95, 141, 0, 255);
        private Color _blindColor = new Color32(200, 255, 1, 255);
        private Color _maimColor = new Color32(73, 125, 200, 255);

        /// <summary>
        /// Advances only while recharge is possible and is reset to 0 by every ModifyLife call;
        /// recharge needs at least 2 seconds of it.
        /// </summary>
        private float _timeSinceLastHit;
        /// <summary>
        /// Countdown to the next recharge step; reset to 1 each time it runs out.
        /// </summary>
        private float _oneSecond;
        private RunTracker _runTracker;
        public bool IsDead => _isDead;
        /// <summary>
        /// Recharge amount computed on the last step, read by other code; zeroed on death.
        /// </summary>
        public double EnergyShieldPerSecond { get; private set; }

        /// <summary>
        /// Must run before Tick or any damage, because it fetches the stats by name and creates the
        /// ailment stack dictionaries.
        /// </summary>
        public void Init(UnitComponentManager unitSelf,StatController statController, RunTracker runTracker)
        {
            _unitSelf = unitSelf;
            _isDead = false;
            _statController = statController;
            _runTracker = runTracker;
            
            _life = statController.StatsDict["Life"];
            _energyShield = _statController.StatsDict["Energy Shield"]; 
            _mana = _statController.StatsDict["Mana"]; 
            _life.ResetCurrentValue();
            _energyShield.ResetCurrentValue();
            _mana.ResetCurrentValue();
            
            // Only players get the UI assets, so enemies skip both the mirroring and the change
            // subscriptions below.
            if (_unitSelf.isPlayer)
            {
                _unitLifeSo = _unitSelf.UnitSo.PlayerLife;
                _unitESSo = _unitSelf.UnitSo.PlayerES;
                _unitManaSo = _unitSelf.UnitSo.PlayerMana;
            }
            
            // Only the life asset is checked, so the energy shield and mana assets are assumed to
            // be set together with it.
            if (_unitLifeSo != null)
            {
                // Chained assignment writes the stat's current value into both the asset's current
                // and max fields.
                _unitLifeSo.RuntimeCurrentValue = _unitLifeSo.RuntimeMaxValue = (float) _life.currentValue;
                _unitESSo.RuntimeCurrentValue = _unitESSo.RuntimeMaxValue = (float) _energyShield.currentValue;
                _unitManaSo.RuntimeCurrentValue = _unitManaSo.RuntimeMaxValue = (float) _mana.currentValue;

                // Both the max-change and current-change events of each stat call UpdateStat, so
                // any change to any of the three stats refreshes all three assets.
                _life.valueChanged += UpdateStat;
                _life.currentValueChanged += UpdateStat;
                
                _energyShield.valueChanged += UpdateStat;
                _energyShield.currentValueChanged += UpdateStat;
                
                _mana.valueChanged += UpdateStat;
                _mana.currentValueChanged += UpdateStat;
            }
            
            // The ailment code and CleanUp use these dictionaries without null checks.
            _igniteStacks = new Dictionary<double, float>();
            _poisonStacks = new Dictionary<double, float>();
        }

        public void Tick()
        {
            EnergyShieldRegen();
        }

        private void EnergyShieldRegen()
        {
            // No recharge for units without energy shield or while the stat's MaxValue flag is
            // set; both timers also pause then, so time since last hit only counts time spent
            // below that point.
            if (_energyShield.value <= 0) return;
            if (_energyShield.MaxValue) return;
            _oneSecond -= Time.deltaTime;
            _timeSinceLastHit += Time.deltaTime;
            
            // Recharge happens in one-second steps, not continuously.
            if (_oneSecond > 0) return;
            
            // The step is consumed here even when the hit delay below then blocks the recharge.
            _oneSecond = 1;

            // Example: 200 max energy shield with a recharge rate stat of 5 gives 200 × 0.01 × 5 =
            // 10 per step.
            EnergyShieldPerSecond = _energyShield.value * 0.01f * _statController.StatsDict["Energy Shield Recharge Rate"].value;
            if (_energyShield.value > 0 && _timeSinceLastHit >= 2)
            {
                ModifyES(EnergyShieldPerSecond);
            }
        }

        /// <summary>
        /// Used for recharge and for energy shield gained on hit; the UI asset is not written here
        /// but follows through the currentValueChanged subscription made in Init.
        /// </summary>
        private void ModifyES(double amount)
        {
            if (_isDead) return;
            if (_energyShield.MaxValue) return;
                
            _energyShield.ModifyCurrentValue(amount);
            OnLifeModified?.Invoke(amount, Color.green, _unitSelf);
        }

        /// <summary>
        /// Called on the attacker's Damageable by OnHitEffectCalculator; only player attackers gain
        /// life this way.
        /// </summary>
        private void ModifyLifeGain(double amount)
        {
            if (_isDead) return;
            if (!_unitSelf.isPlayer) return;
            if (_life.MaxValue) return;
            
            _life.ModifyCurrentValue(amount);

            if (_unitLifeSo != null)
            {
                _unitLifeSo.RuntimeCurrentValue = _life.currentValue;
            }
            
            OnLifeModified?.Invoke(amount, Color.red, _unitSelf);

        }

        /// <summary>
        /// Subscribed only when the UI assets exist; after death it stops, so the asset keeps the
        /// life value SetDead wrote.
        /// </summary>
        private void UpdateStat()
        {
            if (_isDead)
            {
                return;
            }
            
            _unitLifeSo.RuntimeCurrentValue = _life.currentValue;
            _unitLifeSo.RuntimeMaxValue = _life.value;
            
             _unitESSo.RuntimeCurrentValue = _energyShield.currentValue;
            _unitESSo.RuntimeMaxValue = _energyShield.value;

            _unitManaSo.RuntimeCurrentValue = _mana.currentValue;
            _unitManaSo.RuntimeMaxValue = _mana.value;
        }

        /// <summary>
        /// Signed amount: negative is damage, positive is healing. Returns whether the unit is dead
        /// afterwards, which is true at entry if it already was. DoT ticks call it without a
        /// Damage, poison with isChaosDamage set.
        /// </summary>
        private bool ModifyLife(double amount, Damage damage = null, bool isChaosDamage = false)
        {
            if (_isDead) return true;

            // Any value in (-1, 0] becomes -1, so every call with a zero or tiny loss still deals
            // 1 damage; for example -0.4 and 0 both become -1, while positive values pass
            // unchanged.
            if (amount > -1 && amount <= 0)
            {
                amount = -1;
            }
            
            // Hit sounds and the screen effect play only for losses, with the player getting its
            // own cue.
            if (amount < 0)
            {
                if (_unitSelf.isPlayer)
                {
                    AudioManager.Instance.PlaySound(SoundType.PlayerTakesDamage, 0.1f);
                    ChromaticVolumeController.Instance.OnTakeDamage();
                }
                else
                {
                    AudioManager.Instance.PlaySound(SoundType.DamageTaken, 0.1f);
                }
            }
            
            _unitSelf.Targeted = false;
            // Shock scales the signed amount, so it enlarges heals as well as damage; -100 with a
            // shock effect of 0.3 becomes -130.
            amount *= (1 + _currentShockEffect);

            // The tint, popup and ability trigger all see the full shock-scaled amount, before
            // energy shield or mana absorb any of it.
            ColorUnitSprite(amount, damage);

            DamagePopup(amount, damage);
            
            DamageTrigger(amount);

            // Damage taken and, for non-player targets, damage dealt by the attacker are recorded
            // from the full scaled loss, not from what reached life.
            if (amount < 0)
            {
                _runTracker.DamageTaken(Math.Abs(amount));
                
                if (!_unitSelf.isPlayer)
                {
                    damage?.Unit.RunTracker.AddToDamageDealt(damage, Math.Abs(amount));
                }
            }

            // Every call, including DoT ticks and heals, restarts the 2-second recharge delay.
            _timeSinceLastHit = 0;
            
            // Capped at 100 so mana never takes more than the whole loss.
            var mindOverMatterStat = Math.Min(_unitSelf.StatController.StatsDict["Mind Over Matter Stat"].value,100);
            
            //ENERGY SHIELD
            if (_energyShield.currentValue > 0 && amount < 0 && !isChaosDamage)
            {
                // Chaos-flagged calls such as poison ticks skip this block and reach mana and life
                // directly.
                double oldValue = _energyShield.currentValue;
                if (damage != null)
                {
                    // With a Damage, energy shield takes only the non-chaos part, recomputed from
                    // the Damage and scaled by shock rather than taken from amount.
                    var amountESDamage = damage.GetFinalValueNonChaos(_unitSelf) * (1 + _currentShockEffect);
                    _energyShield.ModifyCurrentValue(-amountESDamage);
                    
                    // The chaos part bypasses energy shield: the Mind Over Matter share goes to
                    // mana and the rest straight to life; 50 chaos with the stat at 40 costs 20
                    // mana and 30 life.
                    double amountChaos = damage.GetFinalValueChaosOnly(_unitSelf) * (1 + _currentShockEffect);
                    double chaosHit = amountChaos;

                    if (amountChaos > 0)
                    {
                        if (_mana.currentValue > 0 && mindOverMatterStat > 0)
                        {
                            double chaosToMana = Math.Abs(amountChaos * (mindOverMatterStat * 0.01));
                            _mana.ModifyCurrentValue(-chaosToMana);
                            amountChaos -= chaosToMana;
                        }
                        
                        double oldLifeValue = _life.currentValue;
                        
                        _life.ModifyCurrentValue(-amountChaos);

                        // Wave progress drops by the life actually lost, measured as before minus
                        // after, and only for non-player units; event bosses never count.
                        if (!_unitSelf.isEventBoss)
                        {
                            _unitSelf.GameStateSo.WaveDamageRequired -= !_unitSelf.isPlayer ? (oldLifeValue - _life.currentValue) : 0;
                        }

                        if (_unitLifeSo != null) _unitLifeSo.RuntimeCurrentValue = _life.currentValue;

                        // Chaos alone can kill; the method then ends before the energy shield
                        // overflow is handled.
                        if (_life.currentValue <= 0)
                        {
                            OnHitEffectCalculator(damage.Unit, -amountChaos, damage);
                            SetDead();
                            damage.Unit.RunTracker.AddToKills();
                            return true;
                        }
                    }
                    
                    // If energy shield held the whole non-chaos part, nothing more reaches life
                    // and the call reports survival.
                    if (oldValue >= Math.Abs(amountESDamage))
                    {
                        OnHitEffectCalculator(damage.Unit, amount, damage);
                        return false;
                    }
                    // Otherwise the overflow is what energy shield did not cover. Example: a -130
                    // hit with 30 chaos and 50 shield: shield takes 100 non-chaos, amount becomes
                    // -130 + 50 = -80, then -80 + 30 = -50, the uncovered non-chaos loss.
                    amount += oldValue;
                    // The whole chaos part was already taken by mana and life above, so it is taken
                    // off the remaining loss. The leftover is computed from the original amount,
                    // not from the ES-only figure.
                    amount += chaosHit;
                }
                else
                {
                    // Without a Damage (ignite and bleed ticks), the whole signed amount goes to
                    // energy shield first.
                    _energyShield.ModifyCurrentValue(amount);
                    
                    // Fully absorbed ticks do not touch mana or life.
                    if (oldValue >= Math.Abs(amount))
                    {
                        return false;
                    }
                    amount += oldValue;
                }
            }

            // The Mind Over Matter share of whatever loss remains moves to mana; -80 with the stat
            // at 25 costs 20 mana and leaves -60 for life.
            if (_mana.currentValue > 0 && amount < 0)
            {
                if (mindOverMatterStat > 0)
                {
                    double chaosToMana = Math.Abs(amount * (mindOverMatterStat * 0.01));
                    _mana.ModifyCurrentValue(-chaosToMana);
                    amount += chaosToMana;
                }
            }

            // Life takes the remainder, which for heals is the whole positive amount.
            var oldLifeval = _life.currentValue;
            
            _life.ModifyCurrentValue(amount);
            
            if (!_unitSelf.isEventBoss)
            {
                _unitSelf.GameStateSo.WaveDamageRequired -= !_unitSelf.isPlayer ? (oldLifeval - _life.currentValue) : 0;
            }

            if (_unitLifeSo != null) _unitLifeSo.RuntimeCurrentValue = _life.currentValue;

            // On-hit gains go to the attacker only when a Damage is known, so DoT ticks grant
            // nothing.
            if (amount <= 0 && damage != null)
            {
                OnHitEffectCalculator(damage.Unit, amount, damage);
            }

            // Kill credit goes to the attacker when one is known.
            if (_life.currentValue <= 0)
            {
                SetDead();
                damage?.Unit.RunTracker.AddToKills();
            }

            // Since _isDead was false at entry, this reports whether this call killed the unit.
            return _isDead;
        }

        /// <summary>
        /// Passes the signed, shock-scaled amount on so abilities can react to being hit or healed.
        /// </summary>
        private void DamageTrigger(double amount)
        {
            _unitSelf.AbilityManager.DamageTrigger(amount);
        }

        /// <summary>
        /// Critical losses always show red; other values are coloured by sign. NaN matches none of
        /// the relational patterns and falls to the magenta default.
        /// </summary>
        private void DamagePopup(double amount, Damage damage)
        {
            if (damage != null)
            {
                if (damage.CritMulti > 1 && amount <= 0)
                {
                    OnLifeModified?.Invoke(amount, Color.red, _unitSelf);
                    return;
                }
            }
            switch (amount)
            {
                case > 0:
                    OnLifeModified?.Invoke(amount, Color.green, _unitSelf);
                    break;
                case < 0:
                    OnLifeModified?.Invoke(amount, Color.white, _unitSelf);
                    break;
                case 0:
                    OnLifeModified?.Invoke(amount, Color.grey, _unitSelf);
                    break;
                default:
                    OnLifeModified?.Invoke(amount, Color.magenta, _unitSelf);
                    break;
            }
        }

        private void DisplayMessage(string msg)
        {
            OnDisplayUnitMessage?.Invoke(msg, Color.white, _unitSelf);
        }

        /// <summary>
        /// Grants the attacker its on-hit life, mana and energy shield gains; the gains go to the
        /// instigator, not to the unit that was hit. A zero stat skips that gain.
        /// </summary>
        private void OnHitEffectCalculator(UnitComponentManager instigator, double damage, Damage damageInstance)
        {
            if (instigator == null) return;
            if (damageInstance == null) return;
            var lifeGainOnHit = damageInstance.LifeGainOnHitStat.value;
            if (lifeGainOnHit != 0)
            {
                instigator.Damageable.ModifyLifeGain(lifeGainOnHit);
            }
            var manaGainOnHit = damageInstance.ManaGainOnHitStat.value;
            if (manaGainOnHit != 0)
            {
                instigator.AbilityManager.ModifyMana(manaGainOnHit, OnLifeModified);
            }
            
            var ESGainOnHit = damageInstance.EnergyGainOnHitStat.value;
            if (ESGainOnHit != 0)
            {
                instigator.Damageable.ModifyES(ESGainOnHit);
            }
        }

        private void ColorSprite(Color color, float time = 0)
        {
            OnStatModifiedColor?.Invoke(color, time);
        }

        /// <summary>
        /// Tints only for hits that carry a Damage; DoT loops tint with their own ailment colour
        /// before calling ModifyLife. The black branch is reached only by NaN.
        /// </summary>
        private void ColorUnitSprite(double modValue, Damage instigator)
        {
            if (instigator == null) return;
            
            if (modValue  < 0)
            {
                ColorSprite(Color.white);
            }
            else if (modValue == 0)
            {
                ColorSprite(Color.grey);
            }
            else if (modValue > 0)
            {
                ColorSprite(Color.green);
            }
            else
            {
                ColorSprite(Color.black);
            }
        }

        /// <summary>
        /// Fetches Life again, stops all ailments, then refills life and energy shield; mana is not
        /// reset here. Only units with UI assets also re-subscribe the life handlers and reactivate
        /// the GameObject.
        /// </summary>
        public void Revive()
        {
            _life = _statController.StatsDict["Life"];
            CleanUp();
            if (_unitLifeSo != null)
            {
                _life.valueChanged += UpdateStat;
                _life.currentValueChanged += UpdateStat;
                _life.ResetCurrentValue();
                // Both asset fields take the stat's value, the max, after the reset.
                _unitLifeSo.RuntimeCurrentValue = _unitLifeSo.RuntimeMaxValue = _life.value;
                _energyShield.ResetCurrentValue();
                _unitESSo.RuntimeCurrentValue = _unitESSo.RuntimeMaxValue = _energyShield.currentValue;
                gameObject.SetActive(true);
            }
            else
            {
                _energyShield.ResetCurrentValue();
            }
            _isDead = false;
            _unitSelf.skip = false;
        }
        
        /// <summary>
        /// Uses the UI assets without a null check, so it is only valid for player units.
        /// </summary>
        public void RefreshUI()
        {
            _unitLifeSo.ForceOnValueChanged();
            _unitESSo.ForceOnValueChanged();
        }

        /// <summary>
        /// The flag is set first so that UpdateStat, ModifyLife and the ailment loops ignore later
        /// changes; the final life is written to the asset before CleanUp and only then is OnDeath
        /// raised.
        /// </summary>
        public void SetDead()
        {
            _isDead = true;
            EnergyShieldPerSecond = 0;
            if (_unitLifeSo != null) _unitLifeSo.RuntimeCurrentValue = _life.currentValue;
            CleanUp();
            OnDeath?.Invoke();
        }

        /// <summary>
        /// Stops every ailment coroutine, clears both stack dictionaries, removes the ailment tags
        /// and restores movement and animation speed to 1.
        /// </summary>
        private void CleanUp()
        {
            ResetIgniteRoutine();
            ResetBleedRoutine();
            ResetFreezeRoutine();
            ResetChillRoutine();
            ResetShockRoutine();
            ResetPoisonRoutine();
            ResetMaimRoutine();
            ResetBlindRoutine();
        }

        /// <summary>
        /// Magnitudes below 1 are raised to 1. A duplicate key is jittered once by 0.9 to 1.2; if
        /// the jittered key also exists the stack is dropped.
        /// </summary>
        private void TryToApplyIgnite(double damage, float duration, UnitComponentManager instigator, Damage damage1)
        {
            if (_isDead) return;
            if (_unitSelf.ImmuneToFireIgnite) return;
            if (damage < 1) damage = 1;
            if (_igniteStacks.ContainsKey(damage))
            {
                damage *= UnityEngine.Random.Range(0.9f, 1.2f);
            }
            
            if (_igniteStacks.ContainsKey(damage)) return;
            
            _igniteStacks.Add(damage, duration);
            
            // A running loop picks up the new stack on its next pass, so only one ignite coroutine
            // exists at a time.
            if (_igniteRoutine != null) return;

            _igniteRoutine = StartCoroutine(ApplyIgniteDamage(instigator, damage1));
        }

        /// <summary>
        /// Deals only the strongest stack each second, starting at once. Stacks of 25 (1 s) and 10
        /// (3 s) deal 25, 10, 10. The Damage that started the loop is credited for every later
        /// stack.
        /// </summary>
        private IEnumerator ApplyIgniteDamage(UnitComponentManager instigator, Damage damage)
        {
            OnDisplayUnitMessage?.Invoke("IGNITE", _igniteColor, _unitSelf);
            _unitSelf.TagController.AddTag("Ignite");
            double damageToApply = 0;
            while (_igniteStacks.Count > 0 && !_isDead)
            {
                damageToApply = 0;
                foreach (var pair in _igniteStacks)
                {
                    if (damageToApply <= pair.Key)
                    {
                        damageToApply = pair.Key;
                    }
                }
                //damage to self
                ColorSprite(_igniteColor);
                
                ModifyLife(-damageToApply);
                instigator.RunTracker.AddToDamageDealt(damage, Math.Abs(damageToApply));
                
                yield return _waitOneSecond;
                
                var itemsToRemove = new List<double>();
                
                // Create a new collection to hold keys that need to be updated or removed
                var keys = _igniteStacks.Keys.ToList();

                // Step 1: decrement the value by 1
                foreach (var key in keys)
                {
                    _igniteStacks[key] -= 1f;

                    // Stacks are removed only after their duration drops to 0 or below, so a
                    // 2.5-second stack ticks three times (2.5, 1.5, 0.5).
                    if (!(_igniteStacks[key] > 0)) itemsToRemove.Add(key);
                }
                
                foreach (var item in itemsToRemove)
                {
                    _igniteStacks.Remove(item);
                }
            }
            
            // Also reached when death ends the loop; clearing the handle lets the next ignite
            // start a fresh loop.
            _igniteRoutine = null;
            _unitSelf.TagController.RemoveTag("Ignite");
        }
        
        /// <summary>
        /// The stacks are cleared even when no loop is running.
        /// </summary>
        private void ResetIgniteRoutine()
        {
            _igniteStacks.Clear();
            
            if (_igniteRoutine == null) return;
            StopCoroutine(_igniteRoutine);
            _unitSelf.TagController.RemoveTag("Ignite");
            _igniteRoutine = null;
        }

        /// <summary>
        /// Only one bleed exists: a weaker one is ignored, while an equal or stronger one restarts
        /// with its full new duration. With 20 running, 15 is ignored and 20 replaces it.
        /// </summary>
        private void TryToApplyBleed(double damage, float duration, UnitComponentManager instigator, Damage damage1)
        {
            if (_isDead) return;
            if (_unitSelf.ImmuneToPhysicalBleed) return;
            if (damage < 1) damage = 1;
            
            if (damage < _currentBleedDamage) return;
            
            // Zeroes the stored magnitude; Unity runs the new coroutine up to its first yield
            // inside StartCoroutine, so the new value is stored before this method returns.
            ResetBleedRoutine();
            
            _bleedRoutine = StartCoroutine(ApplyBleedDamage(damage, duration, instigator, damage1));
        }

        /// <summary>
        /// Ticks once at start and then every second while duration stays above 0; a duration of 3
        /// gives three ticks, and so does 2.5.
        /// </summary>
        private IEnumerator ApplyBleedDamage(double damage, float duration, UnitComponentManager instigator, Damage damage1)
        {
            OnDisplayUnitMessage?.Invoke("BLEED", Color.red, _unitSelf);
            _unitSelf.TagController.AddTag("Bleed");
            
            _currentBleedDamage = damage;
            while (duration > 0 && !_isDead)
            {
                //damage to self
                ColorSprite(Color.red);
                
                ModifyLife(-_currentBleedDamage);
                instigator.RunTracker.AddToDamageDealt(damage1, Math.Abs(_currentBleedDamage));
                
                yield return _waitOneSecond;
                
                duration -= 1;
            }
            
            _bleedRoutine = null;
            _unitSelf.TagController.RemoveTag("Bleed");
            _currentBleedDamage = 0;
        }
        
        private void ResetBleedRoutine()
        {
            _currentBleedDamage = 0;
            
            if (_bleedRoutine == null) return;
            StopCoroutine(_bleedRoutine);
            _unitSelf.TagController.RemoveTag("Bleed");
            _bleedRoutine = null;
        }

        /// <summary>
        /// Duplicate magnitudes are jittered by 0.9 to 1.1, up to twice, before the stack is added.
        /// </summary>
        private void TryToApplyPoison(double damage, float duration, UnitComponentManager instigator, Damage damage1)
        {
            if (_isDead) return;
            if (_unitSelf.ImmuneToChaosPoison) return;
            
            if (damage < 1) damage = 1;
            if (_poisonStacks.ContainsKey(damage))
            {
                damage *= UnityEngine.Random.Range(0.9f, 1.1f);;
            }
            
            if (_poisonStacks.ContainsKey(damage))
            {
                damage *= UnityEngine.Random.Range(0.9f, 1.1f);;
            }
            
            _poisonStacks.Add(damage, duration);

            // As with ignite, a running loop absorbs new stacks, so there is one poison coroutine
            // at most.
            if (_poisonRoutine != null) return;
            
            _poisonRoutine = StartCoroutine(ApplyPoisonDamage(instigator, damage1));
        }
        
        private void ResetPoisonRoutine()
        {
            _poisonStacks.Clear();
            
            if (_poisonRoutine == null) return;
            StopCoroutine(_poisonRoutine);
            _unitSelf.TagController.RemoveTag("Poison");
            _poisonRoutine = null;
        }
        
        /// <summary>
        /// Unlike ignite, every stack is summed: stacks of 5 (2 s) and 8 (1 s) deal 13 and then 5.
        /// Ticks are chaos-flagged, so they skip energy shield.
        /// </summary>
        private IEnumerator ApplyPoisonDamage(UnitComponentManager instigator, Damage damage)
        {
            OnDisplayUnitMessage?.Invoke("POISON", _poisonColor, _unitSelf);
            _unitSelf.TagController.AddTag("Poison");
            
            double damageToApply = 0;
            while (_poisonStacks.Count > 0 && !_isDead)
            {
                damageToApply = 0;
                foreach (var pair in _poisonStacks)
                {
                    damageToApply += pair.Key;
                }
                //damage to self
                ColorSprite(_poisonColor);
                
                ModifyLife(-damageToApply, null, true);
                instigator.RunTracker.AddToDamageDealt(damage, Math.Abs(damageToApply));

                yield return _waitOneSecond;
                
                var itemsToRemove = new List<double>();
                
                // Create a new collection to hold keys that need to be updated or removed
                var keys = _poisonStacks.Keys.ToList();

                // Step 1: decrement the value by 1
                foreach (var key in keys)
                {
                    _poisonStacks[key] -= 1f;

                    if (!(_poisonStacks[key] > 0)) itemsToRemove.Add(key);
                }
                
                foreach (var item in itemsToRemove)
                {
                    _poisonStacks.Remove(item);
                }
            }
            
            _poisonRoutine = null;
            _unitSelf.TagController.RemoveTag("Poison");
        }
        
        /// <summary>
        /// Duration is 1 plus at most 3 seconds: 6 percent of the share of max life dealt, times
        /// the multiplier. 100 against 1000 max life at multiplier 1 gives 1 + 0.6 = 1.6 s, halved
        /// to 0.8 s for bosses.
        /// </summary>
        private void TryToApplyFreeze(double damage, double damageColdAilmentMulti)
        {
            if (_isDead) return;
            if (_unitSelf.ImmuneToColdChillFreeze) return;
            var duration = 1 + Math.Min(100 * (damage / _life.value ) * 0.06f * damageColdAilmentMulti, 3);

            if (_unitSelf.isBoss || _unitSelf.isEventBoss)
            {
                duration *= 0.5f;
            }
            
            // An active freeze is neither extended nor replaced; the computed duration is
            // discarded.
            if (_freezeRoutine != null) return;
            
            _freezeRoutine = StartCoroutine(ApplyFreezeDuration((float)duration));
        }
        
        /// <summary>
        /// Speed is restored even when no freeze runs; the Chill tag is removed too because a
        /// freeze adds it.
        /// </summary>
        private void ResetFreezeRoutine()
        {
            _unitSelf.Visualisation.SetFreezeChillSpeed(1f);
            _unitSelf.Movement.SetFreezeChillSpeed(1f);
            if (_freezeRoutine == null) return;
            StopCoroutine(_freezeRoutine);
            _unitSelf.TagController.RemoveTag("Freeze");
            _unitSelf.TagController.RemoveTag("Chill");
            _freezeRoutine = null;
        }

        /// <summary>
        /// Speed is 0 for the full duration, then 0.7 for 0.3 s as a chilled tail, then 1; the tint
        /// lasts duration plus 0.3 to cover that tail. Each wait is followed by a death check that
        /// restores speed and tags.
        /// </summary>
        private IEnumerator ApplyFreezeDuration(float duration)
        {
            if (_isDead)
            {
                _freezeRoutine = null;
                yield break;
            }
            
            OnDisplayUnitMessage?.Invoke("FREEZE", Color.cyan, _unitSelf);
            _unitSelf.TagController.AddTag("Freeze");
            _unitSelf.TagController.AddTag("Chill");
            ColorSprite(_freezeColor, duration + 0.3f);
            _unitSelf.Visualisation.SetFreezeChillSpeed(0);
            _unitSelf.Movement.SetFreezeChillSpeed(0);
            // A new wait object is needed because the duration differs per freeze.
            yield return new WaitForSeconds(duration);
            
            if (_isDead)
            {
                _unitSelf.Visualisation.SetFreezeChillSpeed(1f);
                _unitSelf.Movement.SetFreezeChillSpeed(1f);
                _unitSelf.TagController.RemoveTag("Freeze");
                _unitSelf.TagController.RemoveTag("Chill");
                _freezeRoutine = null;
                yield break;
            }
            
            _unitSelf.TagController.RemoveTag("Freeze");
            OnDisplayUnitMessage?.Invoke("*", _chillColor, _unitSelf);
            _unitSelf.Visualisation.SetFreezeChillSpeed(0.7f);
            _unitSelf.Movement.SetFreezeChillSpeed(0.7f);
            yield return _waitOneThirdSecond;
            
            if (_isDead)
            {
                _unitSelf.Visualisation.SetFreezeChillSpeed(1f);
                _unitSelf.Movement.SetFreezeChillSpeed(1f);
                _unitSelf.TagController.RemoveTag("Freeze");
                _unitSelf.TagController.RemoveTag("Chill");
                _freezeRoutine = null;
                yield break;
            }
            
            _unitSelf.Visualisation.SetFreezeChillSpeed(1f);
            _unitSelf.Movement.SetFreezeChillSpeed(1f);
            _unitSelf.TagController.RemoveTag("Chill");
            
            _freezeRoutine = null;
        }
        
        private void TryToApplyShock(double damage, double damageShockAilmentMulti, float damageShockDuration)
        {
            if (_isDead) return;
            if (_unitSelf.ImmuneToLightningShock) return;
            // Effect is 0.10 plus at most 0.5, scaled by the share of max life dealt raised to
            // 0.4. 100 against 1000 life at multiplier 1: 0.1^0.4 ≈ 0.398, × 0.5 ≈ 0.199, so the
            // effect is about 0.30.
            var percentLife = Math.Pow((damage / _life.value), 0.4f);
            float effect =  0.10f + Math.Min(0.5f, 0.5f * (float)percentLife * (float)damageShockAilmentMulti);

            // While a shock runs, new shocks add onto the current effect without extending it; 0.3
            // running plus a new 0.2 gives 0.5 until the first timer ends and zeroes it all.
            _currentShockEffect += effect;
            
            if (_shockRoutine != null) return;
            // The routine is null here, so this reset only zeroes _currentShockEffect; the new
            // shock's routine then sets its own effect.
            ResetShockRoutine();
            
            _shockRoutine = StartCoroutine(ApplyShockDuration(effect, damageShockDuration));
        }
        
        private void ResetShockRoutine()
        {
            _currentShockEffect = 0;
            
            if (_shockRoutine == null) return;
            StopCoroutine(_shockRoutine);
            _unitSelf.TagController.RemoveTag("Shock");
            _shockRoutine = null;
        }

        /// <summary>
        /// Sets the effect outright on start and zeroes it on expiry.
        /// </summary>
        private IEnumerator ApplyShockDuration(float effect, float duration)
        {
            if (_isDead)
            {
                _shockRoutine = null;
                yield break;
            }
            
            OnDisplayUnitMessage?.Invoke("SHOCK", _shockColor, _unitSelf);
            _unitSelf.TagController.AddTag("Shock");
            _currentShockEffect = effect;
            ColorSprite(_shockColor, duration);

            yield return new WaitForSeconds(duration);
            
            _currentShockEffect = 0;
            _unitSelf.TagController.RemoveTag("Shock");
            _shockRoutine = null;
        }
        
        /// <summary>
        /// No immunity check, and an active blind is not refreshed. The Blind tag halves the hit
        /// chance of this unit's own attacks in CalculateEvasion.
        /// </summary>
        private void TryToApplyBlind(float duration, UnitComponentManager instigator)
        {
            if (_isDead) return;
            
            if (_blindRoutine != null) return;
            
            _blindRoutine = StartCoroutine(ApplyBlindDuration(duration));
        }
        
        private void ResetBlindRoutine()
        {
            if (_blindRoutine == null) return;
            StopCoroutine(_blindRoutine);
            _unitSelf.TagController.RemoveTag("Blind");
            _blindRoutine = null;
        }
        
        private IEnumerator ApplyBlindDuration(float damageBlindDuration)
        {
            if (_isDead)
            {
                _blindRoutine = null;
                yield break;
            }
            
            OnDisplayUnitMessage?.Invoke("BLIND", _blindColor, _unitSelf);
            _unitSelf.TagController.AddTag("Blind");

            yield return new WaitForSeconds(damageBlindDuration);
            
            _unitSelf.TagController.RemoveTag("Blind");
            _blindRoutine = null;
        }
        
        /// <summary>
        /// Slows to half speed for the duration; there is no immunity check, and an active maim is
        /// not refreshed.
        /// </summary>
        private void TryToApplyMaim(float duration, UnitComponentManager instigator)
        {
            if (_isDead) return;
            
            if (_maimRoutine != null) return;
            
            _maimRoutine = StartCoroutine(ApplyMaimDuration(duration));
        }
        
        /// <summary>
        /// Restores speed to 1 even when no maim runs, through the same setter used by freeze and
        /// chill.
        /// </summary>
        private void ResetMaimRoutine()
        {
            _unitSelf.Visualisation.SetFreezeChillSpeed(1f);
            _unitSelf.Movement.SetFreezeChillSpeed(1f);
            if (_maimRoutine == null) return;
            StopCoroutine(_maimRoutine);
            _unitSelf.TagController.RemoveTag("Maim");
            _maimRoutine = null;
        }

        private IEnumerator ApplyMaimDuration(float damageMaimDuration)
        {
            if (_isDead)
            {
                _maimRoutine = null;
                yield break;
            }
            
            OnDisplayUnitMessage?.Invoke("MAIMED", _maimColor, _unitSelf);
            _unitSelf.TagController.AddTag("Maim");
            _unitSelf.Visualisation.SetFreezeChillSpeed(0.5f);
            _unitSelf.Movement.SetFreezeChillSpeed(0.5f);
            ColorSprite(_maimColor, damageMaimDuration);

            yield return new WaitForSeconds(damageMaimDuration);
            
            _unitSelf.Visualisation.SetFreezeChillSpeed(1f);
            _unitSelf.Movement.SetFreezeChillSpeed(1f);
            _unitSelf.TagController.RemoveTag("Maim");
            _maimRoutine = null;
        }
        
        /// <summary>
        /// Blocked while frozen. Effect is 0.4 plus at most 0.4, and speed becomes 1 minus the
        /// effect, 0.2 to 0.6 for a non-negative multiplier; 100 against 1000 life gives about 0.6,
        /// so speed 0.4.
        /// </summary>
        private void TryToApplyChill(double damage, double damageColdAilmentMulti, float damageChillDuration)
        {
            if (_isDead) return;
            if (_unitSelf.ImmuneToColdChillFreeze) return;
            if (_freezeRoutine != null) return;
            float effect =  0.4f + Math.Min(0.4f, 0.5f * (float)Math.Pow((damage / _life.value ),0.4f) * (float)damageColdAilmentMulti);
            
            if (_chillRoutine != null) return;
            
            _chillRoutine = StartCoroutine(ApplyChillDuration(effect, damageChillDuration));
        }

        private void ResetChillRoutine()
        {
            _unitSelf.Visualisation.SetFreezeChillSpeed(1f);
            _unitSelf.Movement.SetFreezeChillSpeed(1f);
            
            if (_chillRoutine == null) return;
            StopCoroutine(_chillRoutine);
            _unitSelf.TagController.RemoveTag("Chill");
            _chillRoutine = null;
        }

        private IEnumerator ApplyChillDuration(float effect, float damageChillDuration)
        {
            if (_isDead)
            {
                _chillRoutine = null;
                yield break;
            }
            
            OnDisplayUnitMessage?.Invoke("CHILLED", _chillColor, _unitSelf);
            _unitSelf.TagController.AddTag("Chill");
            _unitSelf.Visualisation.SetFreezeChillSpeed(1f - effect);
            _unitSelf.Movement.SetFreezeChillSpeed(1f - effect);
            ColorSprite(_chillColor, damageChillDuration);
            yield return new WaitForSeconds(damageChillDuration);
            
            _unitSelf.Visualisation.SetFreezeChillSpeed(1f);
            _unitSelf.Movement.SetFreezeChillSpeed(1f);
            _unitSelf.TagController.RemoveTag("Chill");
            _chillRoutine = null;
        }

        /// <summary>
        /// Strictly greater, so a cost equal to current life fails: 50 life with a cost of 50
        /// returns false.
        /// </summary>
        public bool HasEnoughLife(double manaCost)
        {
            return _life.currentValue > manaCost;
        }

        /// <summary>
        /// Player-only direct change that skips energy shield, Mind Over Matter, shock and the -1
        /// floor. On death it credits the kill to this unit's own RunTracker and plays the death
        /// animation; a heal popup shows only if life is still below max afterwards.
        /// </summary>
        public void ModifyLifeSimple(double amount)
        {
            if (_isDead) return;
            
            if (!_unitSelf.isPlayer) return;
            
            _life.ModifyCurrentValue(amount);
            
            if (_life.currentValue <= 0)
            {
                SetDead();
                _unitSelf.RunTracker.AddToKills();
                _unitSelf.Visualisation.DeathAnimation();
            }
            else if (amount < 0)
            {
                AudioManager.Instance.PlaySound(SoundType.PlayerTakesDamage, 0.1f);
                ChromaticVolumeController.Instance.OnTakeDamage();
                _runTracker.DamageTaken(Math.Abs(amount));
                
                ColorSprite(Color.white);
                OnLifeModified?.Invoke(amount, Color.white, _unitSelf);
                DamageTrigger(amount);
            }
            else if (amount > 0 && !_life.MaxValue)
            {
                OnLifeModified?.Invoke(amount, Color.red, _unitSelf);
            }

            if (_unitLifeSo != null) _unitLifeSo.RuntimeCurrentValue = _life.currentValue;
        }
        
        /// <summary>
        /// Kills non-boss targets at or below the culling share of max life, capped at 40 percent;
        /// with a stat of 10, 90 of 1000 life (9 percent) is culled. All remaining life is taken
        /// off the wave requirement.
        /// </summary>
        private void CheckCullingStrike(Damage damage)
        {
            if (damage == null) return;
            if (_unitSelf.isBoss || _unitSelf.isEventBoss) return;
            double percentCullingCondition = Math.Min(40, damage.CullingStrikeStat.value);
            if (percentCullingCondition > 0 && (_life.currentValue / _life.value) <= (percentCullingCondition / 100))
            {
                OnDisplayUnitMessage?.Invoke("CULLED", Color.white, _unitSelf);
                var oldLifeValue = _life.currentValue;

                _life.OverrideCurrentValue(0f);
                
                if (!_unitSelf.isEventBoss)
                {
                    _unitSelf.GameStateSo.WaveDamageRequired -= !_unitSelf.isPlayer ? oldLifeValue : 0;
                }
                
                if (_unitLifeSo != null) _unitLifeSo.RuntimeCurrentValue = _life.currentValue;
                SetDead();
                damage.Unit.RunTracker.AddToKills();
            }
        }

        /// <summary>
        /// Returns true when the target is dead, either already or from this hit, and false for a
        /// miss, block, or survived hit.
        /// </summary>
        public bool TryToDealDamage(Damage damage)
        {
            if (_isDead) return true;

            return DealFinalDamage(damage);
        }
        
        /// <summary>
        /// Order: evasion, block, damage, crit trigger, ailment avoidance, knockback, culling
        /// strike, then ailments; each early return skips every later stage.
        /// </summary>
        private bool DealFinalDamage(Damage damage)
        {
            //Apply Accuracy here
            if (!damage.AlwaysHit)
            {
                // The miss chance depends only on whether the attacker is blinded, not on any stat
                // of this unit.
                var evasion = CalculateEvasion(damage);
                
                if (evasion)
                {
                    DisplayMessage("MISS");
                    return false;
                }
            }

            // Block is rolled even for AlwaysHit damage, and a block triggers this unit's block
            // abilities.
            var block = CalculateBlock();

            if (block)
            {
                DisplayMessage("BLOCK");
                _unitSelf.AbilityManager.BlockTrigger();
                return false;
            }

            // The Damage computes its final value against this unit, and ModifyLife receives it as
            // a loss.
            var amount = damage.GetFinalValue(_unitSelf);
            var unitDied = ModifyLife(-amount, damage);

            //ApplyOnCritEffect

            damage.CheckCriticalTrigger();

            // CheckCriticalTrigger above runs even when the hit killed; after a kill, no further
            // stage runs.
            if (unitDied) return true;
            // Avoid Ailments is capped at 75 percent; a successful avoid also skips knockback and
            // culling strike, not just ailments. At 30, a roll of 20 avoids them.
            float randomAilmentAvoidanceChance = UnityEngine.Random.Range(0f, 100f);

            if (Math.Min(75, _unitSelf.StatController.StatsDict["Avoid Ailments %"].value) >= randomAilmentAvoidanceChance)
            {
                return false;
            }

            // Culling can kill, so the dead check follows before any ailment is started.
            CalculateKnockBack(damage);
            CheckCullingStrike(damage);
            if (_isDead) return true;

            // A critical hit attempts ignite, freeze and shock without a chance roll; each attempt
            // still goes through its own immunity and duplicate rules.
            if (damage.CritMulti > 1)
            {
                InflictIgnite(damage);
                InflictFreeze(damage);
                InflictShock(damage);
            }

            // Chill needs no roll; any positive chill or freeze magnitude attempts it.
            if (damage.chillFreeze > 0)
            {
                InflictChill(damage);
            }

            // Each chance is a percent compared with a 0 to 100 roll, so 100 or more always
            // succeeds. Rolls run in turn for bleed, poison, ignite, shock, freeze, maim and
            // blind, so a crit can add a second ignite stack and a second shock effect.
            double bleedChance = damage.BleedChanceStat.value;
            
            if (bleedChance > 0)
            {
                float random = UnityEngine.Random.Range(0f, 100f);
        
                if (bleedChance >= random)
                {
                    InflictBleed(damage);
                }
            }
            
            //Poison
            double poisonChance = damage.PoisonChanceStat.value;
            
            if (poisonChance > 0)
            {
                float random = UnityEngine.Random.Range(0f, 100f);
        
                if (poisonChance >= random)
                {
                    InflictPoison(damage);
                }
            }
            
            double igniteChance = damage.IgniteChanceStat.value;
            
            if (igniteChance > 0)
            {
                float random = UnityEngine.Random.Range(0f, 100f);
        
                if (igniteChance >= random)
                {
                    InflictIgnite(damage);
                }
            }
            
            double shockChance = damage.ShockChanceStat.value;
            
            if (shockChance > 0)
            {
                float random = UnityEngine.Random.Range(0f, 100f);
        
                if (shockChance >= random)
                {
                    InflictShock(damage);
                }
            }
            
            double freezeChance = damage.FreezeChanceStat.value;
            
            if (freezeChance > 0)
            {
                float random = UnityEngine.Random.Range(0f, 100f);
        
                if (freezeChance >= random)
                {
                    InflictFreeze(damage);
                }
            }
            
            double maimChance = damage.MaimChanceStat.value;
            
            if (maimChance > 0)
            {
                float random = UnityEngine.Random.Range(0f, 100f);
        
                if (maimChance >= random)
                {
                    InflictMaim(damage);
                }
            }
            
            double blindChance = damage.BlindChanceStat.value;
            
            if (blindChance > 0)
            {
                float random = UnityEngine.Random.Range(0f, 100f);
        
                if (blindChance >= random)
                {
                    InflictBlind(damage);
                }
            }

            return false;
        }

        /// <summary>
        /// Knockback is rolled as a percent; a nonzero reverse stat pulls the unit toward the
        /// attacker instead of pushing it away.
        /// </summary>
        private void CalculateKnockBack(Damage damage)
        {
            bool applyKnockback = false;
            double knockbackChance = damage.KnockbackChanceStat.value;
            
            if (knockbackChance > 0)
            {
                float random = UnityEngine.Random.Range(0f, 100f);
        
                applyKnockback = knockbackChance >= random;
            }
            
            if (applyKnockback)
            {
                if (damage.ReverseKnockbackStat.value != 0)
                {
                    Vector3 knockbackDir = (damage.Unit.MyTransform.position - _unitSelf.MyTransform.position).normalized;
                    _unitSelf.Movement.KnockedBack(knockbackDir);
                    DisplayMessage("ATTRACT");
                }
                else
                {
                    Vector3 knockbackDir = (_unitSelf.MyTransform.position - damage.Unit.MyTransform.position).normalized;
                    _unitSelf.Movement.KnockedBack(knockbackDir);
                    DisplayMessage("KNOCKBACK");
                }
            }
        }
        
        private bool CalculateEvasion(Damage damage)
        {
            // A blinded attacker hits half the time; an attacker without Blind misses only on a
            // roll of exactly 1.
            float blindPercentage2 = damage.Unit.TagController.Tags.Contains("Blind") ? 0.5f : 1f;
            float randomAccuracyChance = UnityEngine.Random.Range(0f, 1f);
                
            return blindPercentage2 <= randomAccuracyChance;
        }
        
        private bool CalculateBlock()
        {
            // Stat is a percent capped at 75: 30 gives a 0.3 chance, 90 gives 0.75.
            float blockChance = (float) Math.Min(0.75, _unitSelf.StatController.StatsDict["Block Chance %"].value * 0.01);
            float randomBlockChance = UnityEngine.Random.Range(0f, 1f);
                
            return blockChance >= randomBlockChance;
        }
        
        private void InflictIgnite(Damage damage)
        {
            // The Inflict helpers unpack the Damage fields and cast durations to float for the
            // TryToApply methods.
            TryToApplyIgnite(damage.ignite, (float)damage.igniteDuration, damage.Unit, damage);
        }
        
        private void InflictBleed(Damage damage)
        {
            TryToApplyBleed(damage.bleed, (float)damage.bleedDuration, damage.Unit, damage);
        }
        
        private void InflictBlind(Damage damage)
        {
            TryToApplyBlind((float)damage.blindDuration, damage.Unit);
        }
        
        private void InflictMaim(Damage damage)
        {
            TryToApplyMaim((float)damage.maimDuration, damage.Unit);
        }
        
        private void InflictPoison(Damage damage)
        {
            TryToApplyPoison(damage.poison, (float)damage.poisonDuration, damage.Unit, damage);
        }
        
        private void InflictFreeze(Damage damage)
        {
            // Freeze and chill read the same chillFreeze magnitude and cold multiplier, so one
            // cold hit can attempt both.
            TryToApplyFreeze(damage.chillFreeze, damage.ColdAilmentMulti);
        }
        
        private void InflictShock(Damage damage)
        {
            TryToApplyShock(damage.shock, damage.shockAilmentMulti, (float)damage.shockDuration);
        }
        
        private void InflictChill(Damage damage)
        {
            TryToApplyChill(damage.chillFreeze, damage.ColdAilmentMulti, (float)damage.chillDuration);
        }
    }
}
