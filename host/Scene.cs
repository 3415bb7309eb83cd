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
using _ValsaDex.Scripts.Scriptable.Abilities.Modifiers;
using _ValsaDex.Scripts.Scriptable.Animations;
using _ValsaDex.Scripts.Scriptable.Components;
using _ValsaDex.Scripts.Scriptable.World;
using _ValsaDex.Scripts.Steam;
using _ValsaDex.Scripts.UI;
using Cinemachine;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;
using ValsaDexStats;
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

        /// <summary>
        /// Built once. Each load of scene 0 plays a copy of it, never the template itself.
        /// </summary>
        private static GameObject _sceneTemplate;

        public static GameStateSo GameState { get; private set; }
        public static JsonScriptableObject Data { get; private set; }

        /// <summary>The GameManager of the scene now loaded.</summary>
        public static GameManager GameManager => Engine.SceneObjects.Select(o => o.GetComponent<GameManager>()).FirstOrDefault(g => g != null);

        /// <summary>Builds the assets once, registers scene 0 and loads it (Awake runs now, Start on the first frame).</summary>
        public static void Boot()
        {
            // Only the first Boot builds assets and Data. A later Boot registers and loads scene 0
            // again with the same assets.
            _sceneTemplate ??= BuildAssets();
            Engine.RegisterScene(0, BuildScene);
            Engine.LoadScene(0);
        }

        private static void BuildScene()
        {
            // Camera.main finds the camera by this tag. z -10 keeps it in front of the z 0 plane
            // the sprites sit on.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 0, -10);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            // A copy, so what the scene does to its GameManager never reaches the template.
            var gameManager = Object.Instantiate(_sceneTemplate);
            gameManager.name = "GameManager";
        }

        /// <summary>What the game's prefabs hold that the code takes by index or from a script's own object.</summary>
        private static void PrefabRules()
        {
            // Set with "=", which replaces any earlier shape for these types. The "+=" lines below
            // read these keys (a missing key throws), so they must come after this loop.
            foreach (var type in new[]
                     {
                         typeof(InventoryItemStatSlotUI), typeof(PassiveNodeUI), typeof(EquipmentSlotUI), typeof(AbilitySlotUINew), typeof(InventorySlotUI),
                         typeof(RewardButtonUI), typeof(UnlockableButton), typeof(UnitInfoIconUI), typeof(GoldPerSecond), typeof(SelectableObject), typeof(AbilitySlotUI)
                     })
                Serialized.Shapes[type.Name] = go => Part<MouseEnterExitEvents>(go);
            // Added with "+=" so the MouseEnterExitEvents part from the loop stays.
            Serialized.Shapes[nameof(UnitInfoIconUI)] += go => Part<SelectableObject>(go);
            Serialized.Shapes[nameof(AbilitySlotUI)] += go =>
            {
                Part<SelectableObject>(go);
                Part<Button>(go);
                // Children adds only the missing ones. Here the object has three children, child 1
                // has two children of its own, and children 1 and 2 each hold an Image.
                Children(go, 3);
                Children(go.transform.GetChild(1).gameObject, 2);
                Part<Image>(go.transform.GetChild(1).gameObject);
                Part<Image>(go.transform.GetChild(2).gameObject);
            };
            Serialized.Shapes[nameof(UnitInfoUI)] = go =>
            {
                // Child 0 is the hover and select part, and the one activeUIComponents lists.
                Children(go, 1);
                Part<MouseEnterExitEvents>(go.transform.GetChild(0).gameObject);
                Part<SelectableObject>(go.transform.GetChild(0).gameObject);
                // the part that shows only for the units in the run
                Serialized.Set(go.GetComponent<UnitInfoUI>(), "activeUIComponents", new[] { go.transform.GetChild(0).gameObject });
            };
            // a ButtonOnClickAction is what its own button's click calls
            Serialized.Shapes[nameof(ButtonOnClickAction)] = go =>
                UnityEventTools.AddPersistentListener(Part<Button>(go).onClick, go.GetComponent<ButtonOnClickAction>().OnClick);
            // input: a window's close button that the cancel key clicks
            Serialized.Shapes[nameof(CancelInput)] = go =>
            {
                Part<SelectableObject>(go).isCancelable = true;
                Part<Button>(go);
            };
            // The window field points at the object the script sits on.
            Serialized.Shapes[nameof(InformationWindowUI)] = go => Serialized.Set(go.GetComponent<InformationWindowUI>(), "window", go);
            // The three default selections of UIController are SelectableObjects. MenuNavigation
            // reads them as the first column of its rows.
            foreach (var field in new[] { "newGameInMenuSelectableObjectDefault", "inMenuSelectableObjectDefault", "inGameSelectableObjectDefault" })
                Serialized.Shapes["UIController." + field] = go => Part<SelectableObject>(go);
            // Every Button built through Add gets at least four children, with text on child 0.
            Serialized.Shapes[nameof(Button)] = go =>
            {
                Children(go, 4);
                Part<TextMeshProUGUI>(go.transform.GetChild(0).gameObject);
            };
            // For an array field the shape runs once on each element's object, so each of the six
            // class buttons gets four children.
            Serialized.Shapes["SetupRunController.classSelectButtons"] = go => Children(go, 4);
            // Keys are "DeclaringType.field", with the type that declares the field. A missing key
            // gives an empty array or list, except for the sprite sets in Serialized.
            foreach (var (key, size) in new (string, int)[]
                     {
                         ("RewardSlotUI.buttons", 3), ("RewardSlotUI.buttonsUI", 3), ("RewardSlotUI.player", 3), ("RewardSlotUI.icon", 3),
                         ("AbilityController.equipmentSlots", 6), ("AbilityController.equippedAbilityText", 6), ("AbilityController.inventorySlotsPlayer", 20),
                         ("ItemController.equipmentSlots", 9), ("ItemController.inventorySlotsPlayer", 20), ("ItemController.currencySlots", 6),
                         ("CurrencyController.currencySlots", 6), ("ClassPickUI.classStats", 2), ("HudManager.unitInfoUIs", 6),
                         ("LevelController.classPickUi", 2), ("LevelController.onNoticePerCharacter", 6), ("RunStatController.runStatClasses", 6),
                         ("RunStatClassUI.abilityDamage", 6), ("SetupRunController.classSelectButtons", 6), ("TooltipUI.tooltipUIParents", 1),
                         ("UnlockManager.worldClearedStars", 5), ("WorldController.buttonTexts", 5), ("WorldController.worldButtons", 5),
                         ("PassiveTreeUI.runModeButtons", 4), ("UnitSo.ClassUnits", 2), ("CustomAnimationSo.FrameArray", 1),
                         ("IconIdleUIPicker.iconIdleUIs", 6), ("IconIdleUIPicker.iconIdleUIsCharWindow", 6), ("IconIdleUIPicker.iconIdleUIsMainWindow", 6),
                         ("IconIdleUIPicker.classNames", 6), ("UnitInfoUI.iconSpawned", 6)
                     })
                Serialized.Sizes[key] = size;
            // Element names end in their index, "itemStatsPrefixCraftSlots0" to "...2".
            // ItemStatSlot reads that last digit.
            foreach (var kind in new[] { "Prefix", "Suffix", "Corrupted", "Essence" })
            {
                Serialized.Sizes[$"ItemController.itemStats{kind}CraftSlots"] = 3;
                Serialized.Sizes[$"AbilityController.itemStats{kind}CraftSlots"] = 3;
            }
            // save: the settings window's three slot entries (SettingsManager.saveSlotUIOne/Two/Three) stand for slots 1 to 3
            Serialized.Shapes[nameof(SaveSlotUI)] = go => go.GetComponent<SaveSlotUI>().slot = (_ValsaDex.Scripts.Save.ESaveSlot)(Array.IndexOf(new[] { "saveSlotUIOne", "saveSlotUITwo", "saveSlotUIThree" }, go.name) + 1);
            // unlocks: the leaderboard panel's rows
            Serialized.Sizes["LeaderboardUIManager.leaderboardEntries"] = 10;
            // [items] what the item, ability and currency windows' slots are set to in their prefabs
            Serialized.Shapes[nameof(InventorySlotUI)] += go => Serialized.Set(go.GetComponent<InventorySlotUI>(), "inventorySlotType", go.name == "currentCraftSlot" ? InventorySlotType.Craft : go.name.StartsWith("currencySlots") ? InventorySlotType.Currency : InventorySlotType.InventoryEquipment);
            // The last character of the name is the slot's bit. "equipmentSlots3" gives 1 << 3 =
            // 8, so the nine item slots take bits 0 to 8. Names must end in a single digit.
            Serialized.Shapes[nameof(EquipmentSlotUI)] += go => Serialized.Set(go.GetComponent<EquipmentSlotUI>(), "equipLocation", (Item.ItemSlot)(1 << (go.name[^1] - '0')));
            // Ability slots follow the item slots. "equipmentSlots0" to "equipmentSlots5" give
            // bits 9 to 14.
            Serialized.Shapes[nameof(AbilitySlotUINew)] += go => Serialized.Set(go.GetComponent<AbilitySlotUINew>(), "equipLocation", (Item.ItemSlot)(1 << (9 + go.name[^1] - '0')));
            Serialized.Shapes[nameof(InventoryItemStatSlotUI)] += go => ItemStatSlot(go.GetComponent<InventoryItemStatSlotUI>(), go.name);
            foreach (var list in new[] { "unlockableButtonsLocked", "unlockableButtonsLockedItem", "unlockableButtonsLockedAbility", "unlockableButtonsLockedAbilityStat" }) Serialized.Sizes["CraftOptionManager." + list] = 20;
            // meta (bestiary, challenges, load-outs): the buttons these lists hold
            Serialized.Sizes["BestiaryManager.unlockableButtonsLockedStat"] = 4;
            // One button for each ChallengeType value.
            Serialized.Sizes["ChallengeController.challengeButtonUI"] = Enum.GetValues<ChallengeType>().Length;
            // The number after "challengeButtonUI" is the element index: "challengeButtonUI2"
            // gives (ChallengeType)2. This matches the enum only where its values run 0, 1, 2 and
            // so on.
            Serialized.Shapes[nameof(ChallengeButtonUI)] = go => Serialized.Set(go.GetComponent<ChallengeButtonUI>(), "challengeType", (ChallengeType)int.Parse(go.name.Substring("challengeButtonUI".Length)));
            Serialized.Sizes["LoadOutManager.skillLoadOutButtons"] = 10;
            Serialized.Shapes[nameof(LoadOutButton)] = go => Part<MouseEnterExitEvents>(go);
        }

        /// <summary>A craft window's stat slot: its kind and its index in the item's groups (prefix 0-2, suffix 3-5, unique 6-8, corrupted 9-11, essence 12-14); the item's own slot has 999.</summary>
        private static void ItemStatSlot(InventoryItemStatSlotUI slot, string name)
        {
            // The kinds in group order, so a kind's position times 3 is the start of its group.
            var kinds = new[] { (StatType.Prefix, "Prefix"), (StatType.Suffix, "Suffix"), (StatType.Unique, "Unique"), (StatType.Corrupted, "Corrupted"), (StatType.Essence, "Essence") };
            var kind = Array.FindIndex(kinds, k => name.StartsWith($"itemStats{k.Item2}CraftSlots"));
            // A name that fits no kind is the item's own slot: index 0, StatType.Weapon,
            // allModIndex 999.
            var index = kind < 0 ? 0 : name[^1] - '0';
            Serialized.Set(slot, "StatType", kind < 0 ? StatType.Weapon : kinds[kind].Item1);
            Serialized.Set(slot, "modIndex", index);
            // "itemStatsSuffixCraftSlots1" is kind 1 and index 1, so allModIndex is 1 * 3 + 1 = 4.
            Serialized.Set(slot, "allModIndex", kind < 0 ? 999 : kind * 3 + index);
        }

        /// <summary>The object's component of this type; one is added (with what its prefab holds) where there is none.</summary>
        private static T Part<T>(GameObject go) where T : Component
        {
            // An existing component is reused, so calling Part twice on one object adds nothing.
            var part = go.GetComponent<T>();
            if (part != null) return part;
            part = (T)Serialized.Add(go, typeof(T));
            // Filled from depth 1, so its nested blanks stop one level sooner than a top-level
            // Fill.
            Serialized.Fill(part, 1);
            return part;
        }

        private static void Children(GameObject go, int count)
        {
            // Adds only the missing children, named by their index, and keeps the ones there.
            // Count 4 on an object with one child adds Child1 to Child3.
            for (var i = go.transform.childCount; i < count; i++) new GameObject("Child" + i).transform.SetParent(go.transform, false);
        }

        private static GameObject BuildAssets()
        {
            // Must run first, since every Fill and Add below reads Shapes and Sizes.
            PrefabRules();
            // Stays true for the whole build. The finally sets it back to false even when a step
            // throws.
            Engine.CreatingAssets = true;
            try
            {
                // Loaded before anything is filled. Its unlock count sizes the unlock buttons, and
                // it has to be in Shared before UnlockManager and the rest are filled.
                Data = GameData.Load(GameData.DataDir);
                // the unlock shop: a button for each unlock of the data
                Serialized.Sizes["UnlockManager.unlockableButtonsLocked"] = Data._unlocksKey.Count;
                GameState = ScriptableObject.CreateInstance<GameStateSo>();
                var input = ScriptableObject.CreateInstance<InputReaderSo>();
                // Added before any Fill, so every blank field of these types gets these instances
                // instead of new blanks.
                Serialized.Shared.AddRange(new Object[] { GameState, input, Data });

                var abilities = new[]
                {
                    Ability("sweep", "Sweep", "+# Base Physical Damage", 5), Ability("support", "Support", "#% increased Damage", 10),
                    Ability("shuriken", "Ping Pong Shuriken", "+# Base Physical Damage", 6), Ability("bubble", "Bubble", "+# Base Fire Damage", 6),
                    Ability("crossbone", "Crossbone", "+# Base Physical Damage", 7), Ability("nether", "Nether", "+# Base Fire Damage", 7),
                    Ability("shockwave", "Shockwave", "+# Base Physical Damage", 8)
                };
                // Every class starts with the first ability, Sweep, and uses its root node from
                // Classes.
                var players = Classes.Select(c => Unit(c.cls.ToString(), c.cls, c.root, 100, abilities[0])).ToArray();
                // Enemies have no class and root node 0.
                var enemies = new[] { Unit("Slime", StartingClasses.None, 0, 20, abilities[0]), Unit("Bat", StartingClasses.None, 0, 30, abilities[0]) };
                var enemies2 = new[] { Unit("Ghost", StartingClasses.None, 0, 20, abilities[0]), Unit("Wolf", StartingClasses.None, 0, 30, abilities[0]) };
                Serialized.Set(enemies2[0], "EnemyType", EnemyType.Cold);
                Serialized.Set(enemies2[1], "EnemyType", EnemyType.Fire);
                // Ruins reuses the Meadow enemies. worldId runs 1 to 3.
                var worlds = new[] { ("Meadow", enemies), ("Crypt", enemies2), ("Ruins", enemies) }.Select((w, i) =>
                {
                    var world = ScriptableObject.CreateInstance<World>();
                    Serialized.Set(world, "worldId", i + 1);
                    Serialized.Set(world, "worldName", w.Item1);
                    Serialized.Set(world, "worldPrefab", new GameObject("WorldPrefab" + (i + 1)));
                    Serialized.Set(world, "enemyUnitSo", w.Item2);
                    Serialized.Set(world, "maxEnemySpawn", 30);
                    // Filled after the Sets, since Fill leaves fields already set as they are.
                    Serialized.Fill(world);
                    return world;
                }).ToArray();
                // [items] what the enemies' loot tables hold: the consumables that ConsumableDrop gives out
                foreach (var enemy in enemies.Concat(enemies2)) Serialized.Set(enemy.LootTableSo, "LootTable", new[] { "Currency0", "Currency1", "Currency2", "Currency3" }.Select(id => new LootItem { itemID = id, dropChance = 0.25f }).ToList());

                Serialized.Set(GameState, "abilitySos", abilities.Cast<AbilitySo>().ToList());
                Serialized.Set(GameState, "enemyUnitSo", enemies);
                Serialized.Set(GameState, "DeathAnimationPrefab", Prefab<DeathAnimation>("DeathAnimationPrefab"));
                // Filled before the passive tree prefab is built, because the gold-per-second
                // readout takes GameState's value assets from it.
                Serialized.Fill(GameState);
                Serialized.Fill(input);

                var scene = new GameObject("GameManager");
                var manager = scene.AddComponent<GameManager>();
                scene.AddComponent<PlayerInput>();
                scene.AddComponent<InputHandler>();
                scene.AddComponent<AnalyticsManager>();
                // One spawn for each of the six classes.
                Serialized.Set(manager, "maxPlayerSpawn", players.Length);
                Serialized.Set(manager, "playerUnitSo", players);
                Serialized.Set(manager, "worlds", worlds);
                Serialized.Set(manager, "unitPrefab", UnitPrefab());
                Serialized.Set(manager, "miscPrefab", MiscPrefab());
                Serialized.Set(manager, "passiveTreeUIPrefab", PassiveTreeUIPrefab());
                Serialized.Set(manager, "audioManager", Prefab<AudioManager>("AudioManager"));
                Serialized.Set(manager, "tooltipUIPrefab", TooltipPrefab());
                Serialized.Set(manager, "globalMessageWindowUIPrefab", Prefab<GlobalMessageManager>("GlobalMessage").gameObject);
                Serialized.Set(manager, "confirmationMessageWindowUIPrefab", Prefab<ConfirmationWindowUI>("ConfirmationWindow").gameObject);
                var information = Prefab<InformationWindowUI>("InformationWindow");
                // The close button exists only after Prefab has filled the window. Marking it
                // CancelInput lets the cancel key click it.
                Part<CancelInput>(Serialized.Get<Button>(information, "closeButton").gameObject);
                Serialized.Set(manager, "informationMessageWindowUIPrefab", information.gameObject);
                Serialized.Set(manager, "steamHelper", Prefab<SteamHelper>("SteamHelper").gameObject);
                Serialized.Set(manager, "damagePopupManager", Prefab<DamagePopupManager>("DamagePopupManager"));
                // Last, so the explicitly set prefabs stay.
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
            // Through Add, so the shapes for T run on the new object.
            var component = (T)Serialized.Add(new GameObject(name), typeof(T));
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
                // The two volume controllers get a Volume beside them; the camera gets none.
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
            // All controllers share one object, so root.GetComponent finds each of them.
            var components = parts.Select(p => Serialized.Add(root, p)).ToList();
            var child = new GameObject("AbilityStatManager");
            child.transform.SetParent(root.transform, false);
            components.Add(Serialized.Add(child, typeof(AbilityStatManager)));
            // the HUD's gold-per-second readout, on the run's gold, wave and time
            var goldPerSecond = new GameObject("GoldPerSecond");
            goldPerSecond.transform.SetParent(root.transform, false);
            var readout = Serialized.Add(goldPerSecond, typeof(GoldPerSecond));
            foreach (var (field, value) in new[] { ("floatValueSoGold", "goldSoPerRun"), ("intValueSoWave", "waveCountSo"), ("floatValueSoTime", "gameTimeSo") })
                Serialized.Set(readout, field, Serialized.Get<Object>(GameState, value));
            components.Add(readout);
            // A second import from classNodes.json, separate from Data.
            Serialized.Set(root.GetComponent<CharacterPassiveTree>(), "jsonScriptableObject", GameData.Load(GameData.DataDir, "classNodes.json"));
            // Filled after the Sets, so the readout's values and the class tree data stay.
            foreach (var component in components) Serialized.Fill(component);
            // Both read fields that Fill has just created.
            RunStatWindow(root.GetComponent<RunStatController>());
            MenuNavigation(root);
            return root.GetComponent<PassiveTreeUI>();
        }

        /// <summary>The run-stat window: its open button shows it and selects its close button, which hides it and which the cancel key clicks.</summary>
        private static void RunStatWindow(RunStatController runStats)
        {
            var window = new GameObject("runStatWindow");
            window.transform.SetParent(runStats.transform, false);
            // The window starts hidden. The open button shows it.
            window.SetActive(false);
            var open = Serialized.Get<ButtonOnClickAction>(runStats, "runStatWindowOpen");
            var close = Serialized.Get<ButtonOnClickAction>(runStats, "runStatWindowClose");
            // Under the window, the close button hides with it.
            close.transform.SetParent(window.transform, false);
            Part<CancelInput>(close.gameObject);
            Serialized.Set(open, "setActiveOnClick", new[] { window });
            Serialized.Set(open, "setSelectedToThisObj", close.gameObject);
            Serialized.Set(close, "setInactiveOnClick", new[] { window });
        }

        /// <summary>
        /// The menu's neighbours for the arrow keys and stick, in rows: the new-game default and the run mode buttons,
        /// the menu default and the world buttons, then the start-run button.
        /// </summary>
        private static void MenuNavigation(GameObject root)
        {
            var ui = root.GetComponent<UIController>();
            var tree = root.GetComponent<PassiveTreeUI>();
            var rows = new[]
            {
                new[] { Serialized.Get<GameObject>(ui, "newGameInMenuSelectableObjectDefault") }.Concat(Serialized.Get<Button[]>(tree, "runModeButtons").Select(b => b.gameObject)),
                new[] { Serialized.Get<GameObject>(ui, "inMenuSelectableObjectDefault") }.Concat(Serialized.Get<Button[]>(root.GetComponent<WorldController>(), "worldButtons").Select(b => b.gameObject)),
                new[] { Serialized.Get<Button>(tree, "startRunButton").gameObject }
            }.Select(row => row.Select(Part<SelectableObject>).ToArray()).ToArray();
            // Rows differ in length. Up and down keep the column, clamped to the last entry of the
            // other row. From the start-run button (row 2, column 0) up goes to the menu default,
            // and from row 1, column 5 up goes to row 0, column 4.
            for (var r = 0; r < rows.Length; r++)
            {
                for (var c = 0; c < rows[r].Length; c++)
                {
                    if (c > 0) rows[r][c].left.Add(rows[r][c - 1]);
                    if (c + 1 < rows[r].Length) rows[r][c].right.Add(rows[r][c + 1]);
                    if (r > 0) rows[r][c].up.Add(rows[r - 1][Math.Min(c, rows[r - 1].Length - 1)]);
                    if (r + 1 < rows.Length) rows[r][c].down.Add(rows[r + 1][Math.Min(c, rows[r + 1].Length - 1)]);
                }
            }
        }

        /// <summary>A projectile ability: aims at the closest target, deals one hit, ends on the hit or after its duration.</summary>
        private static ProjectileAbilitySo Ability(string id, string name, string statId, float statValue)
        {
            var ability = ScriptableObject.CreateInstance<ProjectileAbilitySo>();
            ability.name = name;
            Serialized.Set(ability, "AbilityID", id);
            Serialized.Set(ability, "AbilityName", name);
            Serialized.Set(ability, "Range", 6f);
            Serialized.Set(ability, "Speed", 8f);
            Serialized.Set(ability, "Tags", new[] { "projectile", "damage" });
            Serialized.Set(ability, "AbilityInfo", new AbilityInfo
            {
                base_cooldown = 0.2f, duration = 2,
                StatSos = new[] { new StatSo { StatId = statId, StatValue = statValue, StatDescription = statId.Replace("#", statValue.ToString()) } }
            });
            Serialized.Set(ability, "ActionModifierSos", new List<AbilityActionModifierSo>
            {
                ScriptableObject.CreateInstance<ChooseClosestPositionAbilityActionModifierSo>(),
                ScriptableObject.CreateInstance<DamageSingleInstanceAbilityActionModifierSo>(),
                ScriptableObject.CreateInstance<DeactivateOnHitAbilityActionModifierSo>(),
                ScriptableObject.CreateInstance<DeactivateOnTimeAbilityActionModifierSo>()
            });
            var action = new GameObject(name + "Prefab");
            action.AddComponent<SpriteRenderer>();
            // A trigger, so hits report overlaps without a physics push.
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
            // A null ability gives the unit an empty list.
            Serialized.Set(unit, "AbilitySo", ability == null ? new List<AbilitySo>() : new List<AbilitySo> { ability });
            // Filled before the class entries are set: UnitSo.ClassUnits has size 2, and Fill also
            // creates PlayerLife and PlayerMana.
            Serialized.Fill(unit);
            Serialized.Set(unit.ClassUnits[0], "classId", "one");
            Serialized.Set(unit.ClassUnits[0], "ClassName", name);
            Serialized.Set(unit.ClassUnits[0], "UnlockableId", "free");
            Serialized.Set(unit.ClassUnits[1], "classId", "two");
            Serialized.Set(unit.ClassUnits[1], "ClassName", name + " Veteran");
            Serialized.Set(unit.ClassUnits[1], "UnlockableId", "free");
            Serialized.Set(unit.ClassUnits[1], "StatSos", new[] { new StatSo { StatId = "+# to maximum Life", StatValue = 20, StatDescription = "+20 to maximum Life" } });
            Serialized.Set(unit.PlayerLife, "initialMaxValue", life);
            Serialized.Set(unit.PlayerMana, "initialMaxValue", 50f);
            return unit;
        }
    }
}
