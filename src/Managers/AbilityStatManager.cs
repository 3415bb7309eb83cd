/*
 * Manages the run's reward offers, which come in five kinds: boss, survivor, level, kill and item.
 * Each offer is an array of three options. Each kind follows the same cycle. A Reward method draws
 * three options. In Random or Planned run mode it applies one of them at random right away; in
 * other modes it queues the offer and opens its window. A Present method shows the first queued
 * offer in a slot UI with a position counter, and the Flip methods page through the queue. A pick
 * method applies the chosen option, removes its offer and shows the next one; when a queue
 * empties, OpenAnyRewardWindowWithPendingRewards opens the next kind that still has offers, one
 * window at a time. Rerolls spend 5% of max run experience to swap an offer in place, and Init
 * must run before everything else because it creates the queues and wires the slot clicks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Every reward kind has its own set of parallel fields: open button, trigger object, window,
    /// slot UI, counter text, pending queue and currently shown offer. A change to one kind's flow
    /// usually has to be repeated for the other four.
    /// </summary>
    public class AbilityStatManager : MonoBehaviour
    {
        /// <summary>
        /// Buttons that reopen each reward window. A Present call shows the button, and it is
        /// hidden again when its kind's queue empties or the run ends.
        /// </summary>
        [field: SerializeField] public ButtonOnClickAction OpenButton { get; private set; }
        [field: SerializeField] public ButtonOnClickAction OpenSurvivorButton { get; private set; }
        [field: SerializeField] public ButtonOnClickAction OpenLevelUpButton { get; private set; }
        [field: SerializeField] public ButtonOnClickAction OpenKillButton { get; private set; }
        [field: SerializeField] public ButtonOnClickAction OpenItemButton { get; private set; }
        /// <summary>
        /// OnStartRun switches these on only when the matching stat pool has fewer than three
        /// entries. It always switches the item trigger off.
        /// </summary>
        [field: SerializeField] public GameObject OpenButtonTrigger { get; private set; }
        [field: SerializeField] public GameObject OpenSurvivorButtonTrigger { get; private set; }
        [field: SerializeField] public GameObject OpenLevelUpButtonTrigger { get; private set; }
        [field: SerializeField] public GameObject OpenKillButtonTrigger { get; private set; }
        [field: SerializeField] public GameObject OpenItemButtonTrigger { get; private set; }
        
        /// <summary>
        /// Shared run state. It supplies run experience for rerolls, the wave count used to scale
        /// rolled values and gold for discard refunds, and it stores the auto-discard choices.
        /// </summary>
        [SerializeField] private GameStateSo gameStateSo;
        [SerializeField] private GameObject rewardWindow;
        [SerializeField] private GameObject rewardSurvivorWindow;
        [SerializeField] private GameObject rewardLevelWindow;
        [SerializeField] private GameObject rewardKillWindow;
        [SerializeField] private GameObject rewardItemWindow;
        /// <summary>
        /// Source of the per-level ability stats that Init copies into _abilityStatPerLevel.
        /// </summary>
        [SerializeField] private Scriptable.Components.JsonScriptableObject jsonScriptableObject;
        [SerializeField] private InputReaderSo inputReaderSo;

        /// <summary>
        /// Slot UIs, each displaying one offer of three options. Init wires their OnClick to the
        /// matching pick method, and they are re-initialised whenever the shown offer changes.
        /// </summary>
        [SerializeField] private RewardSlotUI rewardSlotUISpawned;
        [SerializeField] private RewardSlotUI rewardSlotUISpawnedSurvivor;
        [SerializeField] private RewardSlotUI rewardSlotUISpawnedLevel;
        [SerializeField] private RewardSlotUI rewardSlotUISpawnedKill;
        [SerializeField] private RewardSlotUI rewardSlotUISpawnedItem;
        /// <summary>
        /// Counter texts written as position / total by the UpdateLeftRight methods, for example "2
        /// / 3" when the second of three queued offers is shown.
        /// </summary>
        [SerializeField] private TextMeshProUGUI rewardCount;
        [SerializeField] private TextMeshProUGUI rewardCountSurvivor;
        [SerializeField] private TextMeshProUGUI rewardCountLevel;
        [SerializeField] private TextMeshProUGUI rewardCountKill;
        [SerializeField] private TextMeshProUGUI rewardCountItem;

        /// <summary>
        /// Kind tag carried by each option. Rerolls copy it from the offer they replace instead of
        /// setting it themselves.
        /// </summary>
        public enum RewardType
        {
            Boss,
            Survivor,
            Level,
            Wave,
            Kill,
            Item
        }
        
        /// <summary>
        /// Set by Init. Boss offers leave out units flagged skip, while survivor, level and kill
        /// picks apply to every unit in the array.
        /// </summary>
        private UnitComponentManager[] _playerUnits;
        private AbilitySo[] _abilitySos;
        private List<AbilityStatPerLevel> _abilityStatPerLevel;
        private UnlockManager _unlockManager;
        private ItemController _itemController;
        private AbilityController _abilityController;
        private PassiveTreeUI _passiveTreeUI;
        /// <summary>
        /// Queues of offers per kind, each entry an array of three options. Entries are compared by
        /// reference, so the same array is never queued twice, and a reroll swaps its entry at the
        /// same index.
        /// </summary>
        private List<RewardResults[]> _pendingRewards;
        private List<RewardResults[]> _pendingRewardsSurvivor;
        private List<RewardResults[]> _pendingRewardsLevel;
        private List<RewardResults[]> _pendingRewardsKill;
        private List<RewardResults[]> _pendingRewardsItem;
        /// <summary>
        /// Offer currently shown in each slot UI, or null when none is shown. A Present call
        /// displays its argument only while this is null, so callers set it to null first when they
        /// want the view to switch.
        /// </summary>
        private RewardResults[] _currentlyShownReward;
        private RewardResults[] _currentlyShownRewardSurvivor;
        private RewardResults[] _currentlyShownRewardLevel;
        private RewardResults[] _currentlyShownRewardKill;
        private RewardResults[] _currentlyShownRewardItem;
        private CraftOptionManager _craftOptionManager;
        /// <summary>
        /// Pause callback from Init. OnRewardWindowOpened invokes it with true while any window is
        /// open in DIY mode and with false once none is.
        /// </summary>
        private Action<bool> _onPauseTriggered;
        /// <summary>
        /// Auto-discard flags per rarity. They start false on each instance and change only through
        /// UpdateAutoDiscard, which also copies them into gameStateSo.
        /// </summary>
        private bool _discardCommon;
        private bool _discardMagic;
        private bool _discardRare;
        private bool _discardEpic;
        private bool _discardLegendary;
        private bool _discardUnique;
        private RunStatController _runStatController;

        /// <summary>
        /// Precondition for the rest of the class: it creates the pending queues, hooks cancel
        /// input and slot clicks, and starts with every open button and window hidden. Each call
        /// adds the handlers again with +=.
        /// </summary>
        public void Init(ref UnitComponentManager[] playerUnits, AbilitySo[] abilitySos,
            UnlockManager unlockManager, ItemController itemController, PassiveTreeUI passiveTreeUI, 
            CraftOptionManager craftOptionManager, Action<bool> onPauseTriggered, AbilityController abilityController,
            RunStatController runStatController)
        {
            // Paired with the removal in OnDestroy, so the input reader stops calling OnCancel
            // once this component is destroyed.
            inputReaderSo.OnCancelEvent += OnCancel;
            _onPauseTriggered = onPauseTriggered;
            _runStatController = runStatController;
            OpenButton.gameObject.SetActive(false);
            OpenSurvivorButton.gameObject.SetActive(false);
            OpenLevelUpButton.gameObject.SetActive(false);
            OpenKillButton.gameObject.SetActive(false);
            OpenItemButton.gameObject.SetActive(false);
            rewardWindow.SetActive(false);
            rewardSurvivorWindow.SetActive(false);
            rewardLevelWindow.SetActive(false);
            rewardKillWindow.SetActive(false);
            rewardItemWindow.SetActive(false);

            _playerUnits = playerUnits;
            _abilitySos = abilitySos;
            _unlockManager = unlockManager;
            _itemController = itemController;
            _passiveTreeUI = passiveTreeUI;
            _craftOptionManager = craftOptionManager;
            _abilityController = abilityController;
            // The stat table is read once here from the scriptable object.
            _abilityStatPerLevel = jsonScriptableObject.AbilityStatPerLevel;
            rewardSlotUISpawned.OnClick += RewardPicked;
            rewardSlotUISpawnedSurvivor.OnClick += RewardPickedSurvivor;
            rewardSlotUISpawnedLevel.OnClick += RewardPickedLevel;
            rewardSlotUISpawnedKill.OnClick += RewardPickedKill;
            rewardSlotUISpawnedItem.OnClick += RewardPickedItem;
            // The queues exist only from here on; every Present, pick, reroll and EndRun call
            // reads them.
            _pendingRewards = new List<RewardResults[]>();
            _pendingRewardsSurvivor = new List<RewardResults[]>();
            _pendingRewardsLevel = new List<RewardResults[]>();
            _pendingRewardsKill = new List<RewardResults[]>();
            _pendingRewardsItem = new List<RewardResults[]>();
        }
        
        /// <summary>
        /// Keeps the game paused while any reward window is open, but only in DIY mode; in every
        /// other mode it returns at once without invoking the callback. The checks run in order,
        /// but every open window leads to the same pause(true), and false is sent only when all
        /// five are closed.
        /// </summary>
        public void OnRewardWindowOpened()
        {
            if (_passiveTreeUI.CurrentRunMode != RunMode.DIY) return;
            if (rewardWindow.activeSelf) _onPauseTriggered?.Invoke(true);
            else if (rewardSurvivorWindow.activeSelf) _onPauseTriggered?.Invoke(true);
            else if (rewardLevelWindow.activeSelf) _onPauseTriggered?.Invoke(true);
            else if (rewardKillWindow.activeSelf) _onPauseTriggered?.Invoke(true);
            else if (rewardItemWindow.activeSelf) _onPauseTriggered?.Invoke(true);
            else _onPauseTriggered?.Invoke(false);
        }

        public void RefreshWorld(AbilitySo[] abilitySos)
        {
            _abilitySos = abilitySos;
        }

        private void OnDestroy()
        {
            inputReaderSo.OnCancelEvent -= OnCancel;
        }

        /// <summary>
        /// Closes every open reward window, not just the first, because each check is a separate
        /// if. Selection moves to the open button of each window as it closes, so when several were
        /// open the last one handled keeps focus. Pause state is re-evaluated at the end.
        /// </summary>
        private void OnCancel()
        {
            if (rewardWindow.activeSelf)
            {
                rewardWindow.SetActive(false);
                // Clearing the selection first makes the next call take effect even when that
                // button is already selected, since the event system ignores a request to select
                // the object it already holds.
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(OpenButton.gameObject);
            }

            if (rewardSurvivorWindow.activeSelf)
            {
                rewardSurvivorWindow.SetActive(false);
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(OpenSurvivorButton.gameObject);
            }

            if (rewardLevelWindow.activeSelf)
            {
                rewardLevelWindow.SetActive(false);
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(OpenLevelUpButton.gameObject);
            }

            if (rewardKillWindow.activeSelf)
            {
                rewardKillWindow.SetActive(false);
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(OpenKillButton.gameObject);
            }
            
            if (rewardItemWindow.activeSelf)
            {
                rewardItemWindow.SetActive(false);
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(OpenItemButton.gameObject);
            }

            // With every window now closed, this releases the pause in DIY mode.
            OnRewardWindowOpened();
        }

        /// <summary>
        /// Probes four stat tags at world 1 through GetJsonStatRuntime, using the result only to
        /// test for null. A null result means fewer than three stats are available. In that case
        /// the open button is shown but made non-interactable, its fourth child is hidden and its
        /// trigger object is shown. Otherwise the button is hidden until an offer arrives, made
        /// interactable again, and its trigger is hidden.
        /// </summary>
        public void OnStartRun()
        {
            if (GetJsonStatRuntime("damage", 1) == null)
            {
                OpenButton.gameObject.SetActive(true);
                OpenButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
                OpenButton.transform.GetChild(3).gameObject.SetActive(false);
                OpenButtonTrigger.SetActive(true);
            }
            else
            {
                OpenButton.gameObject.SetActive(false);
                OpenButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
                OpenButton.transform.GetChild(3).gameObject.SetActive(true);
                OpenButtonTrigger.SetActive(false);
            }
            
            if (GetJsonStatRuntime("defence", 1) == null)
            {
                OpenSurvivorButton.gameObject.SetActive(true);
                OpenSurvivorButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
                OpenSurvivorButton.transform.GetChild(3).gameObject.SetActive(false);
                OpenSurvivorButtonTrigger.SetActive(true);
            }
            else
            {
                OpenSurvivorButton.gameObject.SetActive(false);
                OpenSurvivorButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
                OpenSurvivorButton.transform.GetChild(3).gameObject.SetActive(true);
                OpenSurvivorButtonTrigger.SetActive(false);
            }
            
            if (GetJsonStatRuntime("utility", 1) == null)
            {
                OpenLevelUpButton.gameObject.SetActive(true);
                OpenLevelUpButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
                OpenLevelUpButton.transform.GetChild(3).gameObject.SetActive(false);
                OpenLevelUpButtonTrigger.SetActive(true);
            }
            else
            {
                OpenLevelUpButton.gameObject.SetActive(false);
                OpenLevelUpButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
                OpenLevelUpButton.transform.GetChild(3).gameObject.SetActive(true);
                OpenLevelUpButtonTrigger.SetActive(false);
            }
            
            if (GetJsonStatRuntime("resource", 1) == null)
            {
                OpenKillButton.gameObject.SetActive(true);
                OpenKillButton.GetComponent<UnityEngine.UI.Button>().interactable = false;
                OpenKillButton.transform.GetChild(3).gameObject.SetActive(false);
                OpenKillButtonTrigger.SetActive(true);
            }
            else
            {
                OpenKillButton.gameObject.SetActive(false);
                OpenKillButton.GetComponent<UnityEngine.UI.Button>().interactable = true;
                OpenKillButton.transform.GetChild(3).gameObject.SetActive(true);
                OpenKillButtonTrigger.SetActive(false);
            }
            // The item button gets no pool probe here; only its trigger object is switched off.
            OpenItemButtonTrigger.SetActive(false);
        }

        /// <summary>
        /// Hides every button and window and drops shown offers and queued offers, so nothing from
        /// a finished run is offered in the next one. The pause callback is not invoked here.
        /// </summary>
        public void EndRun()
        {
            OpenButton.gameObject.SetActive(false);
            OpenSurvivorButton.gameObject.SetActive(false);
            OpenLevelUpButton.gameObject.SetActive(false);
            OpenKillButton.gameObject.SetActive(false);
            OpenItemButton.gameObject.SetActive(false);
            rewardWindow.SetActive(false);
            rewardSurvivorWindow.SetActive(false);
            rewardLevelWindow.SetActive(false);
            rewardKillWindow.SetActive(false);
            rewardItemWindow.SetActive(false);
            _currentlyShownReward = null;
            _currentlyShownRewardSurvivor = null;
            _currentlyShownRewardLevel = null;
            _currentlyShownRewardKill = null;
            _currentlyShownRewardItem = null;
            _pendingRewards.Clear();
            _pendingRewardsSurvivor.Clear();
            _pendingRewardsLevel.Clear();
            _pendingRewardsKill.Clear();
            _pendingRewardsItem.Clear();
        }
        
        /// <summary>
        /// Replaces a queued boss offer for a price of 5% of max run experience. Example: with max
        /// 1000 and current 30 the ratio is 0.03, below 0.05, so the tooltip reports 50 - 30 = 20
        /// missing. With current 80 the check passes, and 50 is spent, leaving 30.
        /// </summary>
        public void ReRollBoss(RewardSlotUI resultsArray, RewardResults[] rewardResultsArray)
        {
            // Computed before the check. With a positive maximum it is positive whenever the check
            // fails, which is the only time it is shown.
            var missingExperience = gameStateSo.ExperienceMaxPerRun * 0.05f - gameStateSo.ExperienceCurrentPerRun;
            if (gameStateSo.ExperienceCurrentPerRun / gameStateSo.ExperienceMaxPerRun < 0.05f)
            {
                TooltipUI.Instance.Show($"Need {missingExperience} more experience to reroll", 0f, null, false);
                return;
            }
            
            // Three units are drawn at random with replacement from the non-skipped units, so one
            // unit can fill several slots. The unit bound to the replaced offer is not kept.
            var units = _playerUnits.Where(x => !x.skip).ToList();
            var selectedPlayers = new List<UnitComponentManager>();
            do
            {
                selectedPlayers.Add(units[Random.Range(0, units.Count)]);
            } while (selectedPlayers.Count < 3);
            
            // Run mode, reward type and world come from the first option of the offer being
            // replaced.
            var resultsWhitelist = GetJsonStatRuntime("damage", rewardResultsArray[0].WorldId);
            if (resultsWhitelist == null) return;
            // Charged only after the draw above succeeds, so a short pool returns without spending
            // experience.
            gameStateSo.ExperienceCurrentPerRun -= gameStateSo.ExperienceMaxPerRun * 0.05f;
            var results = new RewardResults[3];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new RewardResults
                {
                    Player = selectedPlayers[i],
                    Mod = resultsWhitelist[i],
                    RunMode = rewardResultsArray[0].RunMode,
                    RewardType = rewardResultsArray[0].RewardType,
                    WorldId = rewardResultsArray[0].WorldId
                };
                // Each rolled value grows by 10% per world past the first, is multiplied by one
                // plus the wave count, and is then truncated. Example: rolledValue 10, WorldId 3
                // and WaveCount 2 give 10 * 1.2 * 3 = 36.
                results[i].Mod.rolledValue = (int)(results[i].Mod.rolledValue * (1 + ((rewardResultsArray[0].WorldId - 1) / 10f)) * (1+gameStateSo.WaveCount));
            }
            
            // Searches from the end for the same array reference and swaps the new offer in at
            // that index, keeping queue order and the counter position.
            for (var i = _pendingRewards.Count - 1; i >= 0; i--)
            {
                if (_pendingRewards[i] == rewardResultsArray)
                {
                    _pendingRewards[i] = results;
                    break;
                }
            }

            // Clearing the shown offer lets PresentRewards display the new array. The array is
            // already queued, so it is not added again. If the old array was not in the queue,
            // PresentRewards appends the new one instead.
            _currentlyShownReward = null;
            PresentRewards(results);
        }
        /// <summary>
        /// Builds one offer of three damage-tagged mods per non-skipped unit, with every option
        /// bound to that unit. In Random and Planned modes one option per unit is applied at once.
        /// Otherwise each offer is queued and a window is opened if none is open.
        /// </summary>
        public void RewardBossDefeat(RunMode runMode, int worldId)
        {
            foreach (var unitManager in _playerUnits.Where(x => !x.skip).ToList())
            {
                var resultsWhitelist = GetJsonStatRuntime("damage", worldId);
                // A short pool returns from the whole method. Later units get no offer and there
                // is no announcement, while units handled earlier in the loop keep theirs.
                if (resultsWhitelist == null) return;
                var results = new RewardResults[3];
                for (int i = 0; i < results.Length; i++)
                {
                    results[i] = new RewardResults
                    {
                        Player = unitManager,
                        Mod = resultsWhitelist[i],
                        RunMode = runMode,
                        RewardType = RewardType.Boss,
                        WorldId = worldId
                    };
                    results[i].Mod.rolledValue = (int)(results[i].Mod.rolledValue * (1 + ((worldId - 1) / 10f)) * (1+gameStateSo.WaveCount));
                }
                
                // Counted once per unit offer, whether it is applied automatically or queued.
                _runStatController.AddToRunRewards();
                if (runMode == RunMode.Random || runMode == RunMode.Planned)
                {
                    // The randomly chosen option is not in the queue, so RewardPicked finds
                    // nothing to remove and only applies the mod.
                    RewardPicked(results[Random.Range(0, results.Length)]);
                    continue;
                }
                PresentRewards(results);
                OpenAnyRewardWindowWithPendingRewards();
            }
            
            // Announced once after the loop, and only in modes where offers wait for the player.
            if (runMode != RunMode.Random && runMode != RunMode.Planned)
                GlobalMessageManager.Instance.Show("Boss Reward Available!", 5f);
        }

        /// <summary>
        /// Wraps the stat definitions the craft manager returns for a tag into value entries. Fewer
        /// than three definitions yields null, which every caller treats as no offer. With three or
        /// more, the whole list is returned and callers use only the first three. Each entry starts
        /// at the definition's minimum value.
        /// </summary>
        private List<JsonStatValue> GetJsonStatRuntime(string requiredTag, int worldId)
        {
            var randomJsonStatRuntime = _craftOptionManager.GetRandomJsonStatRuntime(requiredTag);
            if (randomJsonStatRuntime.Count < 3)
            {
                return null;
            }
            var statConfigs = new List<JsonStatValue>();
            foreach (var statDef in randomJsonStatRuntime)
            {
                // The world multiplier is 1 + worldId / 10, for example 1.3 for world 3. The float
                // cast matters, because integer division would turn world 3 into 0 and the
                // multiplier into 1. This multiplier is separate from the rolled-value scaling
                // that callers apply afterwards.
                var statConfig = new JsonStatValue
                {
                    jsonStatReferenceId = statDef.statDefId,
                    jsonRuntimeStatReference = statDef,
                    modIndex = 999,
                    rolledValue = statDef.MinValue(999, Rarity.Unknown),
                    worldMultiplier = 1f + ((float)worldId / 10),
                };
                statConfigs.Add(statConfig);
            }

            return statConfigs;
        }
        
        /// <summary>
        /// Queues the offer if its array is not already queued and shows the open button. It
        /// displays this offer only when nothing else is shown, so an offer arriving while another
        /// is on screen just raises the counter total. Example: with offer A shown as 1 / 1, adding
        /// B changes the text to 1 / 2 and leaves A in view.
        /// </summary>
        private void PresentRewards(RewardResults[] rewardResultsArray)
        {
            OpenButton.gameObject.SetActive(true);
            
            if (!_pendingRewards.Contains(rewardResultsArray))
            {
                _pendingRewards.Add(rewardResultsArray);
                UpdateLeftRight();
            }
            
            if (_currentlyShownReward != null) return;
            
            _currentlyShownReward = rewardResultsArray;
            UpdateLeftRight();
            rewardSlotUISpawned.Init(rewardResultsArray, this);
            rewardSlotUISpawned.gameObject.SetActive(true);
            ForceUpdateSelection();
        }

        /// <summary>
        /// Writes the shown offer's 1-based position and the queue size. If the shown offer is not
        /// queued, or none is shown, the text keeps its previous value.
        /// </summary>
        private void UpdateLeftRight()
        {
            for (var i = 0; i < _pendingRewards.Count; i++)
            {
                if (_pendingRewards[i] != _currentlyShownReward) continue;
                rewardCount.text = (i+1) +  " / " + _pendingRewards.Count;
                break;
            }
        }

        /// <summary>
        /// Moves the view one offer left or right in the queue. The left loop starts at index 1 and
        /// the right loop stops one before the end, so the view never moves past either end. If the
        /// shown offer is not queued, nothing happens.
        /// </summary>
        public void FlipShownReward(bool left)
        {
            if (left)
            {
                for (var i = 1; i < _pendingRewards.Count; i++)
                {
                    if (_pendingRewards[i] == _currentlyShownReward)
                    {
                        _currentlyShownReward = _pendingRewards[i-1];
                        UpdateLeftRight();
                        rewardSlotUISpawned.Init(_pendingRewards[i-1], this);
                        ForceUpdateSelection();
                        break;
                    }
                }
            }
            else
            {
                for (var i = 0; i < _pendingRewards.Count - 1; i++)
                {
                    if (_pendingRewards[i] == _currentlyShownReward)
                    {
                        _currentlyShownReward = _pendingRewards[i+1];
                        UpdateLeftRight();
                        rewardSlotUISpawned.Init(_pendingRewards[i+1], this);
                        ForceUpdateSelection();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies a chosen boss option and moves on. It looks for the queued array holding that
        /// exact option by reference. When none holds it, as with automatic picks, Remove(null)
        /// changes nothing. The mod goes to the option's own unit through AddReward.
        /// </summary>
        private void RewardPicked(RewardResults pickedReward, RewardSlotUI rewardObj = null)
        {
            AudioManager.Instance.PlaySound(SoundType.AbilityPicked, 0.1f);
            RewardResults[] removeReward = null;
            foreach (var rewardArray in _pendingRewards.Where(rewardArray => rewardArray.Contains(pickedReward)))
            {
                removeReward = rewardArray;
            }

            _pendingRewards.Remove(removeReward);
            
            // Cleared before the next PresentRewards so it shows the first remaining offer instead
            // of returning early.
            _currentlyShownReward = null;
            var message = $"{pickedReward.Player.UnitSo.UnitName}'s abilities gained: ";
            message+= $"\n  {pickedReward.Mod.GetTooltipInfoSimple()}";

            GlobalMessageManager.Instance?.Show(message, 5f);

            pickedReward.AddReward();
            
            // The slot object is hidden only when a caller passes it in.
            if (rewardObj != null ) rewardObj.gameObject.SetActive(false);
            // An empty queue closes this kind's button and window and hands over to the next kind
            // with waiting offers. Otherwise the first remaining offer is shown, not the neighbour
            // of the one just picked.
            if (_pendingRewards.Count == 0)
            {
                OpenButton.gameObject.SetActive(false);
                rewardWindow.SetActive(false);
                OpenAnyRewardWindowWithPendingRewards();
                return;
            }
            
            PresentRewards(_pendingRewards[0]);
        }

        /// <summary>
        /// Opens at most one window. It does nothing while any reward window is open. Otherwise it
        /// checks the kinds in the fixed order boss, level, survivor, kill, item and opens the
        /// first one with waiting offers at its first entry. Because picks that empty a queue call
        /// this, the remaining kinds open one after another.
        /// </summary>
        private void OpenAnyRewardWindowWithPendingRewards()
        {
            if (rewardWindow.activeSelf) return;
            if (rewardSurvivorWindow.activeSelf) return;
            if (rewardLevelWindow.activeSelf) return;
            if (rewardKillWindow.activeSelf) return;
            if (rewardItemWindow.activeSelf) return;
            // In DIY mode each opening also pauses through OnRewardWindowOpened, and the final
            // call unpauses when no kind has anything left.
            if (_passiveTreeUI.CurrentRunMode == RunMode.DIY)
            {
                if (_pendingRewards.Count > 0)
                {
                    // Reset so PresentRewards shows the first queued offer rather than returning
                    // early on a stale one.
                    _currentlyShownReward = null;
                    rewardWindow.SetActive(true);
                    // Moved last among its siblings so it draws above them.
                    rewardWindow.transform.SetAsLastSibling();
                    PresentRewards(_pendingRewards[0]);
                    OnRewardWindowOpened();
                    return;
                }
                if (_pendingRewardsLevel.Count > 0)
                {
                    _currentlyShownRewardLevel = null;
                    rewardLevelWindow.SetActive(true);
                    rewardLevelWindow.transform.SetAsLastSibling();
                    PresentRewardsLevelUpPerRun(_pendingRewardsLevel[0]);
                    OnRewardWindowOpened();
                    return;
                }
                if (_pendingRewardsSurvivor.Count > 0)
                {
                    _currentlyShownRewardSurvivor = null;
                    rewardSurvivorWindow.SetActive(true);
                    rewardSurvivorWindow.transform.SetAsLastSibling();
                    PresentRewardsSurvivor(_pendingRewardsSurvivor[0]);
                    OnRewardWindowOpened();
                    return;
                }
                if (_pendingRewardsKill.Count > 0)
                {
                    _currentlyShownRewardKill = null;
                    rewardKillWindow.SetActive(true);
                    rewardKillWindow.transform.SetAsLastSibling();
                    PresentRewardsKill(_pendingRewardsKill[0]);
                    OnRewardWindowOpened();
                    return;
                }
                if (_pendingRewardsItem.Count > 0)
                {
                    _currentlyShownRewardItem = null;
                    rewardItemWindow.SetActive(true);
                    rewardItemWindow.transform.SetAsLastSibling();
                    PresentRewardsItem(_pendingRewardsItem[0]);
                    OnRewardWindowOpened();
                    return;
                }
                OnRewardWindowOpened();
            }
            else
            {
                var runMode = _passiveTreeUI.CurrentRunMode;
                // These modes apply offers automatically, so no window is opened for them.
                if (runMode == RunMode.Random || runMode == RunMode.Planned)
                {
                    return;
                }
                
                if (_pendingRewards.Count > 0)
                {
                    _currentlyShownReward = null;
                    rewardWindow.SetActive(true);
                    rewardWindow.transform.SetAsLastSibling();
                    PresentRewards(_pendingRewards[0]);
                    return;
                }
                if (_pendingRewardsLevel.Count > 0)
                {
                    _currentlyShownRewardLevel = null;
                    rewardLevelWindow.SetActive(true);
                    rewardLevelWindow.transform.SetAsLastSibling();
                    PresentRewardsLevelUpPerRun(_pendingRewardsLevel[0]);
                    return;
                }
                if (_pendingRewardsSurvivor.Count > 0)
                {
                    _currentlyShownRewardSurvivor = null;
                    rewardSurvivorWindow.SetActive(true);
                    rewardSurvivorWindow.transform.SetAsLastSibling();
                    PresentRewardsSurvivor(_pendingRewardsSurvivor[0]);
                    return;
                }
                if (_pendingRewardsKill.Count > 0)
                {
                    _currentlyShownRewardKill = null;
                    rewardKillWindow.SetActive(true);
                    rewardKillWindow.transform.SetAsLastSibling();
                    PresentRewardsKill(_pendingRewardsKill[0]);
                    return;
                }
                if (_pendingRewardsItem.Count > 0)
                {
                    _currentlyShownRewardItem = null;
                    rewardItemWindow.SetActive(true);
                    rewardItemWindow.transform.SetAsLastSibling();
                    PresentRewardsItem(_pendingRewardsItem[0]);
                    return;
                }
                OnRewardWindowOpened();
            }
        }
        
        /// <summary>
        /// Points the open button's selection at the slot's first button so that keyboard or pad
        /// navigation starts inside the offer. It does this only while the slot is active in the
        /// hierarchy.
        /// </summary>
        public void ForceUpdateSelection()
        {
            if (rewardSlotUISpawned.gameObject.activeInHierarchy)
            {
                OpenButton.SetSelectedToThisObj(rewardSlotUISpawned.FirstButton.gameObject);
            }
        }

        /// <summary>
        /// Builds one shared offer of three defence-tagged mods with no unit attached, marked as a
        /// survivor reward and scaled like boss offers. Random and Planned modes apply one option
        /// at once. Otherwise the offer is announced, queued and opened if no window is open. A
        /// short pool returns before the reward is counted.
        /// </summary>
        public void RewardTimeBased(RunMode runMode, int worldId)
        {
            var resultsWhitelist = GetJsonStatRuntime("defence", worldId);
            if (resultsWhitelist == null) return;
            var results = new RewardResults[3];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new RewardResults
                {
                    Mod = resultsWhitelist[i],
                    RunMode = runMode,
                    RewardType = RewardType.Survivor,
                    WorldId = worldId
                };
                // At world 1 and wave 0 the factor is 1 * 1, so the value stays at the
                // definition's minimum.
                results[i].Mod.rolledValue = (int)(results[i].Mod.rolledValue * (1 + ((worldId - 1) / 10f)) * (1 + gameStateSo.WaveCount));
            }
            
            _runStatController.AddToRunRewards();
            if (runMode == RunMode.Random || runMode == RunMode.Planned)
            {
                RewardPickedSurvivor(results[Random.Range(0, results.Length)]);
                return;
            }
            GlobalMessageManager.Instance.Show("Survivor Reward Available!", 3f);
            PresentRewardsSurvivor(results);
            OpenAnyRewardWindowWithPendingRewards();
        }
        
        /// <summary>
        /// Same queue-then-show rule as PresentRewards, applied to the survivor queue, slot and
        /// counter.
        /// </summary>
        private void PresentRewardsSurvivor(RewardResults[] rewardResultsArray)
        {
            OpenSurvivorButton.gameObject.SetActive(true);
            
            if (!_pendingRewardsSurvivor.Contains(rewardResultsArray))
            {
                _pendingRewardsSurvivor.Add(rewardResultsArray);
                UpdateLeftRightSurvivor();
            }
            
            if (_currentlyShownRewardSurvivor != null) return;
            
            _currentlyShownRewardSurvivor = rewardResultsArray;
            UpdateLeftRightSurvivor();
            rewardSlotUISpawnedSurvivor.Init(rewardResultsArray, this);
            rewardSlotUISpawnedSurvivor.gameObject.SetActive(true);
            ForceUpdateSelectionSurvivor();
        }

        /// <summary>
        /// Survivor counter, with the same position / total rule as UpdateLeftRight.
        /// </summary>
        private void UpdateLeftRightSurvivor()
        {
            for (var i = 0; i < _pendingRewardsSurvivor.Count; i++)
            {
                if (_pendingRewardsSurvivor[i] != _currentlyShownRewardSurvivor) continue;
                rewardCountSurvivor.text = (i+1) +  " / " + _pendingRewardsSurvivor.Count;
                break;
            }
        }

        /// <summary>
        /// Same bounded paging as FlipShownReward, over the survivor queue.
        /// </summary>
        public void FlipShownRewardSurvivor(bool left)
        {
            if (left)
            {
                for (var i = 1; i < _pendingRewardsSurvivor.Count; i++)
                {
                    if (_pendingRewardsSurvivor[i] == _currentlyShownRewardSurvivor)
                    {
                        _currentlyShownRewardSurvivor = _pendingRewardsSurvivor[i-1];
                        UpdateLeftRightSurvivor();
                        rewardSlotUISpawnedSurvivor.Init(_pendingRewardsSurvivor[i-1], this);
                        ForceUpdateSelectionSurvivor();
                        break;
                    }
                }
            }
            else
            {
                for (var i = 0; i < _pendingRewardsSurvivor.Count - 1; i++)
                {
                    if (_pendingRewardsSurvivor[i] == _currentlyShownRewardSurvivor)
                    {
                        _currentlyShownRewardSurvivor = _pendingRewardsSurvivor[i+1];
                        UpdateLeftRightSurvivor();
                        rewardSlotUISpawnedSurvivor.Init(_pendingRewardsSurvivor[i+1], this);
                        ForceUpdateSelectionSurvivor();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the offer holding the chosen option, then adds its mod to the run-reward stats
        /// of every unit in _playerUnits. This loop has no filter, so units flagged skip are
        /// included.
        /// </summary>
        private void RewardPickedSurvivor(RewardResults pickedReward, RewardSlotUI rewardObj = null)
        {
            AudioManager.Instance.PlaySound(SoundType.AbilityPicked, 0.1f);
            RewardResults[] removeReward = null;
            foreach (var rewardArray in _pendingRewardsSurvivor.Where(rewardArray => rewardArray.Contains(pickedReward)))
            {
                removeReward = rewardArray;
            }

            _pendingRewardsSurvivor.Remove(removeReward);

            foreach (var unit in _playerUnits)
            {
                unit.StatController.AddRunRewardModStats(pickedReward.Mod);
            }
            
            _currentlyShownRewardSurvivor = null;
            var message = "All players gained: ";
            message+= $"\n  {pickedReward.Mod.GetTooltipInfoSimple()}";

            GlobalMessageManager.Instance?.Show(message, 5f);
            
            if (rewardObj != null ) rewardObj.gameObject.SetActive(false);
            // Same hand-over as RewardPicked: an empty queue closes this window and opens the next
            // kind in order.
            if (_pendingRewardsSurvivor.Count == 0)
            {
                OpenSurvivorButton.gameObject.SetActive(false);
                rewardSurvivorWindow.SetActive(false);
                OpenAnyRewardWindowWithPendingRewards();
                return;
            }
            
            PresentRewardsSurvivor(_pendingRewardsSurvivor[0]);
        }
        
        /// <summary>
        /// Selection helper for the survivor slot, active only while that slot is in the hierarchy.
        /// </summary>
        public void ForceUpdateSelectionSurvivor()
        {
            if (rewardSlotUISpawnedSurvivor.gameObject.activeInHierarchy)
            {
                OpenSurvivorButton.SetSelectedToThisObj(rewardSlotUISpawnedSurvivor.FirstButton.gameObject);
            }
        }
        
        /// <summary>
        /// Same cost check, deferred charge and in-place swap as ReRollBoss, drawing a fresh
        /// defence pool. The options carry no unit, matching survivor offers.
        /// </summary>
        public void ReRollSurvivor(RewardSlotUI resultsArray, RewardResults[] rewardResultsArray)
        {
            var missingExperience = gameStateSo.ExperienceMaxPerRun * 0.05f - gameStateSo.ExperienceCurrentPerRun;
            if (gameStateSo.ExperienceCurrentPerRun / gameStateSo.ExperienceMaxPerRun < 0.05f)
            {
                TooltipUI.Instance.Show($"Need {missingExperience} more experience to reroll", 0f, null, false);
                return;
            }
            
            var resultsWhitelist = GetJsonStatRuntime("defence", rewardResultsArray[0].WorldId);
            if (resultsWhitelist == null) return;
            gameStateSo.ExperienceCurrentPerRun -= gameStateSo.ExperienceMaxPerRun * 0.05f;
            var results = new RewardResults[3];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new RewardResults
                {
                    Mod = resultsWhitelist[i],
                    RunMode = rewardResultsArray[0].RunMode,
                    RewardType = rewardResultsArray[0].RewardType,
                    WorldId = rewardResultsArray[0].WorldId
                };
                results[i].Mod.rolledValue = (int)(results[i].Mod.rolledValue * (1 + ((rewardResultsArray[0].WorldId - 1) / 10f)) * (1+gameStateSo.WaveCount));
            }
            
            for (var i = _pendingRewardsSurvivor.Count - 1; i >= 0; i--)
            {
                if (_pendingRewardsSurvivor[i] == rewardResultsArray)
                {
                    _pendingRewardsSurvivor[i] = results;
                    break;
                }
            }

            _currentlyShownRewardSurvivor = null;
            PresentRewardsSurvivor(results);
        }
        
        /// <summary>
        /// Level offers draw from the resource tag, and like survivor offers they apply to all
        /// units when picked. Random and Planned modes resolve them at once.
        /// </summary>
        public void RewardLevelUpPerRun(RunMode runMode, int worldId)
        {
            var resultsWhitelist = GetJsonStatRuntime("resource", worldId);
            if (resultsWhitelist == null) return;
            var results = new RewardResults[3];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new RewardResults
                {
                    Mod = resultsWhitelist[i],
                    RunMode = runMode,
                    RewardType = RewardType.Level,
                    WorldId = worldId
                };
                results[i].Mod.rolledValue = (int)(results[i].Mod.rolledValue * (1 + ((worldId - 1) / 10f)) * (1+gameStateSo.WaveCount));
            }
            
            _runStatController.AddToRunRewards();
            if (runMode == RunMode.Random || runMode == RunMode.Planned)
            {
                RewardPickedLevel(results[Random.Range(0, results.Length)]);
                return;
            }
            GlobalMessageManager.Instance.Show("Run Level Up Reward Available!", 3f);
            PresentRewardsLevelUpPerRun(results);
            OpenAnyRewardWindowWithPendingRewards();
        }
        
        /// <summary>
        /// Queue-then-show for level offers, with the same rule as PresentRewards.
        /// </summary>
        private void PresentRewardsLevelUpPerRun(RewardResults[] rewardResultsArray)
        {
            OpenLevelUpButton.gameObject.SetActive(true);
            
            if (!_pendingRewardsLevel.Contains(rewardResultsArray))
            {
                _pendingRewardsLevel.Add(rewardResultsArray);
                UpdateLeftRightLevel();
            }
            
            if (_currentlyShownRewardLevel != null) return;
            
            _currentlyShownRewardLevel = rewardResultsArray;
            UpdateLeftRightLevel();
            rewardSlotUISpawnedLevel.Init(rewardResultsArray, this);
            rewardSlotUISpawnedLevel.gameObject.SetActive(true);
            ForceUpdateSelectionLevel();
        }

        /// <summary>
        /// Level counter, with the same position / total rule as UpdateLeftRight.
        /// </summary>
        private void UpdateLeftRightLevel()
        {
            for (var i = 0; i < _pendingRewardsLevel.Count; i++)
            {
                if (_pendingRewardsLevel[i] != _currentlyShownRewardLevel) continue;
                rewardCountLevel.text = (i+1) +  " / " + _pendingRewardsLevel.Count;
                break;
            }
        }
        
        /// <summary>
        /// Selection helper for the level slot, active only while that slot is in the hierarchy.
        /// </summary>
        public void ForceUpdateSelectionLevel()
        {
            if (rewardSlotUISpawnedLevel.gameObject.activeInHierarchy)
            {
                OpenLevelUpButton.SetSelectedToThisObj(rewardSlotUISpawnedLevel.FirstButton.gameObject);
            }
        }

        /// <summary>
        /// Same flow as RewardPickedSurvivor on the level queue. Every unit receives the mod
        /// through its stat controller, and an empty queue hands over to the next kind.
        /// </summary>
        private void RewardPickedLevel(RewardResults pickedReward, RewardSlotUI rewardObj = null)
        {
            AudioManager.Instance.PlaySound(SoundType.AbilityPicked, 0.1f);
            RewardResults[] removeReward = null;
            foreach (var rewardArray in _pendingRewardsLevel.Where(rewardArray => rewardArray.Contains(pickedReward)))
            {
                removeReward = rewardArray;
            }

            _pendingRewardsLevel.Remove(removeReward);
            
            foreach (var unit in _playerUnits)
            {
                unit.StatController.AddRunRewardModStats(pickedReward.Mod);
            }
            
            _currentlyShownRewardLevel = null;
            var message = "All players gained: ";
            message+= $"\n  {pickedReward.Mod.GetTooltipInfoSimple()}";

            GlobalMessageManager.Instance?.Show(message, 5f);
            
            if (rewardObj != null ) rewardObj.gameObject.SetActive(false);
            if (_pendingRewardsLevel.Count == 0)
            {
                OpenLevelUpButton.gameObject.SetActive(false);
                rewardLevelWindow.SetActive(false);
                OpenAnyRewardWindowWithPendingRewards();
                return;
            }
            
            PresentRewardsLevelUpPerRun(_pendingRewardsLevel[0]);
        }

        /// <summary>
        /// Bounded paging over the level queue, as in FlipShownReward.
        /// </summary>
        public void FlipShownRewardLevel(bool left)
        {
            if (left)
            {
                for (var i = 1; i < _pendingRewardsLevel.Count; i++)
                {
                    if (_pendingRewardsLevel[i] == _currentlyShownRewardLevel)
                    {
                        _currentlyShownRewardLevel = _pendingRewardsLevel[i-1];
                        UpdateLeftRightLevel();
                        rewardSlotUISpawnedLevel.Init(_pendingRewardsLevel[i-1], this);
                        ForceUpdateSelectionLevel();
                        break;
                    }
                }
            }
            else
            {
                for (var i = 0; i < _pendingRewardsLevel.Count - 1; i++)
                {
                    if (_pendingRewardsLevel[i] == _currentlyShownRewardLevel)
                    {
                        _currentlyShownRewardLevel = _pendingRewardsLevel[i+1];
                        UpdateLeftRightLevel();
                        rewardSlotUISpawnedLevel.Init(_pendingRewardsLevel[i+1], this);
                        ForceUpdateSelectionLevel();
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Rerolled level offers are drawn with the "resource" tag, as level offers are. The
        /// reroll costs 5% of max run experience and replaces the offer in place.
        /// </summary>
        public void ReRollLevel(RewardSlotUI resultsArray, RewardResults[] rewardResultsArray)
        {
            var missingExperience = gameStateSo.ExperienceMaxPerRun * 0.05f - gameStateSo.ExperienceCurrentPerRun;
            if (gameStateSo.ExperienceCurrentPerRun / gameStateSo.ExperienceMaxPerRun < 0.05f)
            {
                TooltipUI.Instance.Show($"Need {missingExperience} more experience to reroll", 0f, null, false);
                return;
            }
            
            var resultsWhitelist = GetJsonStatRuntime("resource", rewardResultsArray[0].WorldId);
            if (resultsWhitelist == null) return;
            // Experience is spent only once the new pool exists.
            gameStateSo.ExperienceCurrentPerRun -= gameStateSo.ExperienceMaxPerRun * 0.05f;
            var results = new RewardResults[3];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new RewardResults
                {
                    Mod = resultsWhitelist[i],
                    RunMode = rewardResultsArray[0].RunMode,
                    RewardType = rewardResultsArray[0].RewardType,
                    WorldId = rewardResultsArray[0].WorldId
                };
                results[i].Mod.rolledValue = (int)(results[i].Mod.rolledValue * (1 + ((rewardResultsArray[0].WorldId - 1) / 10f)) * (1+gameStateSo.WaveCount));
            }
            
            for (var i = _pendingRewardsLevel.Count - 1; i >= 0; i--)
            {
                if (_pendingRewardsLevel[i] == rewardResultsArray)
                {
                    _pendingRewardsLevel[i] = results;
                    break;
                }
            }

            // After the swap the new array is already queued, so this call only displays it.
            _currentlyShownRewardLevel = null;
            PresentRewardsLevelUpPerRun(results);
        }
        
        /// <summary>
        /// Kill offers draw from the utility tag, then follow the same count, auto-pick or queue
        /// path as the other stat offers.
        /// </summary>
        public void RewardKillCount(RunMode runMode, int worldId)
        {
            var resultsWhitelist = GetJsonStatRuntime("utility", worldId);
            if (resultsWhitelist == null) return;
            var results = new RewardResults[3];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new RewardResults
                {
                    Mod = resultsWhitelist[i],
                    RunMode = runMode,
                    RewardType = RewardType.Kill,
                    WorldId = worldId
                };
                results[i].Mod.rolledValue = (int)(results[i].Mod.rolledValue * (1 + ((worldId - 1) / 10f)) * (1+gameStateSo.WaveCount));
            }
            
            _runStatController.AddToRunRewards();
            if (runMode == RunMode.Random || runMode == RunMode.Planned)
            {
                RewardPickedKill(results[Random.Range(0, results.Length)]);
                return;
            }
            GlobalMessageManager.Instance.Show("Kill Count Reward Available!", 3f);
            PresentRewardsKill(results);
            OpenAnyRewardWindowWithPendingRewards();
        }
        
        /// <summary>
        /// Queue-then-show for kill offers, with the same rule as PresentRewards.
        /// </summary>
        private void PresentRewardsKill(RewardResults[] rewardResultsArray)
        {
            OpenKillButton.gameObject.SetActive(true);
            
            if (!_pendingRewardsKill.Contains(rewardResultsArray))
            {
                _pendingRewardsKill.Add(rewardResultsArray);
                UpdateLeftRightKill();
            }
            
            if (_currentlyShownRewardKill != null) return;
            
            _currentlyShownRewardKill = rewardResultsArray;
            UpdateLeftRightKill();
            rewardSlotUISpawnedKill.Init(rewardResultsArray, this);
            rewardSlotUISpawnedKill.gameObject.SetActive(true);
            ForceUpdateSelectionKill();
        }

        /// <summary>
        /// Kill counter, with the same position / total rule as UpdateLeftRight.
        /// </summary>
        private void UpdateLeftRightKill()
        {
            for (var i = 0; i < _pendingRewardsKill.Count; i++)
            {
                if (_pendingRewardsKill[i] != _currentlyShownRewardKill) continue;
                rewardCountKill.text = (i+1) +  " / " + _pendingRewardsKill.Count;
                break;
            }
        }
        
        /// <summary>
        /// Selection helper for the kill slot, active only while that slot is in the hierarchy.
        /// </summary>
        public void ForceUpdateSelectionKill()
        {
            if (rewardSlotUISpawnedKill.gameObject.activeInHierarchy)
            {
                OpenKillButton.SetSelectedToThisObj(rewardSlotUISpawnedKill.FirstButton.gameObject);
            }
        }

        /// <summary>
        /// Applies the chosen kill option to every unit's stat controller, then shows the next
        /// queued kill offer or hands over when the queue is empty.
        /// </summary>
        private void RewardPickedKill(RewardResults pickedReward, RewardSlotUI rewardObj = null)
        {
            AudioManager.Instance.PlaySound(SoundType.AbilityPicked, 0.1f);
            RewardResults[] removeReward = null;
            foreach (var rewardArray in _pendingRewardsKill.Where(rewardArray => rewardArray.Contains(pickedReward)))
            {
                removeReward = rewardArray;
            }

            _pendingRewardsKill.Remove(removeReward);
            
            foreach (var unit in _playerUnits)
            {
                unit.StatController.AddRunRewardModStats(pickedReward.Mod);
            }
            
            _currentlyShownRewardKill = null;
            var message = "All players gained: ";
            message+= $"\n  {pickedReward.Mod.GetTooltipInfoSimple()}";

            GlobalMessageManager.Instance?.Show(message, 5f);
            
            if (rewardObj != null ) rewardObj.gameObject.SetActive(false);
            if (_pendingRewardsKill.Count == 0)
            {
                OpenKillButton.gameObject.SetActive(false);
                rewardKillWindow.SetActive(false);
                OpenAnyRewardWindowWithPendingRewards();
                return;
            }
            
            PresentRewardsKill(_pendingRewardsKill[0]);
        }

        /// <summary>
        /// Bounded paging over the kill queue, as in FlipShownReward.
        /// </summary>
        public void FlipShownRewardKill(bool left)
        {
            if (left)
            {
                for (var i = 1; i < _pendingRewardsKill.Count; i++)
                {
                    if (_pendingRewardsKill[i] == _currentlyShownRewardKill)
                    {
                        _currentlyShownRewardKill = _pendingRewardsKill[i-1];
                        UpdateLeftRightKill();
                        rewardSlotUISpawnedKill.Init(_pendingRewardsKill[i-1], this);
                        ForceUpdateSelectionKill();
                        break;
                    }
                }
            }
            else
            {
                for (var i = 0; i < _pendingRewardsKill.Count - 1; i++)
                {
                    if (_pendingRewardsKill[i] == _currentlyShownRewardKill)
                    {
                        _currentlyShownRewardKill = _pendingRewardsKill[i+1];
                        UpdateLeftRightKill();
                        rewardSlotUISpawnedKill.Init(_pendingRewardsKill[i+1], this);
                        ForceUpdateSelectionKill();
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Same cost check, deferred charge and in-place swap as the other stat rerolls. The fresh
        /// pool here is drawn with the rare tag.
        /// </summary>
        public void ReRollKill(RewardSlotUI resultsArray, RewardResults[] rewardResultsArray)
        {
            var missingExperience = gameStateSo.ExperienceMaxPerRun * 0.05f - gameStateSo.ExperienceCurrentPerRun;
            if (gameStateSo.ExperienceCurrentPerRun / gameStateSo.ExperienceMaxPerRun < 0.05f)
            {
                TooltipUI.Instance.Show($"Need {missingExperience} more experience to reroll", 0f, null, false);
                return;
            }
            
            var resultsWhitelist = GetJsonStatRuntime("rare", rewardResultsArray[0].WorldId);
            if (resultsWhitelist == null) return;
            gameStateSo.ExperienceCurrentPerRun -= gameStateSo.ExperienceMaxPerRun * 0.05f;
            var results = new RewardResults[3];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new RewardResults
                {
                    Mod = resultsWhitelist[i],
                    RunMode = rewardResultsArray[0].RunMode,
                    RewardType = rewardResultsArray[0].RewardType,
                    WorldId = rewardResultsArray[0].WorldId
                };
                results[i].Mod.rolledValue = (int)(results[i].Mod.rolledValue * (1 + ((rewardResultsArray[0].WorldId - 1) / 10f)) * (1+gameStateSo.WaveCount));
            }
            
            for (var i = _pendingRewardsKill.Count - 1; i >= 0; i--)
            {
                if (_pendingRewardsKill[i] == rewardResultsArray)
                {
                    _pendingRewardsKill[i] = results;
                    break;
                }
            }

            _currentlyShownRewardKill = null;
            PresentRewardsKill(results);
        }
        
        /// <summary>
        /// Switching to Planned resolves every waiting boss, level, survivor and kill offer with a
        /// random option. Item offers stay queued, and any other mode changes nothing here.
        /// </summary>
        public void RunModeChanged(RunMode runMode)
        {
            if (runMode == RunMode.Planned)
            {
                // Walks each queue backwards because every pick removes the array at the current
                // index. Going forward would skip entries as the later ones shift down.
                for (var i = _pendingRewards.Count-1; i >= 0; i--)
                {
                    var rewardArray = _pendingRewards[i];
                    RewardPicked(rewardArray[Random.Range(0, rewardArray.Length)]);
                }
                
                for (var i = _pendingRewardsLevel.Count-1; i >= 0; i--)
                {
                    var rewardArray = _pendingRewardsLevel[i];
                    RewardPickedLevel(rewardArray[Random.Range(0, rewardArray.Length)]);
                }
                
                for (var i = _pendingRewardsSurvivor.Count-1; i >= 0; i--)
                {
                    var rewardArray = _pendingRewardsSurvivor[i];
                    RewardPickedSurvivor(rewardArray[Random.Range(0, rewardArray.Length)]);
                }
                
                for (var i = _pendingRewardsKill.Count-1; i >= 0; i--)
                {
                    var rewardArray = _pendingRewardsKill[i];
                    RewardPickedKill(rewardArray[Random.Range(0, rewardArray.Length)]);
                }
            }
        }
        
        /// <summary>
        /// Offers three items from the craft manager, either a forced drop or the drops for the
        /// world. Each option holds its item in AbilityItem or EquipmentItem depending on its type,
        /// and the as casts leave the other field null. No stat scaling or world id applies to
        /// items.
        /// </summary>
        public void RewardItems(RunMode runMode, int worldId, bool forceDrop)
        {
            var items = forceDrop ? _craftOptionManager.ForceItemDrop() : _craftOptionManager.GetItemDrops(worldId);
            // An empty list means no drop, so nothing is counted, announced or shown.
            if (items.Count == 0) return;
            var results = new RewardResults[3];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new RewardResults
                {
                    RewardType = RewardType.Item,
                    AbilityItem = items[i] as AbilityItem,
                    EquipmentItem = items[i] as EquipmentItem,
                };
            }
            
            _runStatController.AddToDrops();
            if (runMode == RunMode.Random || runMode == RunMode.Planned)
            {
                // The automatically chosen option is resolved at once, under the same discard and
                // slot rules as a manual pick.
                RewardPickedItem(results[Random.Range(0, results.Length)]);
                return;
            }
            GlobalMessageManager.Instance.Show("Item Drop Available!", 3f);
            PresentRewardsItem(results);
            OpenAnyRewardWindowWithPendingRewards();
        }
        
        /// <summary>
        /// Queue-then-show for item offers, with the same rule as PresentRewards.
        /// </summary>
        private void PresentRewardsItem(RewardResults[] rewardResultsArray)
        {
            OpenItemButton.gameObject.SetActive(true);
            
            if (!_pendingRewardsItem.Contains(rewardResultsArray))
            {
                _pendingRewardsItem.Add(rewardResultsArray);
                UpdateLeftRightItem();
            }
            
            if (_currentlyShownRewardItem != null) return;
            
            _currentlyShownRewardItem = rewardResultsArray;
            UpdateLeftRightItem();
            rewardSlotUISpawnedItem.Init(rewardResultsArray, this);
            rewardSlotUISpawnedItem.gameObject.SetActive(true);
            ForceUpdateSelectionItem();
        }

        /// <summary>
        /// Bounded paging over the item queue, as in FlipShownReward.
        /// </summary>
        public void FlipShownRewardItem(bool left)
        {
            if (left)
            {
                for (var i = 1; i < _pendingRewardsItem.Count; i++)
                {
                    if (_pendingRewardsItem[i] == _currentlyShownRewardItem)
                    {
                        _currentlyShownRewardItem = _pendingRewardsItem[i-1];
                        UpdateLeftRightItem();
                        rewardSlotUISpawnedItem.Init(_pendingRewardsItem[i-1], this);
                        ForceUpdateSelectionItem();
                        break;
                    }
                }
            }
            else
            {
                for (var i = 0; i < _pendingRewardsItem.Count - 1; i++)
                {
                    if (_pendingRewardsItem[i] == _currentlyShownRewardItem)
                    {
                        _currentlyShownRewardItem = _pendingRewardsItem[i+1];
                        UpdateLeftRightItem();
                        rewardSlotUISpawnedItem.Init(_pendingRewardsItem[i+1], this);
                        ForceUpdateSelectionItem();
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Selection helper for the item slot, active only while that slot is in the hierarchy.
        /// </summary>
        public void ForceUpdateSelectionItem()
        {
            if (rewardSlotUISpawnedItem.gameObject.activeInHierarchy)
            {
                OpenItemButton.SetSelectedToThisObj(rewardSlotUISpawnedItem.FirstButton.gameObject);
            }
        }

        /// <summary>
        /// Item counter, with the same position / total rule as UpdateLeftRight.
        /// </summary>
        private void UpdateLeftRightItem()
        {
            for (var i = 0; i < _pendingRewardsItem.Count; i++)
            {
                if (_pendingRewardsItem[i] != _currentlyShownRewardItem) continue;
                rewardCountItem.text = (i+1) +  " / " + _pendingRewardsItem.Count;
                break;
            }
        }

        /// <summary>
        /// Removes the offer, then resolves an ability item or an equipment item. If the item's
        /// rarity is flagged for auto-discard, it is sold. Otherwise it goes into the first empty
        /// ability or equipment slot, and if no slot takes it, it is sold instead. Both sales pay
        /// 70% of the accumulated gold cost.
        /// </summary>
        private void RewardPickedItem(RewardResults pickedReward, RewardSlotUI rewardObj = null)
        {
            AudioManager.Instance.PlaySound(SoundType.AbilityPicked, 0.1f);
            RewardResults[] removeReward = null;
            foreach (var rewardArray in _pendingRewardsItem.Where(rewardArray => rewardArray.Contains(pickedReward)))
            {
                removeReward = rewardArray;
            }

            _pendingRewardsItem.Remove(removeReward);
            
            _currentlyShownRewardItem = null;

            if (pickedReward.AbilityItem != null)
            {
                // Rarities outside the six listed, such as Unknown, are never auto-discarded.
                var discard = pickedReward.AbilityItem.rarity switch
                {
                    Rarity.Common => _discardCommon,
                    Rarity.Magic => _discardMagic,
                    Rarity.Rare => _discardRare,
                    Rarity.Epic => _discardEpic,
                    Rarity.Legendary => _discardLegendary,
                    Rarity.Unique => _discardUnique,
                    _ => false
                };

                if (discard)
                {
                    // Refund example: an accumulated cost of 200 returns 140 gold.
                    gameStateSo.ModifyGold(pickedReward.AbilityItem.accumulatedGoldCost * 0.7);
                    var message2 = $"Ability discarded: ";
                    message2+= $"\n  {pickedReward.AbilityItem.jsonItem.AbilityName}";

                    GlobalMessageManager.Instance?.Show(message2, 3f);
                }
                else if (!_abilityController.AddToFirstEmptySlot(pickedReward.AbilityItem, 1))
                {
                    // Reached when the slot add reports failure, so the item is refunded rather
                    // than lost.
                    gameStateSo.ModifyGold(pickedReward.AbilityItem.accumulatedGoldCost * 0.7);
                    var message2 = $"Ability discarded: ";
                    message2+= $"\n  {pickedReward.AbilityItem.jsonItem.AbilityName}";

                    GlobalMessageManager.Instance?.Show(message2, 5f);
                }
                else
                {
                    var message2 = $"Ability picked: ";
                    message2+= $"\n  {pickedReward.AbilityItem.jsonItem.AbilityName}";

                    GlobalMessageManager.Instance?.Show(message2, 5f);
                }
            }
            
            // Equipment follows the same order as abilities (discard, then slot, then refund) but
            // goes through the item controller.
            if (pickedReward.EquipmentItem != null)
            {
                var discard = pickedReward.EquipmentItem.rarity switch
                {
                    Rarity.Common => _discardCommon,
                    Rarity.Magic => _discardMagic,
                    Rarity.Rare => _discardRare,
                    Rarity.Epic => _discardEpic,
                    Rarity.Legendary => _discardLegendary,
                    Rarity.Unique => _discardUnique,
                    _ => false
                };

                if (discard)
                {
                    gameStateSo.ModifyGold(pickedReward.EquipmentItem.accumulatedGoldCost * 0.7);
                    var message2 = $"Equipment discarded: ";
                    message2+= $"\n  {pickedReward.EquipmentItem.jsonItem.displayName}";

                    GlobalMessageManager.Instance?.Show(message2, 3f);
                }
                else if (!_itemController.AddToFirstEmptySlot(pickedReward.EquipmentItem, 1))
                {
                    gameStateSo.ModifyGold(pickedReward.EquipmentItem.accumulatedGoldCost * 0.7);
                    var message2 = $"Equipment discarded: ";
                    message2+= $"\n  {pickedReward.EquipmentItem.jsonItem.displayName}";

                    GlobalMessageManager.Instance?.Show(message2, 3f);
                }
                else
                {
                    var message2 = $"Equipment picked: ";
                    message2+= $"\n  {pickedReward.EquipmentItem.jsonItem.displayName}";

                    GlobalMessageManager.Instance?.Show(message2, 3f);
                }
            }
            
            if (rewardObj != null ) rewardObj.gameObject.SetActive(false);
            if (_pendingRewardsItem.Count == 0)
            {
                OpenItemButton.gameObject.SetActive(false);
                rewardItemWindow.SetActive(false);
                OpenAnyRewardWindowWithPendingRewards();
                return;
            }
            
            PresentRewardsItem(_pendingRewardsItem[0]);
        }
        
        /// <summary>
        /// Same cost check and in-place swap as the stat rerolls. The fresh items come from
        /// GetItemDrops(100) rather than from the replaced offer's world, and the cost is charged
        /// only when that list is non-empty.
        /// </summary>
        public void ReRollItem(RewardSlotUI resultsArray, RewardResults[] rewardResultsArray)
        {
            var missingExperience = gameStateSo.ExperienceMaxPerRun * 0.05f - gameStateSo.ExperienceCurrentPerRun;
            if (gameStateSo.ExperienceCurrentPerRun / gameStateSo.ExperienceMaxPerRun < 0.05f)
            {
                TooltipUI.Instance.Show($"Need {missingExperience} more experience to reroll", 0f, null, false);
                return;
            }
            
            var items = _craftOptionManager.GetItemDrops(100);
            if (items.Count == 0) return;
            gameStateSo.ExperienceCurrentPerRun -= gameStateSo.ExperienceMaxPerRun * 0.05f;
            var results = new RewardResults[3];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = new RewardResults
                {
                    RewardType = RewardType.Item,
                    AbilityItem = items[i] as AbilityItem,
                    EquipmentItem = items[i] as EquipmentItem,
                };
            }
            
            for (var i = _pendingRewardsItem.Count - 1; i >= 0; i--)
            {
                if (_pendingRewardsItem[i] == rewardResultsArray)
                {
                    _pendingRewardsItem[i] = results;
                    break;
                }
            }

            _currentlyShownRewardItem = null;
            PresentRewardsItem(results);
        }
        
        /// <summary>
        /// Sets the local discard flag for one rarity and mirrors it into gameStateSo. Unknown, or
        /// any value not listed, changes nothing.
        /// </summary>
        public void UpdateAutoDiscard(Rarity rarity, bool option)
        {
            switch (rarity)
            {
                case Rarity.Common:
                    _discardCommon = option;
                    gameStateSo.DiscardCommon = option;
                    break;
                case Rarity.Magic:
                    _discardMagic = option;
                    gameStateSo.DiscardMagic = option;
                    break;
                case Rarity.Rare:
                    _discardRare = option;
                    gameStateSo.DiscardRare = option;
                    break;
                case Rarity.Epic:
                    _discardEpic = option;
                    gameStateSo.DiscardEpic = option;
                    break;
                case Rarity.Legendary:
                    _discardLegendary = option;
                    gameStateSo.DiscardLegendary = option;
                    break;
                case Rarity.Unique:
                    _discardUnique = option;
                    gameStateSo.DiscardUnique = option;
                    break;
                case Rarity.Unknown:
                    break;
            }
        }

        /// <summary>
        /// One option within an offer. Stat options fill Mod, RunMode and WorldId, and Player is
        /// set only by boss offers and their rerolls. Item options fill RewardType and whichever
        /// item field matches the dropped item.
        /// </summary>
        public class RewardResults
        {
            public RewardType RewardType;
            public UnitComponentManager Player;
            public RunMode RunMode;
            public JsonStatValue Mod;
            public int WorldId;
            public EquipmentItem EquipmentItem;
            public AbilityItem AbilityItem;

            /// <summary>
            /// Called by RewardPicked for boss options, which are the ones that carry a Player. It
            /// hands the mod to that unit's ability manager.
            /// </summary>
            public void AddReward()
            {
                Player.AbilityManager.AddModFromReward(Mod);
            }

            /// <summary>
            /// Prefers the ability item, then the equipment item, and falls back to fixed text for
            /// stat options.
            /// </summary>
            public string GetItemInfo()
            {
                if (AbilityItem != null) return AbilityItem.ToolTipInfo();
                if (EquipmentItem != null) return EquipmentItem.ToolTipInfo();
                return "Not applicable";
            }
            
            public string GetSimpleItemInfo()
            {
                if (AbilityItem != null) return AbilityItem.SimpleRewardInfo();
                if (EquipmentItem != null) return EquipmentItem.SimpleRewardInfo();
                return "Not applicable";
            }
            
            /// <summary>
            /// Returns null for stat options, which hold no item.
            /// </summary>
            public Sprite GetItemSprite()
            {
                if (AbilityItem != null) return AbilityItem.jsonItem.Icon;
                if (EquipmentItem != null) return EquipmentItem.jsonItem.spriteIcon;
                return null;
            }
        }
    }
}
