using _ValsaDex.Scripts.Save;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{public partial class CraftOptionManager : MonoBehaviour, ISaveable
{
    public void GetApplicableItemCrafts()
    {
        _jsonItemApplicable.Clear();
        _lastSelectedParentItem = _itemController.GetParentItem();
        _lastSelectedItemSlotUI = _itemController.GetLastSelectedItem();
        _lastSelectedEquipSlotUI = _itemController.GetlastSelectedEquipSlot();

        foreach (var unlock in _jsonItemUnlocks)
        {
            // Every unlock is set up against the current selection before filtering, because
            // CostToBuy and the stat check below depend on that context.
            unlock.Setup(_lastSelectedItemSlotUI, _lastSelectedEquipSlotUI, _lastSelectedParentItem);
        }

        // Only equipment unlocks with a cost below 1e20 and at least one runtime stat are offered.
        // The cost bound leaves out entries priced at or beyond that value.
        var sortedItems = _jsonItemUnlocks
            .Where(x => x.Json.itemType == "Equipment")
            .Where(x => x.CostToBuy < 1e20)
            .Where(x => x.IsJsonStatRuntimeOneAndUp())
            .ToList();
        // With no equipped slot selected, every equipment unlock is listed. With one selected,
        // only unlocks whose itemSlot that slot accepts are kept. Both lists are ordered by
        // minimum level.
        if (_lastSelectedEquipSlotUI == null)
        {
            _lastSelectedInvSlotUI = _itemController.GetlastSelectedInvSlot();
            _jsonItemApplicable = sortedItems
                .OrderBy(x => x.Json.scaling.minimumLevel)
                .ToList();
        }
        else
        {
            var finalItems = sortedItems
                .Where(x => _lastSelectedEquipSlotUI.CompatibleItemClass(x.Json.itemSlot))
                .ToList();
            _jsonItemApplicable = finalItems
                .OrderBy(x => x.Json.scaling.minimumLevel)
                .ToList();
        }

        UpdateUIItemSlots();
        _itemController.UpdateCraftStatsSlots(true);

        // The info panel shows the current stats through the first applicable unlock.
        if (_jsonItemApplicable.Count > 0)
            unlockableInfoItem.UpdateCurrentStatInfo(_jsonItemApplicable[0].CurrentStatInfo());
        unlockableInfoItem.UpdateCurrentEquipmentIcon(_lastSelectedParentItem);

        unlockableCraftsItem.gameObject.SetActive(true);

        // Clearing the stats flag before OnGoldChanged lets the gold refresh treat this as the
        // craft list rather than the stats view.
        _isStats = false;
        OnGoldChanged();
    }
    public void GetApplicableAbilityCrafts()
    {
        _jsonAbilityApplicable.Clear();
        _lastSelectedParentAbility = _abilityController.GetParentItem();
        _lastSelectedAbilitySlotUI = _abilityController.GetLastSelectedItem();
        _lastSelectedEquipAbilitySlotUI = _abilityController.GetlastSelectedEquipSlot();


        foreach (var unlock in _jsonAbilityUnlocks)
        {
            unlock.Setup(_lastSelectedAbilitySlotUI, _lastSelectedEquipAbilitySlotUI, _lastSelectedParentAbility);
        }

        // Abilities are offered only if their ID has been rewarded; there is no cost or stat
        // filter as there is for items.
        var sortedItems = _jsonAbilityUnlocks
            .Where(x => _unlockManager.AbilitiesRewarded.Contains(x.Json.AbilityID))
            .ToList();

        // Both branches sort by name; the only difference is that the inventory slot selection is
        // refreshed when nothing is equipped.
        if (_lastSelectedEquipAbilitySlotUI == null)
        {
            _lastSelectedAbilityInvSlotUI = _abilityController.GetlastSelectedInvSlot();
            _jsonAbilityApplicable = sortedItems
                .OrderBy(x => x.Json.AbilityName)
                .ToList();
        }
        else
        {
            _jsonAbilityApplicable = sortedItems
                .OrderBy(x => x.Json.AbilityName)
                .ToList();
        }

        UpdateUIAbilitySlots();
        _abilityController.UpdateCraftStatsSlots(true);
        if (_jsonAbilityApplicable.Count > 0)
            unlockableInfoAbility.UpdateCurrentStatInfo(_jsonAbilityApplicable[0].CurrentStatInfo());
        unlockableInfoAbility.UpdateCurrentAbilityIcon(_lastSelectedParentAbility);

        unlockableCraftsAbility.gameObject.SetActive(true);

        _isStats = false;
        OnGoldChanged();
    }

    /// <summary>
    /// Adds or re-rolls a modifier in the selected stat slot of the parent item for gold. It
    /// returns early on a max roll or too little gold, and otherwise always charges the unlock's
    /// cost.
    /// </summary>
    private void AddModToParentItem(JsonStatUnlock unlock)
    {
        var parentItem = _itemController.GetParentItem();

        JsonStatValue finalStat;

        switch (_lastSelectedStatSlotUI.StatType)
        {
            case StatType.Prefix:
                // Before any gold is taken, re-rolling a stat that already sits at or above its
                // maximum for this rarity is refused. The maximum is read with the existing stat's
                // own modIndex, not the slot's.
                if (parentItem.prefixStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId == unlock.Json.statDefId
                    && parentItem.prefixStats[_lastSelectedStatSlotUI.modIndex].rolledValue >=
                    unlock.Json.MaxValue(parentItem.prefixStats[_lastSelectedStatSlotUI.modIndex].modIndex,
                        parentItem.rarity))
                {
                    TooltipUI.Instance.Show("Max roll!", 2);
                    return;
                }

                break;
            case StatType.Suffix:
                if (parentItem.suffixStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId == unlock.Json.statDefId
                    && parentItem.suffixStats[_lastSelectedStatSlotUI.modIndex].rolledValue >=
                    unlock.Json.MaxValue(parentItem.suffixStats[_lastSelectedStatSlotUI.modIndex].modIndex,
                        parentItem.rarity))
                {
                    TooltipUI.Instance.Show("Max roll!", 2);
                    return;
                }

                break;
            case StatType.Corrupted:
                if (parentItem.corruptedStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    unlock.Json.statDefId
                    && parentItem.corruptedStats[_lastSelectedStatSlotUI.modIndex].rolledValue >=
                    unlock.Json.MaxValue(parentItem.corruptedStats[_lastSelectedStatSlotUI.modIndex].modIndex,
                        parentItem.rarity))
                {
                    TooltipUI.Instance.Show("Max roll!", 2);
                    return;
                }

                break;
            case StatType.Essence:
                if (parentItem.essenceStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    unlock.Json.statDefId
                    && parentItem.essenceStats[_lastSelectedStatSlotUI.modIndex].rolledValue >=
                    unlock.Json.MaxValue(parentItem.essenceStats[_lastSelectedStatSlotUI.modIndex].modIndex,
                        parentItem.rarity))
                {
                    TooltipUI.Instance.Show("Max roll!", 2);
                    return;
                }

                break;
        }

        // Gold is checked only after the max-roll guard, so a refused max roll never shows a gold
        // message.
        CheckGoldIssues();

        if (_gameStateSo.Gold < unlock.CostToBuy)
        {
            GlobalMessageManager.Instance.Show($"Not enough gold!", 5);
            return;
        }

        // Gold is deducted and added to the item's running cost before the roll, so the cost is
        // recorded even when the roll is later discarded.
        _gameStateSo.ModifyGold(-unlock.CostToBuy);
        parentItem.AddToGoldCost(unlock.CostToBuy);
        var lastSelectedEquipSlot = _itemController.GetlastSelectedEquipSlot();
        // When crafting on an equipped slot, one unit is removed from that slot; with no equip
        // slot selected this step is skipped.
        lastSelectedEquipSlot?.RemoveItems(1);


        // The new roll is drawn only after gold is spent, so a failed purchase never consumes a
        // roll. Its modIndex is set from allModIndex, the slot's position in allStats, not from
        // the per-type index used below.
        finalStat = new JsonStatValue
        {
            jsonStatReferenceId = unlock.Json.statDefId,
            jsonRuntimeStatReference = unlock.Json,
            rolledValue = unlock.GetRandomValue(parentItem.rarity),
            modIndex = _lastSelectedStatSlotUI.allModIndex
        };

        switch (_lastSelectedStatSlotUI.StatType)
        {
            // None cannot be reached normally; the earlier guard has no None case and falls
            // through to the purchase, so gold is spent before this error is logged.
            case StatType.None:
                Debug.LogError("StatType no set!");
                break;

            case StatType.Prefix:
                if (parentItem.prefixStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    finalStat.jsonStatReferenceId)
                {
                    // Keep-the-better rule: when the same stat is rolled again into its own slot,
                    // the new value replaces the old only if strictly higher. An equal or lower
                    // roll is discarded, but the gold already spent is not returned.
                    if (parentItem.prefixStats[_lastSelectedStatSlotUI.modIndex].rolledValue <
                        finalStat.rolledValue)
                    {
                        parentItem.prefixStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                        // The per-type list and allStats must be written together so both views of
                        // the item hold the same value; updating only one would leave the slot and
                        // the totals out of step.
                        parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                        break;
                    }

                    TooltipUI.Instance.Show("Discarded the lower roll", 2);

                    break;
                }

                // A different stat, or an empty slot, is always overwritten, whatever its current
                // roll.
                parentItem.prefixStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                break;
            case StatType.Suffix:
                if (parentItem.suffixStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    finalStat.jsonStatReferenceId)
                {
                    if (parentItem.suffixStats[_lastSelectedStatSlotUI.modIndex].rolledValue <
                        finalStat.rolledValue)
                    {
                        parentItem.suffixStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                        parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                        break;
                    }

                    TooltipUI.Instance.Show("Discarded the lower roll", 2);

                    break;
                }

                parentItem.suffixStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                break;
            case StatType.Corrupted:
                if (parentItem.corruptedStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    finalStat.jsonStatReferenceId)
                {
                    if (parentItem.corruptedStats[_lastSelectedStatSlotUI.modIndex].rolledValue <
                        finalStat.rolledValue)
                    {
                        parentItem.corruptedStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                        parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                        break;
                    }

                    TooltipUI.Instance.Show("Discarded the lower roll", 2);

                    break;
                }

                parentItem.corruptedStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                break;
            case StatType.Essence:
                if (parentItem.essenceStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    finalStat.jsonStatReferenceId)
                {
                    if (parentItem.essenceStats[_lastSelectedStatSlotUI.modIndex].rolledValue <
                        finalStat.rolledValue)
                    {
                        parentItem.essenceStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                        parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                        break;
                    }

                    TooltipUI.Instance.Show("Discarded the lower roll", 2);

                    break;
                }

                parentItem.essenceStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                break;
        }

        // The slot UI, the controller selection and the craft list are refreshed in this order so
        // the list is rebuilt from the updated item.
        _lastSelectedStatSlotUI.UpdateSlotItemJsonStat(finalStat);
        _itemController.LastSelectedMod(_lastSelectedStatSlotUI);
        GetApplicableCrafts();
    }

    /// <summary>
    /// Same flow as the item version, applied to the selected ability and refreshing the ability
    /// craft list.
    /// </summary>
    private void AddModToParentAbility(JsonStatUnlock unlock)
    {
        var parentAbility = _abilityController.GetParentItem();

        JsonStatValue finalStat;

        switch (_lastSelectedStatSlotUI.StatType)
        {
            case StatType.Prefix:
                if (parentAbility.prefixStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    unlock.Json.statDefId
                    && parentAbility.prefixStats[_lastSelectedStatSlotUI.modIndex].rolledValue >=
                    unlock.Json.MaxValue(parentAbility.prefixStats[_lastSelectedStatSlotUI.modIndex].modIndex,
                        parentAbility.rarity))
                {
                    TooltipUI.Instance.Show("Max roll!", 2);
                    return;
                }

                break;
            case StatType.Suffix:
                if (parentAbility.suffixStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    unlock.Json.statDefId
                    && parentAbility.suffixStats[_lastSelectedStatSlotUI.modIndex].rolledValue >=
                    unlock.Json.MaxValue(parentAbility.suffixStats[_lastSelectedStatSlotUI.modIndex].modIndex,
                        parentAbility.rarity))
                {
                    TooltipUI.Instance.Show("Max roll!", 2);
                    return;
                }

                break;
            case StatType.Corrupted:
                if (parentAbility.corruptedStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    unlock.Json.statDefId
                    && parentAbility.corruptedStats[_lastSelectedStatSlotUI.modIndex].rolledValue >=
                    unlock.Json.MaxValue(parentAbility.corruptedStats[_lastSelectedStatSlotUI.modIndex].modIndex,
                        parentAbility.rarity))
                {
                    TooltipUI.Instance.Show("Max roll!", 2);
                    return;
                }

                break;
            case StatType.Essence:
                if (parentAbility.essenceStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    unlock.Json.statDefId
                    && parentAbility.essenceStats[_lastSelectedStatSlotUI.modIndex].rolledValue >=
                    unlock.Json.MaxValue(parentAbility.essenceStats[_lastSelectedStatSlotUI.modIndex].modIndex,
                        parentAbility.rarity))
                {
                    TooltipUI.Instance.Show("Max roll!", 2);
                    return;
                }

                break;
        }

        CheckGoldIssues();

        if (_gameStateSo.Gold < unlock.CostToBuy)
        {
            GlobalMessageManager.Instance.Show($"Not enough gold!", 5);
            return;
        }

        _gameStateSo.ModifyGold(-unlock.CostToBuy);

        parentAbility.AddToGoldCost(unlock.CostToBuy);
        var lastSelectedEquipSlot = _abilityController.GetlastSelectedEquipSlot();
        lastSelectedEquipSlot?.RemoveItems(1);

        finalStat = new JsonStatValue
        {
            jsonStatReferenceId = unlock.Json.statDefId,
            jsonRuntimeStatReference = unlock.Json,
            rolledValue = unlock.GetRandomValue(parentAbility.rarity),
            modIndex = _lastSelectedStatSlotUI.allModIndex
        };

        switch (_lastSelectedStatSlotUI.StatType)
        {
            case StatType.None:
                Debug.LogError("StatType no set!");
                break;

            case StatType.Prefix:

                if (parentAbility.prefixStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    finalStat.jsonStatReferenceId)
                {
                    if (parentAbility.prefixStats[_lastSelectedStatSlotUI.modIndex].rolledValue <
                        finalStat.rolledValue)
                    {
                        parentAbility.prefixStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                        parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                        break;
                    }

                    TooltipUI.Instance.Show("Discarded the lower roll", 2);

                    break;
                }

                parentAbility.prefixStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                break;
            case StatType.Suffix:
                if (parentAbility.suffixStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    finalStat.jsonStatReferenceId)
                {
                    if (parentAbility.suffixStats[_lastSelectedStatSlotUI.modIndex].rolledValue <
                        finalStat.rolledValue)
                    {
                        parentAbility.suffixStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                        parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                        break;
                    }

                    TooltipUI.Instance.Show("Discarded the lower roll", 2);

                    break;
                }

                parentAbility.suffixStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                break;
            case StatType.Corrupted:
                if (parentAbility.corruptedStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    finalStat.jsonStatReferenceId)
                {
                    if (parentAbility.corruptedStats[_lastSelectedStatSlotUI.modIndex].rolledValue <
                        finalStat.rolledValue)
                    {
                        parentAbility.corruptedStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                        parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                        break;
                    }

                    TooltipUI.Instance.Show("Discarded the lower roll", 2);

                    break;
                }

                parentAbility.corruptedStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                break;
            case StatType.Essence:
                if (parentAbility.essenceStats[_lastSelectedStatSlotUI.modIndex].jsonStatReferenceId ==
                    finalStat.jsonStatReferenceId)
                {
                    if (parentAbility.essenceStats[_lastSelectedStatSlotUI.modIndex].rolledValue <
                        finalStat.rolledValue)
                    {
                        parentAbility.essenceStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                        parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                        break;
                    }

                    TooltipUI.Instance.Show("Discarded the lower roll", 2);

                    break;
                }

                parentAbility.essenceStats[_lastSelectedStatSlotUI.modIndex] = finalStat;
                parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = finalStat;
                break;
        }

        _lastSelectedStatSlotUI.UpdateSlotItemJsonStat(finalStat);
        _abilityController.LastSelectedMod(_lastSelectedStatSlotUI);
        GetApplicableCraftsAbility();
    }

    /// <summary>
    /// Clears the selected slot in both the per-type list and allStats by putting in a default
    /// JsonStatValue. No gold is charged or refunded, and the accumulated gold cost is left
    /// unchanged.
    /// </summary>
    private void RemoveModFromParentItem()
    {
        var parentItem = _itemController.GetParentItem();
        // An equipped item comes off its slot with its old stats; the craft-list refresh below puts
        // it back, which it does only for an open slot, the only kind that holds a mod.
        if (parentItem.allSlotsLocked[_lastSelectedStatSlotUI.allModIndex]) _itemController.GetlastSelectedEquipSlot()?.RemoveItems(1);

        switch (_lastSelectedStatSlotUI.StatType)
        {
            case StatType.Prefix:
                parentItem.prefixStats[_lastSelectedStatSlotUI.modIndex] = new JsonStatValue();
                // Both lists must be cleared together, or allStats would still report the removed
                // modifier.
                parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = new JsonStatValue();
                break;
            case StatType.Suffix:
                parentItem.suffixStats[_lastSelectedStatSlotUI.modIndex] = new JsonStatValue();
                parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = new JsonStatValue();
                break;
            case StatType.Corrupted:
                parentItem.corruptedStats[_lastSelectedStatSlotUI.modIndex] = new JsonStatValue();
                parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = new JsonStatValue();
                break;
            case StatType.Essence:
                parentItem.essenceStats[_lastSelectedStatSlotUI.modIndex] = new JsonStatValue();
                parentItem.allStats[_lastSelectedStatSlotUI.allModIndex] = new JsonStatValue();
                break;
        }

        _lastSelectedStatSlotUI.UpdateSlotItemJsonStat(new JsonStatValue());
        _itemController.LastSelectedMod(_lastSelectedStatSlotUI);
        GetApplicableCrafts();
    }

    private void RemoveModFromParentAbility()
    {
        var parentAbility = _abilityController.GetParentItem();
        if (parentAbility.allSlotsLocked[_lastSelectedStatSlotUI.allModIndex]) _abilityController.GetlastSelectedEquipSlot()?.RemoveItems(1);

        switch (_lastSelectedStatSlotUI.StatType)
        {
            case StatType.Prefix:
                parentAbility.prefixStats[_lastSelectedStatSlotUI.modIndex] = new JsonStatValue();
                parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = new JsonStatValue();
                break;
            case StatType.Suffix:
                parentAbility.suffixStats[_lastSelectedStatSlotUI.modIndex] = new JsonStatValue();
                parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = new JsonStatValue();
                break;
            case StatType.Corrupted:
                parentAbility.corruptedStats[_lastSelectedStatSlotUI.modIndex] = new JsonStatValue();
                parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = new JsonStatValue();
                break;
            case StatType.Essence:
                parentAbility.essenceStats[_lastSelectedStatSlotUI.modIndex] = new JsonStatValue();
                parentAbility.allStats[_lastSelectedStatSlotUI.allModIndex] = new JsonStatValue();
                break;
        }

        _lastSelectedStatSlotUI.UpdateSlotItemJsonStat(new JsonStatValue());
        _abilityController.LastSelectedMod(_lastSelectedStatSlotUI);
        GetApplicableCraftsAbility();
    }

    /// <summary>
    /// Gold and stones are deducted here without checking the balance, so the caller must confirm
    /// that the player can afford both.
    /// </summary>
    private void TryToDuplicateItem(double goldCost, int stoneCost)
    {
        var parentItem = _itemController.GetParentItem();

        _gameStateSo.ModifyGold(-goldCost);
        _currencyController.ModifyItemQty("Currency2", -stoneCost);

        var newItem = parentItem.Duplicate();

        // The copy starts with no accumulated gold cost, so crafting spend is counted only on the
        // item it was spent on.
        newItem.accumulatedGoldCost = 0;

        // The copy goes into the first empty inventory slot with a quantity of 1.
        _itemController.AddToFirstEmptySlot(newItem, 1);
        _itemController.UpdateCraftStatsSlots(true);

        var messageToDisplay = $"Duplication Successful!";
        messageToDisplay += $"\n+1 {newItem.jsonItem.displayName}";
        // The "n0" format prints the amount with group separators and no decimals, for example
        // 1234567.8 prints as 1,234,568.
        messageToDisplay += $"\nGold -{goldCost.ToString("n0")}";
        messageToDisplay += $"\nStone of Duplication -{stoneCost.ToString("n0")}";
        TooltipUI.Instance?.Show(messageToDisplay, 5);
    }
    private void TryToDuplicateAbility(double goldCost, int stoneCost)
    {
        var parentItem = _abilityController.GetParentItem();

        _gameStateSo.ModifyGold(-goldCost);
        _currencyController.ModifyItemQty("Currency2", -stoneCost);

        var newItem = parentItem.Duplicate();

        newItem.accumulatedGoldCost = 0;

        _abilityController.AddToFirstEmptySlot(newItem, 1);
        _abilityController.UpdateCraftStatsSlots(true);

        var messageToDisplay = $"Duplication Successful!";
        messageToDisplay += $"\n+1 {newItem.jsonItem.AbilityName}";
        messageToDisplay += $"\nGold -{goldCost.ToString("n0")}";
        messageToDisplay += $"\nStone of Duplication -{stoneCost.ToString("n0")}";
        TooltipUI.Instance?.Show(messageToDisplay, 5);
    }
    /// <summary>
    /// Raising rarity changes the parent in place. The caller must confirm the player can afford
    /// the gold and stone, since nothing is checked here.
    /// </summary>
    private void TryToRaiseRarityItem(double goldCost, int stoneCost)
    {
        var parentItem = _itemController.GetParentItem();
        _itemController.GetlastSelectedEquipSlot()?.RemoveItems(1);

        _gameStateSo.ModifyGold(-goldCost);
        _currencyController.ModifyItemQty("Currency3", -stoneCost);

        // Rarity is raised before the best mod is chosen, so the implicit mod is picked and rolled
        // for the new rarity.
        parentItem.RaiseRarity();

        // The arguments 999 and 1e100 act as loose bounds so that no level or cost limit narrows
        // the choice.
        var bestMod = GetBestStatUnlock(999, parentItem, 1e100, "ignore");

        parentItem.AddImplicit(new List<JsonStatValue> { bestMod });

        // Unlike duplication, the gold spent here adds to the item's own running cost, because the
        // item itself was upgraded.
        parentItem.accumulatedGoldCost += goldCost;

        var messageToDisplay = $"Appraisal Successful!";
        messageToDisplay += $"\n{parentItem.rarity.ToString()} {parentItem.jsonItem.displayName}";
        messageToDisplay += $"\nGold -{goldCost.ToString("n0")}";
        messageToDisplay += $"\nStone of Rarity -{stoneCost.ToString("n0")}";
        TooltipUI.Instance?.Show(messageToDisplay, 5);
        // The craft stats and inventory slots are refreshed last so they show the new rarity and
        // the implicit mod.
        _itemController.UpdateCraftStatsSlots(true);
        _itemController.UpdateUISlots();
    }
    private void TryToRaiseRarityAbility(double goldCost, int stoneCost)
    {
        var parentItem = _abilityController.GetParentItem();

        _gameStateSo.ModifyGold(-goldCost);
        _currencyController.ModifyItemQty("Currency3", -stoneCost);

        parentItem.RaiseRarity();

        var bestMod = GetBestStatUnlock(999, parentItem, 1e100, "ignore");

        parentItem.AddImplicit(new List<JsonStatValue> { bestMod });

        parentItem.accumulatedGoldCost += goldCost;

        var messageToDisplay = $"Appraisal Successful!";
        messageToDisplay += $"\n{parentItem.rarity.ToString()} {parentItem.jsonItem.AbilityName}";
        messageToDisplay += $"\nGold -{goldCost.ToString("n0")}";
        messageToDisplay += $"\nStone of Rarity -{stoneCost.ToString("n0")}";
        TooltipUI.Instance?.Show(messageToDisplay, 5);
        _abilityController.UpdateCraftStatsSlots(true);
        _abilityController.UpdateUISlots();
    }
}}
