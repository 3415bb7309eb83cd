namespace _ValsaDex.Scripts.Interfaces
{
    // A simple interface for a mechanism that can tick.
    public interface ITick
    {
        // Invoke a tick.
        void Tick();
    }
}
