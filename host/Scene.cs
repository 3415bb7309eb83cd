// Start program: Unity's part of the game's start. Creates the assets and prefabs that the scene refers to
// (art blank), builds scene 0 (main camera, event system, the GameManager object) and registers it.
using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Ability;
using _ValsaDex.Scripts.Components;
using _ValsaDex.Scripts.Input;
using _ValsaDex.Scripts.LoadOut;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.PassiveTree;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Animations;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.Scriptable.World;
using _ValsaDex.Scripts.Steam;
using _ValsaDex.Scripts.UI;
using Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Scene
    {
        /// <summary>The player classes: their root node ids, as the passive tree names them.</summary>
        private static readonly (StartingClasses cls, ushort root)[] Classes =
        {
            (StartingClasses.Assassin, 44683), (StartingClasses.Knight, 47175), (StartingClasses.Centaur, 50459),
            (StartingClasses.Warrior, 50986), (StartingClasses.Sorcerer, 54447), (StartingClasses.Mage, 61525)
        };

        private static GameObject _sceneTemplate;

        public static GameStateSo GameState { get; private set; }
        public static JsonScriptableObject Data { get; private set; }

        /// <summary>The GameManager of the scene now loaded.</summary>
        public static GameManager GameManager => Engine.SceneObjects.Select(o => o.GetComponent<GameManager>()).FirstOrDefault(g => g != null);

        /// <summary>Builds the assets once, registers scene 0 and loads it (Awake runs now, Start on the first frame).</summary>
        public static void Boot()
        {
            _sceneTemplate ??= BuildAssets();
            Engine.RegisterScene(0, BuildScene);
            Engine.LoadScene(0);
        }

        private static void BuildScene()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 0, -10);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var gameManager = Object.Instantiate(_sceneTemplate);
            gameManager.name = "GameManager";
        }

        private static GameObject BuildAssets()
        {
            Engine.CreatingAssets = true;
            try
            {
                Data = GameData.Load(GameData.DataDir);
                GameState = ScriptableObject.CreateInstance<GameStateSo>();
                var input = ScriptableObject.CreateInstance<InputReaderSo>();
                Serialized.Shared.AddRange(new Object[] { GameState, input, Data });

                var abilities = Classes.Select(c => Ability(c.cls.ToString())).ToList();
                var players = Classes.Select((c, i) => Unit(c.cls.ToString(), c.cls, c.root, 100, abilities[i])).ToArray();
                var enemies = new[] { Unit("Slime", StartingClasses.None, 0, 20, null), Unit("Bat", StartingClasses.None, 0, 30, null) };
                var world = ScriptableObject.CreateInstance<World>();
                Serialized.Set(world, "worldId", 1);
                Serialized.Set(world, "worldName", "Meadow");
                Serialized.Set(world, "worldPrefab", new GameObject("WorldPrefab"));
                Serialized.Set(world, "enemyUnitSo", enemies);
                Serialized.Fill(world);

                Serialized.Set(GameState, "abilitySos", abilities.Cast<AbilitySo>().ToList());
                Serialized.Set(GameState, "enemyUnitSo", enemies);
                Serialized.Set(GameState, "DeathAnimationPrefab", Prefab<DeathAnimation>("DeathAnimationPrefab"));
                Serialized.Fill(GameState);
                Serialized.Fill(input);

                var scene = new GameObject("GameManager");
                var manager = scene.AddComponent<GameManager>();
                scene.AddComponent<PlayerInput>();
                scene.AddComponent<InputHandler>();
                scene.AddComponent<AnalyticsManager>();
                Serialized.Set(manager, "maxPlayerSpawn", players.Length);
                Serialized.Set(manager, "playerUnitSo", players);
                Serialized.Set(manager, "worlds", new[] { world });
                Serialized.Set(manager, "unitPrefab", UnitPrefab());
                Serialized.Set(manager, "miscPrefab", MiscPrefab());
                Serialized.Set(manager, "passiveTreeUIPrefab", PassiveTreeUIPrefab());
                Serialized.Set(manager, "audioManager", Prefab<AudioManager>("AudioManager"));
                Serialized.Set(manager, "tooltipUIPrefab", TooltipPrefab());
                Serialized.Set(manager, "globalMessageWindowUIPrefab", Prefab<GlobalMessageManager>("GlobalMessage").gameObject);
                Serialized.Set(manager, "confirmationMessageWindowUIPrefab", Prefab<ConfirmationWindowUI>("ConfirmationWindow").gameObject);
                Serialized.Set(manager, "informationMessageWindowUIPrefab", Prefab<InformationWindowUI>("InformationWindow").gameObject);
                Serialized.Set(manager, "steamHelper", Prefab<SteamHelper>("SteamHelper").gameObject);
                Serialized.Set(manager, "damagePopupManager", Prefab<DamagePopupManager>("DamagePopupManager"));
                Serialized.Fill(manager);
                return scene;
            }
            finally
            {
                Engine.CreatingAssets = false;
            }
        }

        private static T Prefab<T>(string name) where T : Component
        {
            var component = new GameObject(name).AddComponent<T>();
            Serialized.Fill(component);
            return component;
        }

        private static UnitComponentManager UnitPrefab()
        {
            var unit = new GameObject("Unit");
            var shadow = new GameObject("Shadow");
            shadow.AddComponent<SpriteRenderer>();
            shadow.transform.SetParent(unit.transform, false);
            var manager = unit.AddComponent<UnitComponentManager>();
            Serialized.Fill(manager);
            return manager;
        }

        private static GameObject MiscPrefab()
        {
            var misc = new GameObject("Misc");
            foreach (var part in new[] { typeof(CinemachineVirtualCamera), typeof(ChromaticVolumeController), typeof(EventVolumeController) })
            {
                var child = new GameObject(part.Name);
                child.transform.SetParent(misc.transform, false);
                if (part != typeof(CinemachineVirtualCamera)) child.AddComponent<Volume>();
                Serialized.Fill(child.AddComponent(part));
            }
            return misc;
        }

        private static TooltipUI TooltipPrefab()
        {
            var tooltip = new GameObject("Tooltip");
            new GameObject("Panel").transform.SetParent(tooltip.transform, false);
            var ui = tooltip.AddComponent<TooltipUI>();
            Serialized.Fill(ui);
            return ui;
        }

        private static PassiveTreeUI PassiveTreeUIPrefab()
        {
            var root = new GameObject("PassiveTreeUI");
            var parts = new[]
            {
                typeof(PassiveTreeUI), typeof(SetupRunController), typeof(UIController), typeof(ItemController), typeof(AbilityController),
                typeof(CurrencyController), typeof(LevelController), typeof(SettingsManager), typeof(WorldController), typeof(UnlockManager),
                typeof(ConfigureClassUI), typeof(LoadOutManager), typeof(LeaderboardUIManager), typeof(CraftOptionManager), typeof(TutorialManager),
                typeof(ChallengeController), typeof(BestiaryManager), typeof(HudManager), typeof(CharacterPassiveTree), typeof(RunStatController)
            };
            var components = parts.Select(root.AddComponent).ToList();
            var child = new GameObject("AbilityStatManager");
            child.transform.SetParent(root.transform, false);
            components.Add(child.AddComponent<AbilityStatManager>());
            foreach (var component in components) Serialized.Fill(component);
            return root.GetComponent<PassiveTreeUI>();
        }

        private static ProjectileAbilitySo Ability(string name)
        {
            var ability = ScriptableObject.CreateInstance<ProjectileAbilitySo>();
            ability.name = name + "Attack";
            Serialized.Set(ability, "AbilityID", name.ToLowerInvariant() + "_attack");
            Serialized.Set(ability, "AbilityName", name + " Attack");
            Serialized.Set(ability, "Range", 3f);
            Serialized.Set(ability, "Speed", 5f);
            var action = new GameObject(name + "AbilityPrefab");
            action.AddComponent<SpriteRenderer>();
            action.AddComponent<CircleCollider2D>().isTrigger = true;
            Serialized.Set(ability, "AbilityPrefab", action.AddComponent<AbilityAction>());
            Serialized.Fill(ability);
            return ability;
        }

        private static UnitSo Unit(string name, StartingClasses cls, ushort root, float life, AbilitySo ability)
        {
            var unit = ScriptableObject.CreateInstance<UnitSo>();
            unit.name = name;
            Serialized.Set(unit, "UnitName", name);
            Serialized.Set(unit, "StartingClasses", cls);
            Serialized.Set(unit, "RootNodeID", root);
            Serialized.Set(unit, "AbilitySo", ability == null ? new List<AbilitySo>() : new List<AbilitySo> { ability });
            Serialized.Fill(unit);
            Serialized.Set(unit.PlayerLife, "initialMaxValue", life);
            Serialized.Set(unit.PlayerMana, "initialMaxValue", 50f);
            foreach (var animation in new[] { unit.AnimationSoIdle, unit.AnimationSoRun })
            {
                Serialized.Set(animation, "FrameArray", new[] { new Sprite() });
                Serialized.Set(animation, "TotalAnimationTime", 1f);
            }
            return unit;
        }
    }
}
