// Stand-in for UnityEngine.Events: UnityEvent and UnityAction (persistent listeners, as a scene or prefab holds them, then
// runtime listeners, invoked in order), and the editor's UnityEventTools that wires a persistent listener.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A listener saved with the scene: a method without arguments on an object of the scene.</summary>
    [Serializable]
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new();
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (var call in m_PersistentCalls.ToArray())
                if (call.target != null) call.target.GetType().GetMethod(call.methodName, Type.EmptyTypes)?.Invoke(call.target, null);
            foreach (var listener in _listeners.ToArray()) listener();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _listeners = new();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (var listener in _listeners.ToArray()) listener(arg0);
        }
    }
}

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        /// <summary>Saves the call with the event, as the Inspector does; a copy of the object made by Instantiate calls its own copy of the target.</summary>
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) =>
            unityEvent.m_PersistentCalls.Add(new PersistentCall { target = (UnityEngine.Object)call.Target, methodName = call.Method.Name });
    }
}
