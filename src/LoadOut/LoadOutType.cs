namespace _ValsaDex.Scripts.LoadOut
{
    /// <summary>
    /// None comes first so an unset value defaults to it.
    /// </summary>
    public enum LoadOutType
    {
        None,
        Skills,
        Tree,
        Equipment,
        Run,
    }
}
