namespace _ValsaDex.Scripts.Save
{
    /// <summary>
    /// None is 0 and is the default, so Slot1 starts at 1.
    /// </summary>
    public enum ESaveSlot
    {
        None,
        Slot1,
        Slot2,
        Slot3,
        Slot4,
        Slot5,
        Slot6,
        Slot7,
        Slot8,
        Slot9,
        Slot10,
    }
}
