namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// None is the default, meaning the slot has no role.
    /// </summary>
    public enum InventorySlotType
    {
        None,
        Discard,
        Craft,
        InventoryCraft,
        InventoryEquipment,
        Currency,
        MainItemCraft,
        ItemStatCraft,
        ConsumableUse,
    }
}
