using System.Collections.Generic;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Stats;
using _ValsaDex.Scripts.Unlocks;
using UnityEngine;
using UnityEngine.UI;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Hero summary panel: shows one icon per ability and, while hovered or selected, a tooltip
    /// with damage, mana and health totals.
    /// </summary>
    public class UnitInfoUI : MonoBehaviour
    {
        [SerializeField] private UnitInfoIconUI unitInfoIconUIInfoIconPrefab;
        [SerializeField] private Transform iconParent;
        [SerializeField] private GameObject[] activeUIComponents;

        public List<UnitInfoIconUI> iconSpawned;
        private UnitComponentManager _playerUnit;
        private MouseEnterExitEvents _mouseEnterExitEvents;
        private bool _hoverExit = true;
        private bool _selected;
        private HudManager _hudManager;
        private Stat _energy;
        private Stat _life;
        private Stat _mana;

        /// <summary>
        /// Must run before any ability is added, since the ability and run events fill and clear
        /// the icons in iconSpawned.
        /// </summary>
        public void Init(UnitComponentManager playerUnit, HudManager hudManager)
        {
            _hudManager = hudManager;
            _hoverExit = true;
            _playerUnit = playerUnit;
            _playerUnit.AbilityManager.OnAbilityAdded += AddAbilityIcon;
            _playerUnit.OnRunSetup += OnRunSetup;
            _playerUnit.AbilityManager.OnAbilityRefreshed += OnRunSetup;
            // Icons start with no ability; AddAbilityIcon binds them later.
            foreach (var unitInfoIconUI in iconSpawned)
            {
                unitInfoIconUI.Init(_playerUnit, null);
            }

        }

        public void ShowActiveUIComponents()
        {
            foreach (var component in activeUIComponents)
            {
                // Components show only if the player unit was played this run; the menu variant
                // below shows them always.
                component.SetActive(_playerUnit.PlayedThisRun);
            }
        }
        
        public void ShowActiveUIComponentsInMenu()
        {
            foreach (var component in activeUIComponents)
            {
                component.SetActive(true);
            }
        }

        private void OnRunSetup()
        {
            // A run reset or ability refresh clears and hides every icon; AddAbilityIcon shows
            // them again for the current list.
            foreach (var iconUI in iconSpawned)
            {
                iconUI.Reset();
                iconUI.gameObject.SetActive(false);
            }
        }

        private void AddAbilityIcon(List<Ability.Ability> abilities)
        {
            // Hide all first so icons left over from a longer earlier list do not stay visible.
            foreach (var iconUI in iconSpawned)
            {
                iconUI.gameObject.SetActive(false);
            }
            // Throws if there are more abilities than icons in iconSpawned; icon i always shows
            // ability i.
            for (var i = 0; i < abilities.Count; i++)
            {
                iconSpawned[i].Init(_playerUnit, abilities[i]);
                iconSpawned[i].gameObject.SetActive(true);
                // The HUD is refreshed once per ability, so n abilities give n refreshes.
                _hudManager.OnUpdateHud();
            }
            
        }

        /// <summary>
        /// Rebuilt every frame while hovered, so the totals follow live values.
        /// </summary>
        private string GetInfo()
        {
            var sumDps = 0d;
            var sumMps = 0f;
            foreach (var ability in _playerUnit.AbilityManager.Abilities)
            {
                // Only abilities with a prefab count toward the per-second totals.
                if (ability.AbilitySo.AbilityPrefab is not null)
                {
                    sumDps += ability.Dps;
                    sumMps += ability.Mps;
                }
            }
            var info = "Click for Equipment, Abilities, \nStats, and Class Tree\n";
            info += GetStat("Level") + " " + _playerUnit.UnitSo.UnitName + "\n";
            info += "Damage per second: " + sumDps.ToString("n0") + "\n";
            info += "Mana Use per second: " + sumMps.ToString("f2") + "\n";
            info += "Mana gain per second: " + _playerUnit.StatController.ManaPerSecond.ToString("f2");
            // Stat lookups are cached on first use; a missing key throws here rather than in Init.
            if (_energy == null)
            {
                _energy = _playerUnit.StatController.StatsDict["Energy Shield"];
            }
            if (_life == null)
            {
                _life = _playerUnit.StatController.StatsDict["Life"];
            }
            if (_mana == null)
            {
                _mana = _playerUnit.StatController.StatsDict["Mana"];
            }
            // Current over maximum, as in "Life: 120 / 300".
            info += "\n\nEnergy: " + _energy.currentValue.ToString("n0") + " / " + _energy.value.ToString("n0");
            info += "\nLife: " + _life.currentValue.ToString("n0") + " / " + _life.value.ToString("n0");
            info += "\nMana: " + _mana.currentValue.ToString("n0") + " / " + _mana.value.ToString("n0");
            return info;
        }
        
        private string GetStat(string stat)
        {
            return "\n" + _playerUnit.StatController.StatsDict[stat].displayName + " " + _playerUnit.StatController.StatsDict[stat].value.ToString("f0");
        }

        private void Update()
        {
            // Shown every frame instead of once on enter, so the tooltip text stays current.
            if (!_hoverExit)
                TooltipUI.Instance?.Show(GetInfo(), 0f, null, true);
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
        /// The hover and select events come from the first child, so that child must carry
        /// MouseEnterExitEvents and SelectableObject.
        /// </summary>
        private void OnEnable()
        {
            if (_mouseEnterExitEvents == null)
            {
                _mouseEnterExitEvents = transform.GetChild(0).GetComponent<MouseEnterExitEvents>();
            }
            _mouseEnterExitEvents.OnMouseEnter += OnMouseEnter;
            _mouseEnterExitEvents.OnMouseExit += OnMouseExit;
            _mouseEnterExitEvents.OnSelectEvent += OnSelected;
            // Selection sets _hoverExit, which stops the per-frame hover tooltip from replacing
            // the selected one.
            _hoverExit = true;
            
            UIController.Instance.Register(transform.GetChild(0).GetComponent<SelectableObject>());
        }
        
        private void OnSelected(Vector3 position)
        {
            _hoverExit = true;
            _selected = true;
            TooltipUI.Instance?.ShowSelected(GetInfo(), transform.position, gameObject, 2f, true);
        }
        
        /// <summary>
        /// Looked up again in case OnDisable runs before OnEnable has cached the component.
        /// </summary>
        private void OnDisable()
        {
            if (_mouseEnterExitEvents == null)
            {
                _mouseEnterExitEvents = transform.GetChild(0).GetComponent<MouseEnterExitEvents>();
            }
            _mouseEnterExitEvents.OnMouseEnter -= OnMouseEnter;
            _mouseEnterExitEvents.OnMouseExit -= OnMouseExit;
            _mouseEnterExitEvents.OnSelectEvent -= OnSelected;
            _hoverExit = true;
            _selected = false;
        }
        
        private void OnDestroy()
        {
            UIController.Instance.DeRegister(transform.GetChild(0).GetComponent<SelectableObject>());
        }
    }
}
