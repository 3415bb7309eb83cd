// Start program: loads the game data (data/*.json) into a JsonScriptableObject and runs its own import, as the editor does.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using _ValsaDex.Scripts.Scriptable.Components;

namespace Host
{
    public static class GameData
    {
        /// <summary>
        /// Each TextAsset field of JsonScriptableObject and the file in the data folder that fills it.
        /// </summary>
        private static readonly (string Field, string File)[] TextAssets =
        {
            ("nodesJson", "nodes.json"),
            ("statDefDictJson", "statDefinitions.json"),
            ("modsJSON", "mods.json"),
            ("unlocksJSON", "unlocks.json"),
            ("itemDefDictJson", "itemDefinitions.json"),
            ("jsonStatDefDictJson", "jsonStatDefinitions.json"),
        };

        private const string ImportOutputFolder = "Assets/_ValsaDex/Resources/Tree";

        /// <summary>
        /// The working directory belongs to the whole process, so loads run one at a time.
        /// </summary>
        private static readonly object ImportLock = new object();

        /// <summary>
        /// The data folder: data/ next to the running assembly (the host copies data/*.json
        /// there), else the first data/ found walking up from the current directory.
        /// </summary>
        public static string DataDir
        {
            get
            {
                var besideAssembly = Path.Combine(AppContext.BaseDirectory, "data");
                if (File.Exists(Path.Combine(besideAssembly, TextAssets[0].File)))
                {
                    return besideAssembly;
                }

                for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "data");
                    if (File.Exists(Path.Combine(candidate, TextAssets[0].File)))
                    {
                        return candidate;
                    }
                }

                throw new DirectoryNotFoundException(
                    $"No data folder with {TextAssets[0].File} beside {AppContext.BaseDirectory} or above {Directory.GetCurrentDirectory()}");
            }
        }

        /// <summary>
        /// Creates the asset, gives it the six TextAssets and runs RefreshAll. The import writes
        /// its reports under Assets/..., so it runs in a scratch folder; the working directory is
        /// restored afterwards, and the scratch folder removed.
        /// </summary>
        public static JsonScriptableObject Load(string dataDir, string nodesFile = "nodes.json")
        {
            var asset = ScriptableObject.CreateInstance<JsonScriptableObject>();
            // As in a new asset, no serialized list is null: the import reads abilityStatPerLevel,
            // which no TextAsset fills.
            Serialized.Fill(asset);

            foreach (var (field, file) in TextAssets)
            {
                var path = Path.Combine(dataDir, field == "nodesJson" ? nodesFile : file);
                Serialized.Set(asset, field, new TextAsset(File.ReadAllText(path)));
            }

            var refreshAll = typeof(JsonScriptableObject).GetMethod("RefreshAll", BindingFlags.Instance | BindingFlags.NonPublic)
                             ?? throw new MissingMethodException(nameof(JsonScriptableObject), "RefreshAll");

            lock (ImportLock)
            {
                var previousDirectory = Directory.GetCurrentDirectory();
                var scratch = Path.Combine(Path.GetTempPath(), "valsadex-import-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(scratch, ImportOutputFolder));
                try
                {
                    Directory.SetCurrentDirectory(scratch);
                    refreshAll.Invoke(asset, null);
                    // Unity saves the imported asset and the game loads it back, and its serializer
                    // leaves no serialized string or array of a node null (the start node 1 that the
                    // import adds has no name and no stat descriptions).
                    foreach (var node in asset.Nodes) Serialized.Fill(node);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    throw new InvalidOperationException("The import (RefreshAll) failed: " + e.InnerException.Message, e.InnerException);
                }
                finally
                {
                    Directory.SetCurrentDirectory(previousDirectory);
                    try
                    {
                        Directory.Delete(scratch, true);
                    }
                    catch (IOException)
                    {
                    }
                }
            }

            return asset;
        }
    }
}
