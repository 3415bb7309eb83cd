/*
 * Shows one equipped slot of the selected player's pre-run loadout, together with its tooltip.
 * UpdateSlots reads this slot's key from the player's AbilityManager dictionaries, caches either
 * an ability or a stat entry, and sets the icon. Update then rebuilds the tooltip text from that
 * cache every frame while the slot is hovered or selected. Hover and select state come from a
 * MouseEnterExitEvents component on the same object, which the slot subscribes to only while
 * enabled. UpdateSlots has to run again whenever the player changes, or the cached entries will
 * not match.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    public class EquippedAbilitySlotUI : MonoBehaviour
    {
        /// <summary>
        /// Dictionary key for this slot: a multiple of 100 (0, 100, 200) marks an ability slot, and
        /// any other value marks a stat slot whose ability is keyed at the lower multiple of 100.
        /// </summary>
        [SerializeField] private int index;
        [SerializeField] private Image icon;
        
        private ConfigureClassUI _configureClassUI;
        private Scriptable.Abilities.AbilitySo _abilitySo;
        private Scriptable.Components.AbilityStatPerLevel _abilityStatPerLevel;
        private Scriptable.Components.AbilityStatRequirements _abilityStatRequirements;
        private Misc.MouseEnterExitEvents _mouseEnterExitEvents;
        /// <summary>
        /// True while the pointer is outside the slot; it starts true so that no tooltip shows
        /// before the first enter event.
        /// </summary>
        private bool _hoverExit = true;
        /// <summary>
        /// Set by the select event and cleared on mouse exit or on re-enable; Update reads it only
        /// while the pointer is outside.
        /// </summary>
        private bool _selected;

        private Sprite[] _abilityStatSprites;

        public void UpdateSlots()
        {
            // In ability slots both stat references are cleared, so GetInfo takes its ability
            // branch.
            if (index % 100 == 0)
            {
                if (_configureClassUI.CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesSos.ContainsKey(index))
                {
                    _abilitySo = _configureClassUI.CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesSos[index];
                    icon.sprite = _abilitySo.Icon;
                    icon.color = _abilitySo.Color;
                    icon.enabled = true;
                    _abilityStatPerLevel = null;
                    _abilityStatRequirements = null;
                }
                else
                {
                    icon.enabled = false;
                    _abilitySo = null;
                    _abilityStatPerLevel = null;
                    _abilityStatRequirements = null;
                }
            }
            else
            {
                // When the key is absent, the slot is hidden and every cached reference is
                // cleared, so GetInfo returns an empty string.
                if (_configureClassUI.CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesStats.ContainsKey(index))
                {
                    // Integer division drops the last two digits to find the parent ability, e.g.
                    // index 205 gives 205 / 100 = 2, and 2 * 100 = 200.
                    var makeDivisionByHundred = (index / 100) * 100;
                    if (_configureClassUI.CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesSos
                        .ContainsKey(makeDivisionByHundred))
                    {
                        _abilitySo = _configureClassUI.CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesSos[
                            makeDivisionByHundred];
                    }
                    else
                    {
                        _abilitySo = null;
                    }

                    _abilityStatPerLevel =
                        _configureClassUI.CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesStats[index];
                    // Read with the same key without a ContainsKey check, so the requirements
                    // dictionary needs an entry for every key in the stats dictionary.
                    _abilityStatRequirements =
                        _configureClassUI.CurrentSelectedPlayer.AbilityManager.PreRunAbilitiesStatsReq[index];
                    // The icon is the sprite whose name equals the stat id; FirstOrDefault yields
                    // null when none matches, which leaves the image without a sprite.
                    icon.sprite = _abilityStatSprites.FirstOrDefault(x => x.name == _abilityStatPerLevel.id);
                    icon.enabled = true;
                }
                else
                {
                    icon.enabled = false;
                    _abilitySo = null;
                    _abilityStatPerLevel = null;
                    _abilityStatRequirements = null;
                }
            }
        }

        private void Update()
        {
            // Nothing is shown until a player is selected, because GetInfo reads through
            // CurrentSelectedPlayer.
            if (_configureClassUI.CurrentSelectedPlayer == null)
            {
                return;
            }
            
            // Hover takes precedence over selection, and a selected slot anchors its tooltip at
            // its own position only after the pointer has left. The text is rebuilt every frame so
            // the figures follow live stat changes.
            if (_hoverExit == false)
            {
                var infoText = GetInfo();
                TooltipUI.Instance?.Show(infoText, 0f, null, true);
            }
            else
            {
                if (_selected)
                {
                    var infoText = GetInfo();
                    TooltipUI.Instance?.ShowSelected(infoText, transform.position, gameObject, 0f, true);
                }
            }
        }

        private string GetInfo()
        {
            // Only ability slots produce text; stat slots and empty slots fall through to the
            // empty string.
            if (_abilityStatPerLevel == null && _abilitySo != null)
            {
                var selectedAbility = _configureClassUI.CurrentSelectedPlayer.AbilityManager.PreRunAbilities
                    .FirstOrDefault(x => x.AbilitySo == _abilitySo);

                if (selectedAbility == null)
                {
                    return "";
                }
                
                // Recalculated before CooldownFinal, Dps, Mps and the damage instance are read, so
                // these reflect the player's current stats.
                selectedAbility.UpdateDamage(_configureClassUI.CurrentSelectedPlayer);
                
                var cd = selectedAbility.CooldownFinal;
                var dps = selectedAbility.Dps;
                var mps = selectedAbility.Mps;

                var infoText = selectedAbility.AbilitySo.AbilityName + "\n";
                       infoText += selectedAbility.AbilitySo.AbilityDescription;
                      infoText += "\n----------";
                      // "n0" rounds to a whole number with group separators, e.g. 1234.6 becomes
                      // 1,235; mana use and cooldown keep two decimals through "f2".
                      infoText += "\nDamage per second: " + dps.ToString("n0") + "\n";
                      infoText += "Mana Use per second: " + mps.ToString("f2") + "\n";
                      infoText += "Cooldown: " + cd.ToString("f2") + "\n";
                      infoText += "----------";
                      
                      // Each damage type is listed only when its display value is nonzero, so an
                      // ability that deals only fire damage shows just the fire line.
                      if (selectedAbility.DamageInstance.Physical.finalValueDisplay != 0)
                      {
                          infoText += "\nPhysical Damage: " + selectedAbility.DamageInstance.Physical.finalValueDisplay.ToString("f0");
                      }
                      
                      if (selectedAbility.DamageInstance.Fire.finalValueDisplay != 0)
                      {
                          infoText += "\nFire Damage: " + selectedAbility.DamageInstance.Fire.finalValueDisplay.ToString("f0");
                      }
                      
                      if (selectedAbility.DamageInstance.Lightning.finalValueDisplay != 0)
                      {
                          infoText += "\nLightning Damage: " + selectedAbility.DamageInstance.Lightning.finalValueDisplay.ToString("f0");
                      }
                      
                      if (selectedAbility.DamageInstance.Cold.finalValueDisplay != 0)
                      {
                          infoText += "\nCold Damage: " + selectedAbility.DamageInstance.Cold.finalValueDisplay.ToString("f0");
                      }
                      
                      if (selectedAbility.DamageInstance.Chaos.finalValueDisplay != 0)
                      {
                          infoText += "\nChaos Damage: " + selectedAbility.DamageInstance.Chaos.finalValueDisplay.ToString("f0");
                      }
                      infoText += "\n----------";
                return infoText;
            }

            return "";
        }

        private void OnMouseEnter()
        {
            _hoverExit = false;
        }

        private void OnMouseExit()
        {
            _hoverExit = true;
            // Leaving also drops the selection, so the selected-tooltip path in Update stops until
            // the next select event.
            _selected = false;
            TooltipUI.Instance?.Hide();
        }
        
        
        private void OnEnable()
        {
            // Fetched once and reused, so OnDisable removes handlers from the same instance they
            // were added to.
            if (_mouseEnterExitEvents == null)
            {
                _mouseEnterExitEvents = GetComponent<Misc.MouseEnterExitEvents>();
            }
            _mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
            
            _mouseEnterExitEvents.OnMouseExit += OnMouseExit;
            
            _mouseEnterExitEvents.OnSelectEvent += OnSelected;
            _hoverExit = true;
            _selected = false;
            
            // The slot registers its sibling SelectableObject on every enable; the matching
            // DeRegister happens in OnDestroy, not in OnDisable.
            UIController.Instance.Register(GetComponent<SelectableObject>());
        }
        
        private void OnSelected(Vector3 obj)
        {
            _selected = true;
        }

        private void OnDisable()
        {
            if (_mouseEnterExitEvents == null)
            {
                _mouseEnterExitEvents = GetComponent<Misc.MouseEnterExitEvents>();
            }
            _mouseEnterExitEvents.OnMouseEnter -= OnMouseEnter;
            _mouseEnterExitEvents.OnMouseExit -= OnMouseExit;
            _mouseEnterExitEvents.OnSelectEvent -= OnSelected;
            _hoverExit = true;
            _selected = false;
        }
        
        private void OnDestroy()
        {
            UIController.Instance.DeRegister(GetComponent<SelectableObject>());
        }
    }
}
