// Stand-in for Steamworks.NET's CallResult<T>: receives the result of one asynchronous Steam call when SteamAPI.RunCallbacks completes it.
using System;

namespace Steamworks
{
    internal interface ICallResultTarget
    {
        void Deliver(object result, bool bIOFailure);
    }

    public sealed class CallResult<CallResultType> : ICallResultTarget
    {
        public delegate void APIDispatchDelegate(CallResultType param, bool bIOFailure);

        private APIDispatchDelegate m_Func;
        private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

        public CallResult(APIDispatchDelegate func = null)
        {
            m_Func = func;
        }

        public static CallResult<CallResultType> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<CallResultType>(func);
        }

        /// <summary>
        /// Waits for hAPICall's result; a handle set earlier and still pending is dropped, so only
        /// the latest call's result reaches the handler.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
            {
                m_Func = func;
            }

            if (m_Func == null)
            {
                throw new Exception("CallResult function was null, you must either set it in the CallResult Constructor or via Set()");
            }

            if (m_hAPICall != SteamAPICall_t.Invalid)
            {
                SteamAPI.Unregister(m_hAPICall, this);
            }

            m_hAPICall = hAPICall;
            if (hAPICall != SteamAPICall_t.Invalid)
            {
                SteamAPI.Register(hAPICall, this);
            }
        }

        void ICallResultTarget.Deliver(object result, bool bIOFailure)
        {
            m_hAPICall = SteamAPICall_t.Invalid;
            if (result is not CallResultType typed)
            {
                return;
            }

            // Like Steamworks.NET, an exception in a handler is logged and does not stop the pump.
            try
            {
                m_Func(typed, bIOFailure);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }
    }
}
