namespace _ValsaDex.Scripts.Save
{
    /// <summary>
    /// Implementers write their state into gameState before it is saved.
    /// </summary>
    public interface ISaveable
    {
        // PrepareForSave will be called before a save happens, which should get all the fields in the save ready.
        void PrepareForSave(SaveGameState gameState);
    }
}
