// Stand-in for Unity Gaming Services' Unity.Services.Core UnityServices: initialization completes at once (no network here).
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized,
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; } = ServicesInitializationState.Uninitialized;

        /// <summary>Completes synchronously, so an awaiting caller continues on its own thread.</summary>
        public static Task InitializeAsync()
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}
