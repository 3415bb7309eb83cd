namespace _ValsaDex.Scripts.PassiveTree
{
    /// <summary>
    /// None is last, so the default value is Assassin, not None.
    /// </summary>
    public enum StartingClasses
    {
        Assassin,
        Knight,
        Centaur,
        Warrior,
        Sorcerer,
        Mage,
        None,
    }
}
