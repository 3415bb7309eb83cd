using System.Linq;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// A slot shows either an ability (when no stat-per-level is given) or an ability stat, and
    /// keeps a tooltip up while hovered or selected.
    /// </summary>
    public class AbilitySlotUI : MonoBehaviour
    {
        private AbilitySo _abilitySo;
        private Image _icon;
        private Image _background;
        private ConfigureClassUI _configureClassUI;
        private bool _hoverExit = true;
        private Button _button;
        private AbilityStatPerLevel _abilityStatPerLevel;
        private AbilityStatRequirements _abilityStatRequirements;
        private MouseEnterExitEvents _mouseEnterExitEvents;
        private bool _selected;
        private UnitComponentManager _currentSelectedPlayer;
        private bool _allowed;
        private bool _notEnoughStr;
        private bool _notEnoughDex;
        private bool _notEnoughInt;

        /// <summary>
        /// Called again whenever the slot is reused; every per-slot field is reset here so nothing
        /// from the previous content carries over.
        /// </summary>
        public void Init(
            ConfigureClassUI configureClassUI,
            UnitComponentManager currentSelectedPlayer,
            AbilitySo abilitySo,
            Sprite[] abilityStatSprites,
            AbilityStatPerLevel abilityStatPerLevel = null,
            AbilityStatRequirements abilityStatRequirements = null)
        {
            // One-time setup keyed on the cached icon, so the click listener is added once even
            // though Init runs many times. Child order is assumed: child 1 is the background with
            // two children to hide, child 2 is the icon.
            if (_icon is null)
            {
                _icon = transform.GetChild(2).GetComponent<Image>();
                _icon.enabled = true;
                _background =  transform.GetChild(1).GetComponent<Image>();
                transform.GetChild(1).GetChild(0).gameObject.SetActive(false);
                transform.GetChild(1).GetChild(1).gameObject.SetActive(false);
                _button = GetComponent<Button>();
                _button.onClick.AddListener(OnClick);
            }

            _currentSelectedPlayer = currentSelectedPlayer;
            _configureClassUI = configureClassUI;
            _abilitySo = abilitySo;
            _abilityStatPerLevel = abilityStatPerLevel;
            _abilityStatRequirements = abilityStatRequirements;

            // Cleared before the checks below, because they only ever set these flags to true.
            _notEnoughStr = false;
            _notEnoughDex = false;
            _notEnoughInt = false;

            // Ability mode: no stat requirements apply, so the slot is always allowed and
            // clickable.
            if (_abilityStatPerLevel == null)
            {
                _icon.sprite = _abilitySo is null ? null : _abilitySo.Icon;
                _icon.color = _abilitySo is null ? Color.white : _abilitySo.Color;
                _allowed = true;
                _button.interactable = true;
                
                // Green marks an ability already in the player's pre-run set; white means not
                // chosen.
                if (currentSelectedPlayer.AbilityManager.PreRunAbilitiesSos
                    .ContainsValue(_abilitySo))
                {
                    _background.color = Color.green;
                    return;
                }
                _background.color = Color.white;
                return;
            }
            
            //ability is not found, its empty slot for stats that no abilities want
            if (abilitySo is null)
            {
                _allowed = false;
                _button.interactable = false;
            }
            else
            {
                // An empty or null allowedTypes list accepts any ability; otherwise one matching
                // tag on the ability is enough.
                if (_abilityStatPerLevel.allowedTypes is { Length: > 0 })
                {
                    _allowed = false;
                    foreach (var tag in _abilitySo.Tags)
                    {
                        if (_abilityStatPerLevel.allowedTypes.Contains(tag))
                        {
                            _allowed = true;
                        }
                    }

                    _button.interactable = _allowed;
                }
                else
                {
                    _allowed = true;
                    _button.interactable = true;
                }

                // The values are truncated to int before comparing, so 9.9 Strength fails a
                // requirement of 10. These keys must exist in StatsDict or the lookup throws.
                var str = (int)_currentSelectedPlayer .StatController .StatsDict["Strength"].value;
                var dex = (int)_currentSelectedPlayer .StatController .StatsDict["Dexterity"].value;
                var ints = (int)_currentSelectedPlayer .StatController .StatsDict["Intelligence"].value;
                if (_abilityStatRequirements != null && _abilityStatRequirements.statRequirements.str > str)
                {
                    _notEnoughStr = true;
                }
                if (_abilityStatRequirements != null && _abilityStatRequirements.statRequirements.dex > dex)
                {
                    _notEnoughDex = true;
                }
                if (_abilityStatRequirements != null && _abilityStatRequirements.statRequirements.ints > ints)
                {
                    _notEnoughInt = true;
                }

                // A stat shortfall disables the button even when the tags match.
                if (_notEnoughStr || _notEnoughDex || _notEnoughInt)
                {
                    _button.interactable = false;
                }
            }
                    
            // The stat icon is the sprite whose name equals the stat id; with no match the sprite
            // is null.
            _icon.sprite = abilityStatSprites.FirstOrDefault(x => x.name == _abilityStatPerLevel.id);
            // The background shows one state by priority: black (incompatible) beats red (missing
            // stats) beats green (already chosen) beats white.
            if (!_allowed)
            {
                _background.color = Color.black;
                return;
            }
            if (_notEnoughStr || _notEnoughDex || _notEnoughInt)
            {
                _background.color = Color.red;
                return;
            }

            if (currentSelectedPlayer.AbilityManager.PreRunAbilitiesStats.ContainsValue(_abilityStatPerLevel))
            {
                _background.color = Color.green;
                return;
            }
            _background.color = Color.white;
        }

        public void OnClick()
        {
        }

        private void Update()
        {
            if (_currentSelectedPlayer is null)
            {
                return;
            }

            if (!_hoverExit)
            {
                TooltipUI.Instance?.Show(GetInfo(), duration: 0.0f, null, true);
            }
            else if (_selected)
            {
                TooltipUI.Instance?
                    .ShowSelected(GetInfo(), 
                        transform.position,
                        gameObject,
                        duration: 0.0f,
                        true);
            }
        }

        /// <summary>
        /// Builds the tooltip text: an ability summary, or a stat description with its requirements
        /// and any blocking reason.
        /// </summary>
        private string GetInfo()
        {
            if (_abilityStatPerLevel == null) //ability
            {
                if (_abilitySo is null) //nothing is equipped picture
                {
                    return "";
                }

                // The player's own pre-run instance is preferred, so the numbers shown reflect it;
                // a fresh instance from the ability is used only when it is not equipped.
                Ability.Ability ability = _configureClassUI.CurrentSelectedPlayer.AbilityManager
                    .PreRunAbilities.FirstOrDefault(x => x.AbilitySo == _abilitySo);
                if (ability == null)
                {
                    ability = _abilitySo.GetAbility();
                }

                ability.UpdateDamage(
                    _configureClassUI.CurrentSelectedPlayer);

                float cooldownFinal = ability.CooldownFinal;
                
                double dps = ability.Dps;
                float manaPerUse = ability.Mps;
                string returnString = "";
                returnString += ability.AbilitySo.AbilityName + "\n";
                returnString += ability.AbilitySo.AbilityDescription + "\n";
                for (var i = 0; i < ability.AbilitySo.Tags.Length; i++)
                {
                    returnString += ability.AbilitySo.Tags[i];
                    if (i != ability.AbilitySo.Tags.Length - 1)
                    {
                        returnString += ", ";
                    }
                }

                returnString += "\n----------";
                returnString += "\nDamage per second: " + dps.ToString("n0") + "\n";
                returnString += "Mana Use per second: " + manaPerUse.ToString("f2") + "\n";
                returnString += "Cooldown: " + cooldownFinal.ToString("f2") + "\n";
                returnString += "----------";

                // Only damage types with a nonzero value get a line.
                if (ability.DamageInstance.Physical.finalValueDisplay != 0)
                {
                    returnString += "\nPhysical Damage: " + ability.DamageInstance.Physical.finalValueDisplay.ToString("f0");
                }

                if (ability.DamageInstance.Fire.finalValueDisplay != 0)
                {
                    returnString += "\nFire Damage: " + ability.DamageInstance.Fire.finalValueDisplay.ToString("f0");
                }

                if (ability.DamageInstance.Lightning.finalValueDisplay != 0)
                {
                    returnString += "\nLightning Damage: " + ability.DamageInstance.Lightning.finalValueDisplay.ToString("f0");
                }

                if (ability.DamageInstance.Cold.finalValueDisplay != 0)
                {
                    returnString += "\nCold Damage: " + ability.DamageInstance.Cold.finalValueDisplay.ToString("f0");
                }

                if (ability.DamageInstance.Chaos.finalValueDisplay != 0)
                {
                    returnString += "\nChaos Damage: " + ability.DamageInstance.Chaos.finalValueDisplay.ToString("f0");
                }

                returnString += "\n----------";
                
                return returnString;
            }

            if (_abilityStatPerLevel != null) //ability stat
            {
                // Stat mode reads requirements without a null check, so a stat slot needs them
                // set.
                AbilityStatRequirements requirements = _abilityStatRequirements;
                string returnString = "";
                returnString += _abilityStatPerLevel.name;
                returnString += "\n" + _abilityStatPerLevel.description;
                returnString += "\n----------";

                // The mana multiplier grows 2% per required level, e.g. level 15 gives 100 + 30 =
                // 130%. The two special formats are fixed at 200%.
                var multiplier = 100f + (requirements.requiredLevel * 2f);
                if (_abilityStatPerLevel.format == "showAsIs")
                {
                    multiplier = 200f;
                }
                if (_abilityStatPerLevel.format == "ignore")
                {
                    multiplier = 200f;
                }
                returnString += "\nMana Multiplier: " + multiplier.ToString() + "%";
                
                if (requirements.requiredLevel > 0)
                {
                    returnString += "\nReq. level: " + requirements.requiredLevel.ToString();
                }
                if (requirements.statRequirements.str > 0)
                {
                    returnString += " | STR: " + requirements.statRequirements.str.ToString();
                }
                if (requirements.statRequirements.dex > 0)
                {
                    returnString += " | DEX: " + requirements.statRequirements.dex.ToString();
                }
                if (requirements.statRequirements.ints > 0)
                {
                    returnString += " | INT: " + requirements.statRequirements.ints.ToString();
                }

                returnString += "\n----------";
                
                var abilityStat = new AbilityStat()
                {
                    displayId = _abilityStatPerLevel.displayId,
                    format = _abilityStatPerLevel.format,
                    id = _abilityStatPerLevel.id,
                    value = requirements.value
                };

                // For the "{0}" format, {0} is replaced by the value and {1} by valueMax, both
                // with one decimal.
                if (abilityStat.format == "{0}")
                {
                    string tempString = abilityStat.displayId.Replace("{0}", abilityStat.value.ToString("f1"))
                        .Replace("{1}", requirements.valueMax.ToString("f1"));
                    
                    returnString += "\n" + tempString;
                }
                else
                {
                    returnString += "\n" + abilityStat.GetDisplayInfo();
                }
                
                // Incompatibility hides the stat-shortfall messages, matching the background
                // priority.
                if (!_allowed)
                {
                    returnString += "\n" + "\n" + "NOT COMPATIBLE";
                }
                else
                {
                    if (_notEnoughStr)
                    {
                        returnString += "\n" + "\n" + "MISSING STRENGTH";
                    }
                    if (_notEnoughDex)
                    {
                        returnString += "\n" + "\n" + "MISSING DEXTERITY";
                    }
                    if (_notEnoughInt)
                    {
                        returnString += "\n" + "\n" + "MISSING INTELLIGENCE";
                    }
                }

                return returnString;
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
            _selected = false;
            TooltipUI.Instance?.Hide();
        }

        /// <summary>
        /// Handlers are attached on enable and removed on disable, so a slot that is off gets no
        /// hover or select events.
        /// </summary>
        private void OnEnable()
        {
            if (_mouseEnterExitEvents == null)
            {
                _mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }

            _mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
            _mouseEnterExitEvents.OnMouseExit += OnMouseExit;
            _mouseEnterExitEvents.OnSelectEvent += OnSelected;

            _hoverExit = true;
            _selected = false;
            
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
                _mouseEnterExitEvents = GetComponent<MouseEnterExitEvents>();
            }

            _mouseEnterExitEvents.OnMouseEnter -= OnMouseEnter;
            _mouseEnterExitEvents.OnMouseExit -= OnMouseExit;
            _mouseEnterExitEvents.OnSelectEvent -= OnSelected;

            _hoverExit = true;
            _selected = false;
            // Clearing the player stops Update from showing tooltips until Init runs again.
            _currentSelectedPlayer = null;
        }

        /// <summary>
        /// It registers on every enable but deregisters only on destroy.
        /// </summary>
        private void OnDestroy()
        {
            UIController.Instance.DeRegister(GetComponent<SelectableObject>());
        }
    }
}
