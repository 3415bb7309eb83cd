/*
 * Runs a unit's equipped abilities each frame and fires extra casts from gameplay events: damage,
 * movement, standing still, spent mana, blocks and critical hits. AddItem and RemoveItem fill six
 * PreRunAbilities slots plus EquippedItems. UpdateAbilityToAdd then rebuilds the live Abilities
 * list from those slots, attaches support items, recomputes stats and reapplies this run's reward
 * mods. Tick counts down shared gaps, lets each ability advance its own cooldown and casts those
 * it can pay for in mana, or in life under Blood Magic, chaining into ManaSpentTrigger after each
 * cast. Init must run first because it binds the stat controller, the Mana and Trigger Twice stats
 * and, for players, the asset that mirrors mana for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Interfaces;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.Stats;
using UnityEngine;
/// <summary>
/// Controls how the ability references should behave
/// </summary>
namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Implements ITick; the per-frame work lives in Tick, which this class never calls itself.
    /// </summary>
    public class AbilityManager : MonoBehaviour, ITick
    {
        /// <summary>
        /// Set only for player units in Init. When it is null, every mirror and subscription step
        /// is skipped, while GoBack and RefreshUI use it without a check.
        /// </summary>
        private AttributeValueSo _unitManaSo;

        private StatController _statController;
        private Stat _mana;
        private float _currentTick;

        /// <summary>
        /// Global gap in seconds between normal casts. CanActivateAbility sets it to 0.15 and Tick
        /// subtracts Time.deltaTime, letting it go negative; a cast is allowed once it is no longer
        /// above zero.
        /// </summary>
        private float _cooldownBetweenAbilities;
        /// <summary>
        /// Gate for Tick, UpdateAbilityToAdd, SetDead and every trigger method.
        /// </summary>
        private bool _hasAbilities;
        /// <summary>
        /// Holds ability and support items alike by slot. UpdateAbilityToAdd reads ability slots
        /// with the indexer, so a filled PreRunAbilities entry needs its matching AbilityN key
        /// here.
        /// </summary>
        public Dictionary<Item.ItemSlot, Item> EquippedItems { get; private set; } = new Dictionary<Item.ItemSlot, Item>();
        private List<AbilitySo> _abilitySOs = new List<AbilitySo>();
        /// <summary>
        /// Written by SetAbilityVisualSetting and Revive; nothing in this class reads it.
        /// </summary>
        public bool Show { get; private set; } = true;
        public float AbilityAlpha { get; set; } = 1f;
        
        /// <summary>
        /// Raised by UpdateAbilityToAdd after every rebuild, with the live Abilities list rather
        /// than a copy, so handlers that keep it see later changes.
        /// </summary>
        public event Action<List<Ability.Ability>> OnAbilityAdded; //At the end of a run

        /// <summary>
        /// Raised at the start of UpdateAbilityToAdd, before Abilities is cleared, so handlers
        /// still see the previous list.
        /// </summary>
        public event Action OnAbilityRefreshed; //When item or support is changed

        /// <summary>
        /// Live abilities in slot order, rebuilt from PreRunAbilities by UpdateAbilityToAdd.
        /// Entries without an AbilityPrefab are treated as supports: casts, triggers and mods skip
        /// them.
        /// </summary>
        public List<Ability.Ability> Abilities { get; private set; }

        public UnitComponentManager UnitSelf { get; private set; }
        /// <summary>
        /// Holds the array the caller passed by ref at Init time; if the caller later assigns a new
        /// array to its variable, this property still points at the old one.
        /// </summary>
        public UnitComponentManager[] UnitTargets { get; private set; }
        /// <summary>
        /// Staging list that UpdateAbilityToAdd fills and empties within one call, so it is
        /// normally empty between calls.
        /// </summary>
        public List<Ability.Ability> AbilitiesToAdd { get; private set; }
        /// <summary>
        /// Reward mods gained this run, kept so RefreshAbilityMods can apply them again after each
        /// rebuild; cleared by Revive and RunEnded.
        /// </summary>
        private List<JsonStatValue> _modsAddedThisRun = new List<JsonStatValue>();
        
        /// <summary>
        /// Ability asset per equipped slot, written by AddItem and removed by RemoveItem.
        /// </summary>
        public Dictionary<Item.ItemSlot, AbilitySo> PreRunAbilitiesSosEquip { get; private set; }
        public Dictionary<int, AbilitySo> PreRunAbilitiesSos { get; private set; }
        public Dictionary<int, AbilityStatPerLevel> PreRunAbilitiesStats { get; private set; }
        public Dictionary<int, AbilityStatRequirements> PreRunAbilitiesStatsReq { get; private set; }
        /// <summary>
        /// Six slots matching Ability1 to Ability6 as index 0 to 5, where null marks an empty slot;
        /// AddItem fills them, RemoveItem empties them, and every rebuild starts from them.
        /// </summary>
        public Ability.Ability[] PreRunAbilities = new Ability.Ability[6];

        /// <summary>
        /// When true, Tick only casts Abilities[0], the lowest filled slot; read from the
        /// FIRSTABILITYONLY challenge in Revive's player path and in GoBack.
        /// </summary>
        private bool _canOnlyUseFirstAbility;

        /// <summary>
        /// Separate gaps for the movement, standing-still and critical triggers, counted down in
        /// Tick like the global gap; each is checked on entry to its trigger, not between the
        /// abilities that trigger fires.
        /// </summary>
        private double _cooldownBetweenAbilitiesTrigger;
        private double _cooldownBetweenAbilitiesTriggerStanding;
        private double _cooldownBetweenAbilitiesTriggerCrit;

        /// <summary>
        /// Any non-zero value makes every trigger method run both of its passes twice.
        /// </summary>
        private Stat triggerTwice;

        /// <summary>
        /// Must run before Tick or any trigger. Mana and Trigger Twice are looked up by name, so
        /// both must exist in the stat dictionaries. For players, the mana asset's current and max
        /// are both set to the freshly reset current mana, and UpdateStats is subscribed to keep
        /// them in step.
        /// </summary>
        public void Init(UnitSo unitSo, UnitComponentManager unitSelf, ref UnitComponentManager[] unitTargets, StatController statController)
        {
           UnitSelf = unitSelf;
           UnitTargets = unitTargets;
           _abilitySOs = unitSo.AbilitySo;
           // Decided from the unit asset here; Revive is the only other place that changes it.
           _hasAbilities = _abilitySOs.Count > 0;
           Abilities = new List<Ability.Ability>();
           AbilitiesToAdd = new List<Ability.Ability>();
           _statController = statController;
           _mana = statController.StatsDict["Mana"];
           // Read through UnitSelf's own StatController, while Mana comes from the statController
           // argument.
           triggerTwice = UnitSelf.StatController.StatsDict["Trigger Twice"];
           _mana.ResetCurrentValue();
           PreRunAbilitiesSos = new Dictionary<int, AbilitySo>();
           PreRunAbilitiesStats = new Dictionary<int, AbilityStatPerLevel>();
           PreRunAbilitiesStatsReq = new Dictionary<int, AbilityStatRequirements>();
           PreRunAbilitiesSosEquip = new Dictionary<Item.ItemSlot, AbilitySo>();
           
           if (UnitSelf.isPlayer)
           {
               _unitManaSo = UnitSelf.UnitSo.PlayerMana;
           }
           
           if (_unitManaSo != null)
           {
               _unitManaSo.RuntimeCurrentValue = _unitManaSo.RuntimeMaxValue = _mana.currentValue;
               _mana.valueChanged += UpdateStats;
               _mana.currentValueChanged += UpdateStats;
           }
        }

        /// <summary>
        /// Replaces every slot, staging and equipment collection with an empty one, dropping
        /// abilities without disabling or returning them; mana, _hasAbilities, run mods and the saw
        /// and flamethrower lists stay as they are.
        /// </summary>
        public void Reload()
        {
            Abilities = new List<Ability.Ability>();
            AbilitiesToAdd = new List<Ability.Ability>();
            PreRunAbilitiesSos = new Dictionary<int, AbilitySo>();
            PreRunAbilitiesStats = new Dictionary<int, AbilityStatPerLevel>();
            PreRunAbilitiesStatsReq = new Dictionary<int, AbilityStatRequirements>();
            PreRunAbilitiesSosEquip = new Dictionary<Item.ItemSlot, AbilitySo>();
            EquippedItems = new Dictionary<Item.ItemSlot, Item>();
            PreRunAbilities = new Ability.Ability[6];
        }

        /// <summary>
        /// Mana event handler that copies current mana and max mana (value) into the asset;
        /// subscribed only when _unitManaSo is set.
        /// </summary>
        private void UpdateStats()
        {
            _unitManaSo.RuntimeCurrentValue = _mana.currentValue;
            _unitManaSo.RuntimeMaxValue = _mana.value;
        }

        /// <summary>
        /// The early return comes before the countdowns, so no timer runs down while the unit has
        /// no abilities.
        /// </summary>
        public void Tick()
        {
            if (!_hasAbilities)
            {
                return;
            }

            // Each gap loses the frame time and may go below zero; only a value above zero blocks.
            // At 60 frames a second, a 0.15 s gap lasts about nine frames.
            _cooldownBetweenAbilities -= Time.deltaTime;

            _cooldownBetweenAbilitiesTrigger -= Time.deltaTime;
            _cooldownBetweenAbilitiesTriggerStanding -= Time.deltaTime;
            _cooldownBetweenAbilitiesTriggerCrit -= Time.deltaTime;

            //Normal Ability Run
            for (int i = 0; i < Abilities.Count; i++)
            {
                // Supports are never cast directly. This check comes before the first-ability
                // check, so with FIRSTABILITYONLY and a support at index 0 the loop reaches index
                // 1 and then stops, casting nothing.
                if (Abilities[i].AbilitySo.AbilityPrefab == null)
                {
                    continue;
                }

                if (_canOnlyUseFirstAbility)
                {
                    if (i > 0)
                    {
                        break;
                    }
                }

                Ability.Ability ability = Abilities[i];

                bool wasRun = false;
                // The ability advances its own state first; if that leaves a cooldown pending,
                // Cooldown is called and the ability neither pays nor casts this frame.
                ability.Tick(this);
                if (ability.IsCooldownPending)
                {
                    ability.Cooldown();
                    continue;
                }

                // The cost is paid during the check, so the mana or life is already gone by the
                // time Run is called.
                wasRun = CanActivateAbility(ability);
                if (!wasRun)
                {
                    continue;
                }

                // The sound plays only after payment has succeeded.
                AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);

                // Run is followed by ManaSpentTrigger, so mana-spent abilities fire after every
                // normal cast, including one paid with life under Blood Magic.
                ability.Run(this);

                if (wasRun)
                {
                    ManaSpentTrigger();
                }
            }

            // Runs after the cast loop, every frame while any saw or flamethrower is tracked, so
            // their positions follow the unit.
            if (repositionSaw.Count > 0)
            {
                RepositionSaw();
            }

            if (repositionFlamethrower.Count > 0)
            {
                RepositionFlamethrower();
            }
        }
        /// <summary>
        /// Let's me know if I can activate the given ability
        /// </summary>
        private bool CanActivateAbility(Ability.Ability ability)
        {
            //Generic Check
            if (UnitSelf.AbilityController.SpawnedAbilitiesActiveCount > _maxActiveAbilityCount)
            {
                return false;
            }

            // Abilities flagged IsTrigger are cast only by the trigger methods. The count check
            // above uses >, so casting stops only once more than _maxActiveAbilityCount spawned
            // abilities are active.
            if (ability.AbilitySo.AbilityInfo.IsTrigger)
            {
                return false;
            }

            //Alright...don't trigger anything until my cooldown has gone off.
            if (_cooldownBetweenAbilities > 0)
            {
                return false;
            }

            //You have Blood Magic!
            var cost = ability.GetManaCost();
            // Any non-zero Blood Magic value switches payment to life. Example: with cost 20 and
            // enough life, 20 life is taken and the 0.15 s gap starts; without enough life it
            // fails and mana is never tried.
            if (_statController.StatsDict["Blood Magic"].value != 0)
            {
                if (UnitSelf.Damageable.HasEnoughLife(cost))
                {
                    UnitSelf.Damageable.ModifyLifeSimple(-cost);
                    _cooldownBetweenAbilities = 0.15f;
                    return true;
                }
                return false;
            }


            // Example: with 15 mana and cost 20 the check fails and nothing is spent; with 50 mana
            // it pays and leaves 30.
            if (_mana.currentValue < cost)
            {
                return false;
            }

            _mana.ModifyCurrentValue(-cost);
            if (_unitManaSo != null)
            {
                _unitManaSo.RuntimeCurrentValue = _mana.currentValue;
            }
            // The global gap starts only with a paid cast, so an ability that cannot afford its
            // cost does not hold back the others.
            _cooldownBetweenAbilities = 0.15f;
            return true;

        }

        /// <summary>
        /// Looks up Mana again, so later steps act on the stat object the controller holds now.
        /// Players get mana refilled, handlers added and the first-ability challenge re-read; other
        /// units lose slot Ability1 and may get a new ability from a challenge or their boss list.
        /// Both paths end by rebuilding with run mods cleared.
        /// </summary>
        public void Revive()
        {
            _mana = _statController.StatsDict["Mana"];

            if (_unitManaSo != null)
            {
                // += adds handlers rather than replacing them, so each Revive on the same stat
                // adds one more pair; UpdateStats only copies values, so extra calls give the same
                // result.
                _mana.valueChanged += UpdateStats;
                _mana.currentValueChanged += UpdateStats;

                _mana.ResetCurrentValue();
                // Unlike Init, both asset values come from value, the max, after the reset.
                _unitManaSo.RuntimeCurrentValue = _unitManaSo.RuntimeMaxValue = _mana.value;
                
                _canOnlyUseFirstAbility = UnitSelf.ChallengeController.IsChallengeActive(ChallengeType.FIRSTABILITYONLY);

            }
            else
            {
               _mana.ResetCurrentValue();
               // Empties the first slot before any replacement; this already runs one rebuild
               // through UpdateAbilityToAdd.
               RemoveItem(Item.ItemSlot.Ability1);

               if (UnitSelf.ChallengeController.IsChallengeActive(ChallengeType.RANDOMABILITIES))
               {
                  // Unity's integer Random.Range excludes the upper bound, so the index runs from
                  // 0 to Count - 1.
                  int abilityIndex = UnityEngine.Random.Range(0, UnitSelf.GameStateSo.AbilitySos.Count);

                  var unitSo = UnitSelf.GameStateSo.AbilitySos[abilityIndex];

                  var abilityItem = new AbilityItem(unitSo, Rarity.Common, 1, new List<JsonStatValue>(), false);
                  
                  // AddItem rebuilds before _hasAbilities is set on the next line, so if the flag
                  // was false that inner rebuild returns at once; the rebuild at the end of Revive
                  // then picks up the new ability.
                  AddItem(Item.ItemSlot.Ability1, abilityItem);
                  _hasAbilities = Show = true;
               }
               else if (UnitSelf.isEventBoss||UnitSelf.isBoss)
               {
                   // Bosses take the first entry of their own AbilitySo list, and Show is set to
                   // the same value as the flag.
                   _hasAbilities = Show = UnitSelf.UnitSo.AbilitySo.Count > 0;

                   // A boss with an empty AbilitySo list gets no ability.
                   if (_hasAbilities)
                   {
                       var abilityItem = new AbilityItem(UnitSelf.UnitSo.AbilitySo[0], Rarity.Common, 1, new List<JsonStatValue>(), false);

                       AddItem(Item.ItemSlot.Ability1, abilityItem);
                   }
               }
            }
            
            // Abilities is cleared and the mods are dropped before the rebuild, so
            // RefreshAbilityMods inside it reapplies nothing left over from the last run.
            Abilities.Clear();
            _modsAddedThisRun.Clear();
            UpdateAbilityToAdd();
        }

        /// <summary>
        /// This can add and remove abilities
        /// </summary>
        private void UpdateAbilityToAdd()
        {
            // With no abilities nothing is rebuilt and no event fires, so Abilities keeps whatever
            // it held.
            if (!_hasAbilities)
            {
                return;
            }
            
            OnAbilityRefreshed?.Invoke();
            
            Abilities.Clear();
            AbilitiesToAdd.Clear();
            //PreRun Abilities are GO!
            for (int i = 0; i < PreRunAbilities.Length; i++)
            {
                if (PreRunAbilities[i] == null)
                {
                    continue;
                }

                // Each filled slot is registered with the controller again on every rebuild.
                UnitSelf.AbilityController.AddToAbilityInUse(PreRunAbilities[i]);
                // Slot index i pairs with AbilityN and SupportN. The ability item comes from the
                // indexer and must be present; the support uses TryGetValue, so an empty support
                // slot passes null.
                switch (i)
                {
                    case 0:
                        PreRunAbilities[i].AddAbilityItem(EquippedItems[Item.ItemSlot.Ability1] as AbilityItem);
                        EquippedItems.TryGetValue(Item.ItemSlot.Support1, out var support);
                        PreRunAbilities[i].AddAbilitySupportItem(support as AbilityItem);
                        break;
                    case 1:
                        PreRunAbilities[i].AddAbilityItem(EquippedItems[Item.ItemSlot.Ability2] as AbilityItem);
                        EquippedItems.TryGetValue(Item.ItemSlot.Support2, out var support2);
                        PreRunAbilities[i].AddAbilitySupportItem(support2 as AbilityItem);
                        break;
                    case 2:
                        PreRunAbilities[i].AddAbilityItem(EquippedItems[Item.ItemSlot.Ability3] as AbilityItem);
                        EquippedItems.TryGetValue(Item.ItemSlot.Support3, out var support3);
                        PreRunAbilities[i].AddAbilitySupportItem(support3 as AbilityItem);
                        break;
                    case 3:
                        PreRunAbilities[i].AddAbilityItem(EquippedItems[Item.ItemSlot.Ability4] as AbilityItem);
                        EquippedItems.TryGetValue(Item.ItemSlot.Support4, out var support4);
                        PreRunAbilities[i].AddAbilitySupportItem(support4 as AbilityItem);
                        break;
                    case 4:
                        PreRunAbilities[i].AddAbilityItem(EquippedItems[Item.ItemSlot.Ability5] as AbilityItem);
                        EquippedItems.TryGetValue(Item.ItemSlot.Support5, out var support5);
                        PreRunAbilities[i].AddAbilitySupportItem(support5 as AbilityItem);
                        break;
                    case 5:
                        PreRunAbilities[i].AddAbilityItem(EquippedItems[Item.ItemSlot.Ability6] as AbilityItem);
                        EquippedItems.TryGetValue(Item.ItemSlot.Support6, out var support6);
                        PreRunAbilities[i].AddAbilitySupportItem(support6 as AbilityItem);
                        break;
                }
                AbilitiesToAdd.Add(PreRunAbilities[i]);
            }

            // Slot order is kept, so Abilities[0] is the lowest filled slot. Only non-player
            // abilities get SetCooldown here.
            foreach (Ability.Ability ability in AbilitiesToAdd)
            {
                Abilities.Add(ability);
                ability.UpdateDamage(UnitSelf);
                if (!UnitSelf.isPlayer)
                {
                    ability.SetCooldown();
                }
            }
            AbilitiesToAdd.Clear();
            // Stats are recomputed only once the whole list is in place, because UpdateAllStats
            // receives the full list; the event and the mod refresh come after.
            UpdateAllAbilities();
            OnAbilityAdded?.Invoke(Abilities);

            RefreshAbilityMods();
        }

        /// <summary>
        /// Disables and returns every live ability and clears the tracked saws and flamethrowers.
        /// PreRunAbilities and EquippedItems are kept, so Revive or GoBack can rebuild from them.
        /// </summary>
        public void SetDead()
        {
            if (!_hasAbilities)
            {
                return;
            }

            foreach (Ability.Ability ability in Abilities)
            {
                ability.DisableAbilities();
                UnitSelf.AbilityController.ReturnAbility(ability);
            }
            repositionSaw.Clear();
            repositionFlamethrower.Clear();
            Abilities.Clear();
        }

        /// <summary>
        /// When MaxValue is true, both the change and the callback are skipped. Otherwise amount is
        /// added as given, so negative values drain mana, and the callback receives the amount,
        /// blue and this unit.
        /// </summary>
        public void ModifyMana(double amount,  Action<double, Color, UnitComponentManager> onOnLifeModified)
        {
            if (_mana.MaxValue)
            {
                return;
            }

            _mana.ModifyCurrentValue(amount);

            onOnLifeModified?.Invoke(amount, Color.blue, UnitSelf);
        }

        /// <summary>
        /// This is when I open my in game menu. I need to update stats when rune is added just for UI's sake
        /// </summary>
        public void InMenuStatsUpdate()
        {
            // AbilitiesToAdd is usually empty here because each rebuild clears it; slot abilities
            // get fresh damage even when they are not in Abilities.
            for (int i = 0; i < AbilitiesToAdd.Count; i++)
            {
                AbilitiesToAdd[i].UpdateDamage(UnitSelf);
            }

            for (int i = 0; i < PreRunAbilities.Length; i++)
            {
                if (PreRunAbilities[i] != null)
                {
                    PreRunAbilities[i].UpdateDamage(UnitSelf);
                }
            }
        }

        /// <summary>
        /// The mod is recorded first so later rebuilds keep it, then applied now to every live
        /// ability that has a prefab.
        /// </summary>
        public void AddModFromReward(JsonStatValue mod)
        {
            _modsAddedThisRun.Add(mod);
            foreach (Ability.Ability ability in Abilities)
            {
                if (ability.AbilitySo.AbilityPrefab == null)
                {
                    continue;
                }
                ability.AddModStat(mod);
            }
        }

        /// <summary>
        /// For weapon abilities not support
        /// </summary>
        private void RefreshAbilityMods()
        {
            // Two passes: first strip entries from every ability with a prefab, then apply every
            // recorded mod.
            foreach (Ability.Ability ability in Abilities)
            {
                if (ability.AbilitySo.AbilityPrefab == null)
                {
                    continue;
                }

                // Walks backwards so RemoveAt does not shift entries that have not been visited
                // yet; only entries whose format is showModAsIs are dropped.
                for (int i = ability.AbilityStats.Count - 1; i >= 0; i--)
                {
                    if (ability.AbilityStats[i].format == "showModAsIs")
                    {
                        ability.AbilityStats.RemoveAt(i);
                    }
                }
            }
            
            foreach (Ability.Ability ability in Abilities)
            {
                if (ability.AbilitySo.AbilityPrefab == null)
                {
                    continue;
                }

                // Example: after two rewards, each ability with a prefab gets AddModStat twice,
                // once per mod, in the order they were won.
                foreach (JsonStatValue mod in _modsAddedThisRun)
                {
                    ability.AddModStat(mod);
                }
            }
        }
        
        public void SetAbilityVisualSetting(bool show)
        {
            Show = show;
        }
        
        public void SetAbilityVisualAlphaSetting(float abilityAlpha)
        {
            AbilityAlpha = abilityAlpha;
        }

        /// <summary>
        /// Empties only the three index-keyed pre-run dictionaries; slots, equipped items,
        /// PreRunAbilitiesSosEquip and live abilities are untouched.
        /// </summary>
        public void ClearAllAbilities()
        {
            PreRunAbilitiesSos.Clear();
            PreRunAbilitiesStats.Clear();
            PreRunAbilitiesStatsReq.Clear();
        }

        /// <summary>
        /// Returns null for a slot with no item.
        /// </summary>
        public Item GetItemInSlot(Item.ItemSlot equipLocation)
        {
            return EquippedItems.ContainsKey(equipLocation) ? EquippedItems[equipLocation] : null;
        }

        /// <summary>
        /// item must be an AbilityItem, since its jsonItem is read through an as cast. The slot
        /// entry is overwritten, and the ability fetched from the controller gets the item and
        /// fresh damage. Only ability slots store it in PreRunAbilities; a support is reached
        /// through EquippedItems during the rebuild. An ability already in the slot is replaced
        /// without being disabled or returned here; RemoveItem is the method that does that.
        /// </summary>
        public void AddItem(Item.ItemSlot slot, Item item)
        {
            EquippedItems[slot] = item;

            var jsonItem = (item as AbilityItem).jsonItem;
            PreRunAbilitiesSosEquip[slot] = jsonItem;

            var ability = UnitSelf.AbilityController.GetAbility(jsonItem);
            ability.AddAbilityItem(item as AbilityItem);
            ability.UpdateDamage(UnitSelf);

            switch (slot)
            {
                case Item.ItemSlot.Ability1:
                    PreRunAbilities[0] = ability;
                    // Index records the slot number on the ability itself.
                    ability.Index = 0;
                    break;
                case Item.ItemSlot.Ability2:
                    PreRunAbilities[1] = ability;
                    ability.Index = 1;
                    break;
                case Item.ItemSlot.Ability3:
                    PreRunAbilities[2] = ability;
                    ability.Index = 2;
                    break;
                case Item.ItemSlot.Ability4:
                    PreRunAbilities[3] = ability;
                    ability.Index = 3;
                    break;
                case Item.ItemSlot.Ability5:
                    PreRunAbilities[4] = ability;
                    ability.Index = 4;
                    break;
                case Item.ItemSlot.Ability6:
                    PreRunAbilities[5] = ability;
                    ability.Index = 5;
                    break;
                default:
                    break;

            }

            // Always rebuilds; the call does nothing while _hasAbilities is false.
            UpdateAbilityToAdd();
        }

        /// <summary>
        /// Supports, which have no prefab, only refresh their own stats; other abilities get the
        /// full Abilities list and then new damage.
        /// </summary>
        private void UpdateAllAbilities()
        {
            foreach (Ability.Ability ability in Abilities)
            {
                if (ability.AbilitySo.AbilityPrefab == null)
                {
                    ability.UpdateAllStatsSupport();
                }
                else
                {
                    ability.UpdateAllStats(Abilities);
                    ability.UpdateDamage(UnitSelf);
                }
            }
        }

        /// <summary>
        /// For ability slots, the ability is disabled and returned and its PreRunAbilities entry
        /// emptied before the rebuild, while EquippedItems is cleared only after it. For support
        /// slots, the item is removed first so the rebuild attaches no support. Removing an ability
        /// slot leaves its matching support in EquippedItems.
        /// </summary>
        public void RemoveItem(Item.ItemSlot slot)
        {
            switch (slot)
            {
                case Item.ItemSlot.Ability1:
                    // ReturnAbility is called even when the slot was already empty, and then
                    // receives null.
                    PreRunAbilities[0]?.DisableAbilities();
                    UnitSelf.AbilityController.ReturnAbility(PreRunAbilities[0]);
                    PreRunAbilities[0] = null;
                    break;
                case Item.ItemSlot.Ability2:
                    PreRunAbilities[1]?.DisableAbilities();
                    UnitSelf.AbilityController.ReturnAbility(PreRunAbilities[1]);
                    PreRunAbilities[1] = null;
                    break;
                case Item.ItemSlot.Ability3:
                    PreRunAbilities[2]?.DisableAbilities();
                    UnitSelf.AbilityController.ReturnAbility(PreRunAbilities[2]);
                    PreRunAbilities[2] = null;
                    break;
                case Item.ItemSlot.Ability4:
                    PreRunAbilities[3]?.DisableAbilities();
                    UnitSelf.AbilityController.ReturnAbility(PreRunAbilities[3]);
                    PreRunAbilities[3] = null;
                    break;
                case Item.ItemSlot.Ability5:
                    PreRunAbilities[4]?.DisableAbilities();
                    UnitSelf.AbilityController.ReturnAbility(PreRunAbilities[4]);
                    PreRunAbilities[4] = null;
                    break;
                case Item.ItemSlot.Ability6:
                    PreRunAbilities[5]?.DisableAbilities();
                    UnitSelf.AbilityController.ReturnAbility(PreRunAbilities[5]);
                    PreRunAbilities[5] = null;
                    break;
                default:
                    EquippedItems.Remove(slot); //This is an attempt to have all stats apply on support
                    PreRunAbilitiesSosEquip.Remove(slot);
                    break;
            }

            // The rebuild never reads the removed ability slot from EquippedItems, because its
            // PreRunAbilities entry is already null.
            UpdateAbilityToAdd();

            // For support slots, these two removals find nothing, as the default case has already
            // removed them.
            EquippedItems.Remove(slot); //This is an attempt to have all stats apply on support
            PreRunAbilitiesSosEquip.Remove(slot);
        }

        /// <summary>
        /// Expects a player, since _unitManaSo is used without a null check. Works like Revive's
        /// player path but keeps the current Mana stat object and the run mods, so the rebuild
        /// reapplies mods already won.
        /// </summary>
        public void GoBack()
        {
            _mana.valueChanged += UpdateStats;
            _mana.currentValueChanged += UpdateStats;

            _mana.ResetCurrentValue();

            _unitManaSo.RuntimeCurrentValue = _unitManaSo.RuntimeMaxValue = _mana.value;

            _canOnlyUseFirstAbility = UnitSelf.ChallengeController.IsChallengeActive(ChallengeType.FIRSTABILITYONLY);
            
            Abilities.Clear();
            UpdateAbilityToAdd();
        }

        /// <summary>
        /// Expects a player for the same reason; asks the mana asset to raise its change
        /// notification.
        /// </summary>
        public void RefreshUI()
        {
            _unitManaSo.ForceOnValueChanged();
        }

        /// <summary>
        /// I exist to say to all the abilities that something has been hit so trigger spots
        /// Trigger twice doesn't care about 0 cooldown
        /// </summary>
        public void DamageTrigger(double amount)
        {
            if (!_hasAbilities)
            {
                return;
            }

            // Non-player units never react to triggers.
            if (!UnitSelf.isPlayer)
            {
                return;
            }

            // Same ceiling as casting: more than _maxActiveAbilityCount active spawned abilities
            // blocks every trigger cast.
            if (UnitSelf.AbilityController.SpawnedAbilitiesActiveCount > _maxActiveAbilityCount)
            {
                return;
            }

            // Example: Trigger Twice 0 gives one round; any other value gives two.
            int executeCount = triggerTwice.value == 0 ? 1:2;

            // Unlike the movement, standing and crit triggers, no timer limits this one.
            for (int i = 0; i < executeCount; i++)
            {
                //Normal Trigger
                for (var j = 0; j < Abilities.Count; j++)
                {
                    if (Abilities[j].AbilitySo.AbilityPrefab == null)
                    {
                        continue;
                    }

                    Ability.Ability ability = Abilities[j];

                    // A pending cooldown skips the ability, but no mana or gap check is made
                    // before Run.
                    if (ability.IsCooldownPending)
                    {
                        continue;
                    }

                    if (!ability.AbilitySo.AbilityInfo.isTriggerDamage)
                    {
                        continue;
                    }

                    AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                    ability.Run(this);
                }

                //Hit Damaged Trigger - copied from the normal trigger
                if (UnitSelf.StatController.StatsDict["Trigger Abilities On Damaged"].value == 0)
                {
                    continue;
                }

                // Reached only when Trigger Abilities On Damaged is non-zero: every ability with a
                // prefab except movement triggers is force-run, with no cooldown or cost check.
                // Example: with Trigger Twice on and abilities A (damage trigger) and B, one hit
                // runs A twice and force-runs A and B twice each.
                for (var j = 0; j < Abilities.Count; j++)
                {
                    if (Abilities[j].AbilitySo.AbilityPrefab == null)
                    {
                        continue;
                    }

                    Ability.Ability ability = Abilities[j];

                    if (ability.AbilitySo.AbilityInfo.isTriggerMovement)
                    {
                        continue;
                    }

                    AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                    ability.ForceRun(this);
                }
            }
        }
        
        /// <summary>
        /// The 0.75 s timer is checked once on entry; inside one call every qualifying ability
        /// fires in both rounds, and each one sets the timer again.
        /// </summary>
        public void MovementTrigger()
        {
            if (!_hasAbilities)
            {
                return;
            }

            if (!UnitSelf.isPlayer)
            {
                return;
            }

            if (UnitSelf.AbilityController.SpawnedAbilitiesActiveCount > _maxActiveAbilityCount)
            {
                return;
            }
            
            if (_cooldownBetweenAbilitiesTrigger>0)
            {
                return;
            }
            
            int executeCount = triggerTwice.value == 0 ? 1:2;

            for (int l = 0; l < executeCount; l++)
            {
                //Normal Trigger
                for (var i = 0; i < Abilities.Count; i++)
                {
                    if (Abilities[i].AbilitySo.AbilityPrefab == null)
                    {
                        continue;
                    }

                    Ability.Ability ability = Abilities[i];

                    if (ability.IsCooldownPending)
                    {
                        continue;
                    }

                    if (!ability.AbilitySo.AbilityInfo.isTriggerMovement)
                    {
                        continue;
                    }

                    AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                    ability.Run(this);

                    _cooldownBetweenAbilitiesTrigger = 0.75f;
                }

                //Hit Movement Trigger - copied from the normal trigger
                if (UnitSelf.StatController.StatsDict["Trigger Abilities On Movement"].value == 0)
                {
                    continue;
                }

                // This forced pass pays its cost through CanTriggerAbility, unlike the forced
                // passes of the damage, mana-spent, block and crit triggers.
                for (var i = 0; i < Abilities.Count; i++)
                {
                    if (Abilities[i].AbilitySo.AbilityPrefab == null)
                    {
                        continue;
                    }

                    Ability.Ability ability = Abilities[i];

                    if (ability.AbilitySo.AbilityInfo.isTriggerMovement)
                    {
                        continue;
                    }

                    if (!CanTriggerAbility(ability))
                    {
                        continue;
                    }

                    AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                    ability.ForceRun(this);

                    _cooldownBetweenAbilitiesTrigger = 0.75f;
                }
            }
        }

        /// <summary>
        /// Payment check for forced trigger casts, without the IsTrigger filter and without reading
        /// or setting the global gap. The mana path calls ManaSpentTrigger after paying; the Blood
        /// Magic path returns without it.
        /// </summary>
        private bool CanTriggerAbility(Ability.Ability ability)
        {
            //Generic Check
            if (UnitSelf.AbilityController.SpawnedAbilitiesActiveCount > _maxActiveAbilityCount)
            {
                return false;
            }
            
            //You have Blood Magic!
            var cost = ability.GetManaCost();
            if (_statController.StatsDict["Blood Magic"].value != 0)
            {
                if (UnitSelf.Damageable.HasEnoughLife(cost))
                {
                    UnitSelf.Damageable.ModifyLifeSimple(-cost);
                    return true;
                }
                return false;
            }


            if (_mana.currentValue < cost)
            {
                return false;
            }

            _mana.ModifyCurrentValue(-cost);
            if (_unitManaSo != null)
            {
                _unitManaSo.RuntimeCurrentValue = _mana.currentValue;
            }
            // A forced movement or standing cast that spends mana therefore also fires the
            // mana-spent abilities.
            ManaSpentTrigger();
            return true;

        }

        /// <summary>
        /// Same shape as MovementTrigger but with its own 0.75 s timer, so movement and standing
        /// casts do not hold each other back.
        /// </summary>
        public void StandingStillTrigger()
        {
            if (!_hasAbilities)
            {
                return;
            }

            if (!UnitSelf.isPlayer)
            {
                return;
            }

            if (UnitSelf.AbilityController.SpawnedAbilitiesActiveCount > _maxActiveAbilityCount)
            {
                return;
            }
            
            if (_cooldownBetweenAbilitiesTriggerStanding>0)
            {
                return;
            }
            
            int executeCount = triggerTwice.value == 0 ? 1:2;

            for (int l = 0; l < executeCount; l++)
            {
                //Normal Trigger
                for (var i = 0; i < Abilities.Count; i++)
                {
                    if (Abilities[i].AbilitySo.AbilityPrefab == null)
                    {
                        continue;
                    }

                    Ability.Ability ability = Abilities[i];

                    if (ability.IsCooldownPending)
                    {
                        continue;
                    }

                    if (!ability.AbilitySo.AbilityInfo.isTriggerStandingStill)
                    {
                        continue;
                    }

                    AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                    ability.Run(this);

                    _cooldownBetweenAbilitiesTriggerStanding = 0.75f;
                }

                //Hit Standing Still Trigger - copied from the normal trigger
                if (UnitSelf.StatController.StatsDict["Trigger Abilities On Standing Still"].value == 0)
                {
                    continue;
                }

                for (var i = 0; i < Abilities.Count; i++)
                {
                    if (Abilities[i].AbilitySo.AbilityPrefab == null)
                    {
                        continue;
                    }

                    Ability.Ability ability = Abilities[i];

                    // As in the other forced passes, abilities flagged as movement triggers are
                    // excluded.
                    if (ability.AbilitySo.AbilityInfo.isTriggerMovement)
                    {
                        continue;
                    }

                    if (!CanTriggerAbility(ability))
                    {
                        continue;
                    }

                    AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                    ability.ForceRun(this);

                    _cooldownBetweenAbilitiesTriggerStanding = 0.75f;
                }
            }
        }
        
         /// <summary>
         /// Called by Tick after every normal cast and by CanTriggerAbility after a mana payment.
         /// It has no timer, and its forced pass runs without paying.
         /// </summary>
         private void ManaSpentTrigger()
        {
            if (!_hasAbilities)
            {
                return;
            }

            if (!UnitSelf.isPlayer)
            {
                return;
            }

            if (UnitSelf.AbilityController.SpawnedAbilitiesActiveCount > _maxActiveAbilityCount)
            {
                return;
            }
            
            int executeCount = triggerTwice.value == 0 ? 1:2;

            for (int l = 0; l < executeCount; l++)
            {
                //Normal Trigger
                for (var i = 0; i < Abilities.Count; i++)
                {
                    if (Abilities[i].AbilitySo.AbilityPrefab == null)
                    {
                        continue;
                    }

                    Ability.Ability ability = Abilities[i];

                    if (ability.IsCooldownPending)
                    {
                        continue;
                    }

                    if (!ability.AbilitySo.AbilityInfo.isTriggerManaSpent)
                    {
                        continue;
                    }

                    AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                    ability.Run(this);
                }

                //Hit Mana Spent Trigger - copied from the normal trigger
                if (UnitSelf.StatController.StatsDict["Trigger Abilities On Mana Spent"].value == 0)
                {
                    continue;
                }

                for (var i = 0; i < Abilities.Count; i++)
                {
                    if (Abilities[i].AbilitySo.AbilityPrefab == null)
                    {
                        continue;
                    }

                    Ability.Ability ability = Abilities[i];

                    if (ability.AbilitySo.AbilityInfo.isTriggerMovement)
                    {
                        continue;
                    }

                    AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                    ability.ForceRun(this);
                }
            }
        }
        
         /// <summary>
         /// Same shape as the damage trigger: no timer, Run for block-flagged abilities, and a
         /// forced pass without cost when Trigger Abilities On Block is non-zero.
         /// </summary>
         public void BlockTrigger()
         {
             if (!_hasAbilities)
             {
                 return;
             }

             if (!UnitSelf.isPlayer)
             {
                 return;
             }

             if (UnitSelf.AbilityController.SpawnedAbilitiesActiveCount > _maxActiveAbilityCount)
             {
                 return;
             }
            
             int executeCount = triggerTwice.value == 0 ? 1:2;

             for (int l = 0; l < executeCount; l++)
             {
                 //Normal Trigger
                 for (var i = 0; i < Abilities.Count; i++)
                 {
                     if (Abilities[i].AbilitySo.AbilityPrefab == null)
                     {
                         continue;
                     }

                     Ability.Ability ability = Abilities[i];

                     if (ability.IsCooldownPending)
                     {
                         continue;
                     }

                     if (!ability.AbilitySo.AbilityInfo.isTriggerBlock)
                     {
                         continue;
                     }

                     AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                     ability.Run(this);
                 }
                 
                 //Block Trigger - copied from the normal trigger
                 if (UnitSelf.StatController.StatsDict["Trigger Abilities On Block"].value == 0)
                 {
                     continue;
                 }
                 
                 for (var i = 0; i < Abilities.Count; i++)
                 {
                     if (Abilities[i].AbilitySo.AbilityPrefab == null)
                     {
                         continue;
                     }

                     Ability.Ability ability = Abilities[i];

                     if (ability.AbilitySo.AbilityInfo.isTriggerMovement)
                     {
                         continue;
                     }

                     AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                     ability.ForceRun(this);
                 }
             }
         }
         
         /// <summary>
         /// Limited by a 0.1 s timer, and ignored while the game clock reads below 1.
         /// </summary>
         public void CriticalTrigger()
         {
             if (!_hasAbilities)
             {
                 return;
             }

             if (!UnitSelf.isPlayer)
             {
                 return;
             }

             if (UnitSelf.AbilityController.SpawnedAbilitiesActiveCount > _maxActiveAbilityCount)
             {
                 return;
             }
             
             if (_cooldownBetweenAbilitiesTriggerCrit>0)
             {
                 return;
             }

             if (UnitSelf.GameStateSo.GameTime < 1)
             {
                 return;
             }
             
             int executeCount = triggerTwice.value == 0 ? 1:2;

             for (int l = 0; l < executeCount; l++)
             {
                 //Normal Trigger
                 for (var i = 0; i < Abilities.Count; i++)
                 {
                     if (Abilities[i].AbilitySo.AbilityPrefab == null)
                     {
                         continue;
                     }

                     Ability.Ability ability = Abilities[i];

                     if (ability.IsCooldownPending)
                     {
                         continue;
                     }

                     if (!ability.AbilitySo.AbilityInfo.isTriggerCrit)
                     {
                         continue;
                     }

                     AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                     ability.Run(this);

                     _cooldownBetweenAbilitiesTriggerCrit = 0.1f;
                 }
            
                 //Crit Trigger - copied from the normal trigger
                 if (UnitSelf.StatController.StatsDict["Trigger Abilities On Critical Hit"].value == 0)
                 {
                     continue;
                 }
                 
                 for (var i = 0; i < Abilities.Count; i++)
                 {
                     if (Abilities[i].AbilitySo.AbilityPrefab == null)
                     {
                         continue;
                     }

                     Ability.Ability ability = Abilities[i];

                     if (ability.AbilitySo.AbilityInfo.isTriggerMovement)
                     {
                         continue;
                     }

                     AudioManager.Instance.PlaySound(SoundType.PlayerAttack, 0.1f);
                     ability.ForceRun(this);

                     _cooldownBetweenAbilitiesTriggerCrit = 0.1f;
                 }
             }
         }

        /// <summary>
        /// Anything that does not move and doesn't cancel when the ability is disabled needs to be handled as one giant package
        /// </summary>
        private List<AbilityAction> repositionSaw = new List<AbilityAction>();
        /// <summary>
        /// Same role for flamethrower actions; SetDead empties both lists.
        /// </summary>
        private List<AbilityAction> repositionFlamethrower = new List<AbilityAction>();

        /// <summary>
        /// Sorts actions by the AbilityID strings saw and flamethrower; other IDs and actions with
        /// no Ability are ignored. Adding an action already tracked logs and changes nothing;
        /// removing one not tracked has no effect.
        /// </summary>
        public void TrackAbility(AbilityAction abilityAction, bool toAdd)
        {
            if (abilityAction.Ability == null)
            {
                return;
            }

            if (toAdd)
            {
                if (abilityAction.Ability.AbilitySo.AbilityID == "saw")
                {
                    if (repositionSaw.Contains(abilityAction))
                    {
                        Debug.Log("Duplicate Saw Tracked");
                        return;
                    }

                    repositionSaw.Add(abilityAction);
                }
                else if (abilityAction.Ability.AbilitySo.AbilityID == "flamethrower")
                {
                    if (repositionFlamethrower.Contains(abilityAction))
                    {
                        Debug.Log("Duplicate Flame Tracked");
                        return;
                    }

                    repositionFlamethrower.Add(abilityAction);
                }
            }
            else
            {
                if (abilityAction.Ability.AbilitySo.AbilityID == "saw")
                {
                    repositionSaw.Remove(abilityAction);
                }
                else if (abilityAction.Ability.AbilitySo.AbilityID == "flamethrower")
                {
                    repositionFlamethrower.Remove(abilityAction);
                }
            }
        }
        
        /// <summary>
        /// Spreads the saws evenly on a circle of radius 1 around the unit's position plus its
        /// collider center; 6.28318 is about 2π. Example: four saws get angles 0, π/2, π and 3π/2,
        /// which gives offsets (1,0), (0,1), (-1,0) and (0,-1). Adding or removing one re-spaces
        /// all of them on the next Tick.
        /// </summary>
        private void RepositionSaw()
        {
            var repositionCount = repositionSaw.Count;
            for (int i = 0; i < repositionCount; i++)
            {
                float angle = i * (6.28318f / repositionCount);
                float x = Mathf.Cos(angle);
                float y = Mathf.Sin(angle);
                
                // Each entry is placed around its own UnitSelf, but the spacing counts every entry
                // in the list together.
                repositionSaw[i].MyTransform.position = repositionSaw[i].UnitSelf.MyTransform.position+repositionSaw[i].UnitSelf.UnitSo.ColliderCenter + new Vector3(x,y,0);
            }
        }

        /// <summary>
        /// Same spread for flamethrowers, called from Tick in the same way.
        /// </summary>
        public void RepositionFlamethrower()
        {
            var repositionCount = repositionFlamethrower.Count;
            for (int i = 0; i < repositionCount; i++)
            {
                float angle = i * (6.28318f / repositionCount);
                float x = Mathf.Cos(angle);
                float y = Mathf.Sin(angle);
                
                repositionFlamethrower[i].MyTransform.position = repositionFlamethrower[i].UnitSelf.MyTransform.position + repositionFlamethrower[i].UnitSelf.UnitSo.ColliderCenter + new Vector3(x,y,0);
            }
        }

        /// <summary>
        /// Drops this run's reward mods; live abilities keep theirs until the next rebuild.
        /// </summary>
        public void RunEnded()
        {
            _modsAddedThisRun.Clear();
        }
        
        /// <summary>
        /// Ceiling on active spawned abilities. Every check uses &gt;, so at exactly 1000 active,
        /// casts are still allowed.
        /// </summary>
        int _maxActiveAbilityCount = 1000;
    }
}
