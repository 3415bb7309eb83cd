namespace _ValsaDex.Scripts.Save
{
    /// <summary>
    /// Manual is 0 and is the default.
    /// </summary>
    public enum ESaveType
    {
        Manual,
        Auto
    }
}
