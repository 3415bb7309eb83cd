using System;
using System.Collections.Generic;
using System.IO;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.UI;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Boots the scene as the start program does, on a save folder of its own, and plays frames.</summary>
    public sealed class Game : IDisposable
    {
        public readonly List<string> Log = new();
        public readonly string SaveDir;

        public Game(string saveDir = null)
        {
            SaveDir = saveDir ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", SaveDir);
            Debug.Logged += Log.Add;
            UnityEngine.Random.InitState(1); // the same rolls in every run of a test, so none passes or fails by chance
            Scene.Boot();
            Play(Program.Step);
        }

        public GameManager Manager => Scene.GameManager;

        public T Get<T>() where T : Component => Manager.GetComponentInChildren<T>(true) ?? FindInScene<T>();

        public static T FindInScene<T>() where T : Component
        {
            foreach (var go in Engine.SceneObjects)
            {
                var found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        public void Play(float seconds) => Program.Run(seconds);

        public bool Logged(string text) => Log.Exists(l => l.Contains(text));

        /// <summary>The text of the tooltip that the game shows last (its refusal messages among them).</summary>
        public static string Tooltip() => TooltipUI.Instance.GetComponentInChildren<TooltipUIParent>(true).text.text;

        public void Dispose()
        {
            Debug.Logged -= Log.Add;
            Engine.Unload();
        }
    }
}
