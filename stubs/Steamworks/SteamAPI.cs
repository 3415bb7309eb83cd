// Stand-in for Steamworks.NET's SteamAPI (in-memory Steam client for this build): Init, and RunCallbacks, the pump that completes queued calls and hands their results to CallResults.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        private sealed class PendingCall
        {
            public SteamAPICall_t Handle;
            public int IssuedAtPump;
            public Func<SteamAPICall_t, object> Complete;
        }

        private static readonly List<PendingCall> s_pending = new List<PendingCall>();
        private static readonly Dictionary<SteamAPICall_t, ICallResultTarget> s_targets = new Dictionary<SteamAPICall_t, ICallResultTarget>();
        private static ulong s_lastHandle;
        private static int s_pumps;

        /// <summary>True while the Steam client runs (see InMemorySteam.IsRunning).</summary>
        public static bool Init()
        {
            return InMemorySteam.IsRunning;
        }

        /// <summary>
        /// Completes the calls made before the previous pump and delivers each result to the
        /// CallResult that holds its handle. With one pump per frame a result therefore arrives on
        /// the next frame or the one after, never in the frame of the call.
        /// </summary>
        public static void RunCallbacks()
        {
            s_pumps++;
            var due = new List<PendingCall>();
            s_pending.RemoveAll(call =>
            {
                var isDue = call.IssuedAtPump < s_pumps - 1;
                if (isDue)
                {
                    due.Add(call);
                }
                return isDue;
            });

            foreach (var call in due)
            {
                var result = call.Complete(call.Handle);
                if (s_targets.Remove(call.Handle, out var target))
                {
                    target.Deliver(result, false);
                }
            }
        }

        internal static int PendingCount => s_pending.Count;

        /// <summary>Queues an asynchronous call; complete runs when the call completes and gives its result.</summary>
        internal static SteamAPICall_t Queue(Func<SteamAPICall_t, object> complete)
        {
            var handle = new SteamAPICall_t(++s_lastHandle);
            s_pending.Add(new PendingCall { Handle = handle, IssuedAtPump = s_pumps, Complete = complete });
            return handle;
        }

        internal static void Register(SteamAPICall_t handle, ICallResultTarget target)
        {
            s_targets[handle] = target;
        }

        internal static void Unregister(SteamAPICall_t handle, ICallResultTarget target)
        {
            if (s_targets.TryGetValue(handle, out var current) && current == target)
            {
                s_targets.Remove(handle);
            }
        }

        internal static void Reset()
        {
            s_pending.Clear();
            s_targets.Clear();
        }
    }
}
