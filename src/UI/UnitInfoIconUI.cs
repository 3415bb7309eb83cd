/*
 * Shows an ability's icon on a unit info panel and builds a text tooltip from the ability's
 * current stats. While the pointer is over the icon, or after it has been selected, the tooltip is
 * rebuilt every frame. Init supplies the unit and ability. Update reads two flags that the enter,
 * exit and select handlers set through a MouseEnterExitEvents component on the same object.
 * OnEnable subscribes those handlers and registers the object's SelectableObject with
 * UIController; OnDisable unsubscribes them and OnDestroy deregisters.
 */
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    public class UnitInfoIconUI : MonoBehaviour
    {
        [SerializeField] private Image icon;
        /// <summary>
        /// True means the pointer is not over the icon; starting true keeps any tooltip from
        /// showing before the first enter event.
        /// </summary>
        private bool _hoverExit = true;
        private UnitComponentManager _unitSelf;
        private Ability.Ability _ability;
        private bool _selected;
        private MouseEnterExitEvents _mouseEnterExitEvents;

        /// <summary>
        /// Clears the hover flag but not _selected. A null ability is still stored, which makes
        /// Update skip all tooltip work, and the icon then keeps whatever sprite and color it
        /// already had.
        /// </summary>
        public void Init(UnitComponentManager unitSelf, Ability.Ability ability)
        {
            _hoverExit = true;
            _unitSelf = unitSelf;
            _ability = ability;
            if (_ability == null)
            {
                return;
            }

            icon.sprite = _ability.AbilitySo.Icon;
            icon.color = _ability.AbilitySo.Color;
        }

        /// <summary>
        /// Calls UpdateDamage with the owning unit first, so the cooldown, DPS, mana and per-type
        /// damage values read afterward reflect that unit. Only reached with a non-null ability,
        /// because Update returns early otherwise.
        /// </summary>
        private string GetInfo()
        {
            _ability.UpdateDamage(_unitSelf);

            float cooldown = _ability.CooldownFinal;
            double duration = _ability.GetMaxTimeAlive();
            double dps = _ability.Dps;
            float mps = _ability.Mps;

            string rarityInfo = _ability.AbilityItem.rarity + " " + _ability.AbilitySo.AbilityName + "\n";
            rarityInfo += _ability.AbilitySo.AbilityInfo.elementType + ", ";
            // Tags are joined with ", " and no separator after the last one, so tags A, B, C give
            // "A, B, C". An empty tag array leaves a trailing ", " after the element type.
            for (int i = 0; i < _ability.AbilitySo.Tags.Length; i++)
            {
                rarityInfo += _ability.AbilitySo.Tags[i];
                if (i != _ability.AbilitySo.Tags.Length - 1)
                {
                    rarityInfo += ", ";
                }
            }

            // The damage, mana, cooldown, duration and per-type damage sections appear only when
            // the ability has a prefab; otherwise the text goes straight to the stat lists.
            if (_ability.AbilitySo.AbilityPrefab != null)
            {
                // "n0" rounds to a whole number with group separators, so 1234.6 prints as "1,235"
                // under an en-US culture.
                rarityInfo += "\nDamage per second: " + dps.ToString("n0") + "\n";
                rarityInfo += "Damage per cast: " + _ability.Dpc.ToString("n0") + "\n";
                // Optional lines with a zero value are skipped, and "f2" shows two decimals, so a
                // value of 0.5 prints as "0.50".
                if (mps != 0)
                {
                    rarityInfo += "Mana Use per second: " + mps.ToString("f2") + "\n";
                }

                if (_ability.GetManaCost() != 0)
                {
                    rarityInfo += "Mana Use per cast: " + _ability.GetManaCost().ToString("f2") + "\n";
                }

                if (cooldown != 0)
                {
                    rarityInfo += "Cooldown: " + cooldown.ToString("f2") + "\n";
                }

                if (duration != 0)
                {
                    rarityInfo += "Duration: " + duration.ToString("f2") + "\n";
                }

                rarityInfo += "Critical Strike Chance: " + _ability.GetCriticalStrikeChance().ToString("f2") + "%\n";
                rarityInfo += "----------";

                // Each damage-type line appears only when its display value is nonzero. The order
                // is fixed: physical, fire, lightning, cold, chaos, bleed, ignite, poison.
                if (_ability.DamageInstance.Physical.finalValueDisplay != 0)
                {
                    rarityInfo += "\nPhysical Damage: " + _ability.DamageInstance.Physical.finalValueDisplay.ToString("n0");
                }

                if (_ability.DamageInstance.Fire.finalValueDisplay != 0)
                {
                    rarityInfo += "\nFire Damage: " + _ability.DamageInstance.Fire.finalValueDisplay.ToString("n0");
                }

                if (_ability.DamageInstance.Lightning.finalValueDisplay != 0)
                {
                    rarityInfo += "\nLightning Damage: " +
                                  _ability.DamageInstance.Lightning.finalValueDisplay.ToString("n0");
                }

                if (_ability.DamageInstance.Cold.finalValueDisplay != 0)
                {
                    rarityInfo += "\nCold Damage: " + _ability.DamageInstance.Cold.finalValueDisplay.ToString("n0");
                }

                if (_ability.DamageInstance.Chaos.finalValueDisplay != 0)
                {
                    rarityInfo += "\nChaos Damage: " + _ability.DamageInstance.Chaos.finalValueDisplay.ToString("n0");
                }

                if (_ability.DamageInstance.Bleed.finalValueDisplay != 0)
                {
                    rarityInfo += "\nBleed Damage: " + _ability.DamageInstance.Bleed.finalValueDisplay.ToString("n0");
                }

                if (_ability.DamageInstance.Ignite.finalValueDisplay != 0)
                {
                    rarityInfo += "\nIgnite Damage: " + _ability.DamageInstance.Ignite.finalValueDisplay.ToString("n0");
                }

                if (_ability.DamageInstance.Poison.finalValueDisplay != 0)
                {
                    rarityInfo += "\nPoison Damage: " + _ability.DamageInstance.Poison.finalValueDisplay.ToString("n0");
                }

                rarityInfo += "\n----------";
            }

            // Two passes over the same stats list them in groups: first those with format "#",
            // then, after a divider, those with "showModAsIs". Stats with any other format are not
            // shown.
            foreach (AbilityStat stat in _ability.AbilityStats)
            {
                if (stat.format == "#")
                {
                    rarityInfo += "\n" + stat.displayId;
                }
            }

            rarityInfo += "\n----------";

            foreach (AbilityStat stat in _ability.AbilityStats)
            {
                if (stat.format == "showModAsIs")
                {
                    rarityInfo += "\n" + stat.displayId;
                }
            }

            return rarityInfo;
        }

        private void Update()
        {
            if (_ability == null)
            {
                return;
            }

            // Hover takes priority, because this branch returns before the selected branch is
            // reached.
            if (!_hoverExit)
            {
                TooltipUI.Instance?.Show(GetInfo(), 0.0f, null, true);
                return;
            }

            if (_selected)
            {
                // This is re-shown every frame with a 2 s timeout. Losing the selection counts as
                // an exit, which clears the flag and hides the tooltip.
                TooltipUI.Instance?.ShowSelected(GetInfo(), transform.position, gameObject, 2.0f, true);
            }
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
        /// The component is looked up once and cached, and both flags are cleared so a re-enabled
        /// icon starts with no tooltip showing.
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

        /// <summary>
        /// The position argument is ignored; selecting only sets the flag that Update checks.
        /// </summary>
        private void OnSelected(Vector3 obj)
        {
            _selected = true;
        }

        /// <summary>
        /// Unsubscribing mirrors OnEnable, so repeated enable and disable cycles don't stack
        /// duplicate handlers. The UIController registration is undone only in OnDestroy.
        /// </summary>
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
        }

        private void OnDestroy()
        {
            UIController.Instance.DeRegister(GetComponent<SelectableObject>());
        }

        /// <summary>
        /// Clears only the references, leaving the flags and icon as they are; Update then returns
        /// early until Init supplies an ability.
        /// </summary>
        public void Reset()
        {
            _unitSelf = null;
            _ability = null;
        }
    }
}
