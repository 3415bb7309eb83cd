// Stand-in for UnityEngine.MonoBehaviour, ScriptableObject and Coroutine: scripts, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (gameObjectValue == null || !gameObjectValue.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var method = Engine.FindMethod(GetType(), methodName);
            var coroutine = StartCoroutine((IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new object[] { null }));
            if (coroutine != null) coroutine.methodName = methodName;
            return coroutine;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var c in coroutines.FindAll(c => c.methodName == methodName)) StopCoroutine(c);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines) c.done = true;
            coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => Engine.ScheduleInvoke(this, methodName, time);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // Unity calls Awake and OnEnable on a new ScriptableObject, but this stub calls
            // neither.
            var so = (T)Activator.CreateInstance(typeof(T), true);
            // Unity leaves a new instance's name empty, while this stub names it after the type.
            so.name = typeof(T).Name;
            return so;
        }
    }

    public sealed class Coroutine
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new();
        private object _wait;
        private float _waitLeft;
        internal bool done;
        internal string methodName;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal void Tick()
        {
            if (done) return;
            switch (_wait)
            {
                case WaitForSeconds:
                    _waitLeft -= Time.deltaTime;
                    if (_waitLeft > 0) return;
                    break;
                case WaitForSecondsRealtime:
                    _waitLeft -= Time.unscaledDeltaTime;
                    if (_waitLeft > 0) return;
                    break;
                case Coroutine inner when !inner.done:
                    return;
            }
            Step();
        }

        internal void Step()
        {
            _wait = null;
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    _stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        _waitLeft = w.seconds;
                        break;
                    case WaitForSecondsRealtime r:
                        _waitLeft = r.seconds;
                        break;
                }
                _wait = top.Current;
                return;
            }
            Finish();
        }

        private void Finish()
        {
            done = true;
            _owner.coroutines.Remove(this);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) => seconds = time;
    }
}
