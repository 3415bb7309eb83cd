// Start program: runs the game's scene at a fixed frame step for the given seconds of play (default 10), then quits.
using System;
using System.Globalization;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public const float Step = 1f / 30f;

        public static int Main(string[] args)
        {
            var seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10f;
            Scene.Boot();
            Run(seconds);
            Engine.Quit();
            Engine.Unload();
            return 0;
        }

        /// <summary>Runs frames until the given seconds of unscaled time have passed or the game quits.</summary>
        public static void Run(float seconds)
        {
            for (var t = 0f; t < seconds && !Engine.QuitRequested; t += Step) Engine.Frame(Step);
        }
    }
}
