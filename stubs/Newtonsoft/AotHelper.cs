// Stand-in for Newtonsoft.Json-for-Unity's AotHelper: off AOT platforms EnsureList is a no-op, as here.
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureList<T>()
        {
        }
    }
}
