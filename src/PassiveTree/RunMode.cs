namespace _ValsaDex.Scripts.PassiveTree
{
    /// <summary>
    /// The default value is Classic.
    /// </summary>
    public enum RunMode
    {
        Classic,
        Random,
        Planned,
        DIY,
        Normal,
    }
}
