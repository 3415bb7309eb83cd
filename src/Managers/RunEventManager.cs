using System;
using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Components;
using _ValsaDex.Scripts.Interfaces;
using _ValsaDex.Scripts.Misc;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.UI;
using Unity.Mathematics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Drives the timed run events. The timer is either cooling down or active, and the end of one
    /// phase starts the other. The same _currentEvent list is added to and then removed from every
    /// player and enemy unit.
    /// </summary>
    public class RunEventManager : MonoBehaviour, ITick
    {
        /// <summary>
        /// playerUnits is stored by array reference, so replacing the caller's array after Init
        /// does not reach this manager.
        /// </summary>
        public void Init(UnitComponentManager unitPrefab, ref UnitComponentManager[] playerUnits, GameStateSo gameStateSo,
            EnemyManager enemyManager, ChallengeController challengeController, EventVolumeController eventVolumeController)
        {
            _unitPrefab = unitPrefab;
            _playerUnits = playerUnits;
            _gameStateSo = gameStateSo;
            _enemyManager = enemyManager;
            _challengeController = challengeController;
            _eventVolumeController = eventVolumeController;
            RunEventsInit();
        }

        /// <summary>
        /// Arguments after the two labels are passed straight to RunEvent. The last argument is
        /// compared against the world id in RollNewEvents, so for example the fire resistance entry
        /// with 3 is only offered from world 3 onward.
        /// </summary>
        private void RunEventsInit()
        {
            _runEvents.Add(new RunEvent("#% increased Movement Speed", "Movement Speed", 100, 200,50, 100, 1));
            _runEvents.Add(new RunEvent("#% increased Projectile Speed", "Projectile Speed", 200, 400,50, 100, 1));
            _runEvents.Add(new RunEvent("#% increased Attack Speed", "Attack Speed", 100, 200,50, 100, 1));
            _runEvents.Add(new RunEvent("#% increased Duration", "Ability Duration", 100, 200,50, 100, 1));
            _runEvents.Add(new RunEvent("#% increased Area of Effect", "Radius Multiplier", 100, 200,25, 50, 1));
            
            _runEvents.Add(new RunEvent("+#% to Physical Resistance", "Physical Resistance", 100, 200,50, 90, 1));
            _runEvents.Add(new RunEvent("+#% to Fire Resistance", "Fire Resistance", 100, 200,50, 90, 3));
            _runEvents.Add(new RunEvent("+#% to Cold Resistance", "Cold Resistance", 100, 200,50, 90, 3));
            _runEvents.Add(new RunEvent("+#% to Lightning Resistance", "Lightning Resistance", 100, 200,50, 90, 3));
            _runEvents.Add(new RunEvent("+#% to Chaos Resistance", "Chaos Resistance", 100, 200,50, 90, 3));
            
            _runEvents.Add(new RunEvent("+#% Chance to Block Damage", "Block Chance", 100, 200,25, 70, 1));
            _runEvents.Add(new RunEvent("+#% Chance to Suppress Damage", "Suppress Damage", 100, 200,25, 70, 1));
            _runEvents.Add(new RunEvent("#% Chance to Knock Enemies Back on hit", "Knockback Chance", 100, 200,50, 90, 1));
            
            _runEvents.Add(new RunEvent("#% Chance to Avoid Ailments", "Avoid Ailments", 100, 200,50, 90, 2));
            _runEvents.Add(new RunEvent("#% Chance to Blind on Hit", "Blind Chance", 100, 200,50, 90, 2));
            _runEvents.Add(new RunEvent("#% Chance to cause Bleeding", "Bleed Chance", 100, 200,50, 90, 2));
            _runEvents.Add(new RunEvent("#% Chance to Freeze", "Freeze Chance", 100, 200,50, 90, 2));
            _runEvents.Add(new RunEvent("#% Chance to Ignite", "Ignite Chance", 100, 200,50, 90, 2));
            _runEvents.Add(new RunEvent("#% Chance to Maim on Hit", "Maim Chance", 100, 200,50, 90, 1));
            _runEvents.Add(new RunEvent("#% Chance to Poison", "Poison Chance", 100, 200,50, 90, 2));
            _runEvents.Add(new RunEvent("#% Chance to Shock", "Shock Chance", 100, 200,50, 90, 2));
            
            _runEvents.Add(new RunEvent("+# Energy Shield gained for each Enemy hit by your Attacks", "Energy Gain Per Hit", 1, 5,1, 5, 4));
            _runEvents.Add(new RunEvent("+# Mana gained for each Enemy hit by your Attacks", "Mana Gain Per Hit", 1, 5,1, 5, 4));
            _runEvents.Add(new RunEvent("Regenerate #% of Mana per second", "Regenerate Mana per second", 1, 5,1, 5, 4));
        }
        
        /// <summary>
        /// Cooldown in seconds before the next event starts. It drops as the world id rises, and
        /// the wave-count-doubles challenge halves it, so world 3 gives 50 * 0.5 = 25 seconds.
        /// </summary>
        private double GetNextCooldown()
        {
            var download = 1f;
            if (_challengeController.IsChallengeActive(ChallengeType.WAVECOUNTDOUBLES))
            {
                download = 0.5f; 
            }
            
            var temp = _enemyManager.WorldId switch
            {
                1 => 60f * download,
                2 => 55f * download,
                3 => 50f * download,
                4 => 45f * download,
                5 => 40f * download,
                6 => 30f * download,
                _ => 60f * download
            };
            return temp;
        }
        
        /// <summary>
        /// Event length in seconds. It shrinks from 35 in world 1 to 10 in world 6, and unknown
        /// world ids fall back to the world 1 value.
        /// </summary>
        private double GetNextActive()
        {
            var temp = _enemyManager.WorldId switch
            {
                1 => 35f,
                2 => 30f,
                3 => 25f,
                4 => 20f,
                5 => 15f,
                6 => 10f,
                _ => 35f
            };
            return temp;
        }
        
        /// <summary>
        /// Picks one more bonus than the number of events fired so far, capped at 10. Each bonus is
        /// chosen once at most, and only from those the current world allows.
        /// </summary>
        private void RollNewEvents()
        {
            var count = math.min(_activeEventCount + 1, 10);
            _currentEvent.Clear();
            for (var i = 0; i < count; i++)
            {
                // Rebuilt on every pass so a bonus already picked cannot be drawn twice.
                var candidates = _runEvents
                    .Where(x => !_currentEvent.Contains(x))
                    .Where(y => y.MinRequiredWorld <= _enemyManager.WorldId)
                    .ToList();
                
                // In low worlds there may be fewer eligible bonuses than count, so the selection
                // ends early.
                if (candidates.Count == 0)
                {
                    break;
                }
                // The int overload of Random.Range excludes the upper bound, so the index stays
                // within the list.
                _currentEvent.Add(candidates[UnityEngine.Random.Range(0, candidates.Count)]);
            }
            // The rolled values are fixed now, during the cooldown, and reused unchanged when the
            // event starts.
            _currentEvent.ForEach(x => x.RandomRoll());
        }
        
        /// <summary>
        /// Both timers are checked in the same frame. Only one is positive at a time, so a phase
        /// that ends here hands over to the other without any gap.
        /// </summary>
        public void Tick()
        {
            // count down cooldown
            if (_gameStateSo.RunEventCooldown > 0)
            {
                // Runs only while the cooldown is positive. After EndRun sets both timers to 0,
                // nothing fires until RunStart runs again.
                _gameStateSo.RunEventCooldown -= Time.deltaTime;
                if (_gameStateSo.RunEventCooldown <= 0)
                {
                    // start the next event time and cooldown
                    _gameStateSo.RunEventActive = GetNextActive();
                    // Counts fired events; the next roll draws one more bonus than this count.
                    _activeEventCount++;
                    // Increments alongside _activeEventCount and is passed to SpawnEventBoss as
                    // the number of events fired so far.
                    _activeEventCountToSpawn++;
                    GlobalMessageManager.Instance.Show("New Random Phenomenon Active!", 5.0f);
                    _eventVolumeController.OnEventStart();
                    foreach (var t in _playerUnits)
                    {
                        // Only units present right now receive the bonus. An enemy spawned later
                        // during the event is never given it here.
                        t.StatController.AddRunEvent(_currentEvent);
                    }
                    
                    // enemy controller
                    foreach (var t in _enemyManager.EnemyUnits)
                    {
                        t.StatController.AddRunEvent(_currentEvent);
                    }
                    // The boss spawns after the bonus has been applied to the existing enemies.
                    _enemyManager.SpawnEventBoss(_activeEventCountToSpawn);
                }
            }

            // count down event length
            if (_gameStateSo.RunEventActive > 0)
            {
                _gameStateSo.RunEventActive -= Time.deltaTime;
                if (_gameStateSo.RunEventActive <= 0)
                {
                    // start the cooldown
                    _gameStateSo.RunEventCooldown = GetNextCooldown();
                    _eventVolumeController.OnEventEnd();
                    
                    foreach (var t in _playerUnits)
                    {
                        t.StatController.RemoveRunEvent(_currentEvent);
                    }
                    
                    // enemy controller
                    foreach (var t in _enemyManager.EnemyUnits)
                    {
                        // This removes from the units present at event end. An enemy that received
                        // the bonus and left the list earlier is not touched.
                        t.StatController.RemoveRunEvent(_currentEvent);
                    }
                    // its best to do roll here instead of when ending event on start to prevent the bonus from going
                    // active before we update enemy hp etc values
                    RollNewEvents();
                }
            }
        }

        /// <summary>
        /// Resets the counters so the first event rolls a single bonus, then starts in the cooldown
        /// phase.
        /// </summary>
        public void RunStart()
        {
            _activeEventCount = 0;
            _activeEventCountToSpawn = 0;
            _gameStateSo.RunEventCooldown = GetNextCooldown();
            _gameStateSo.RunEventActive = 0;
            RollNewEvents();
            _eventVolumeController.OnEventEnd();
            // Shares the live list, so later rolls and Clear calls are visible through
            // CurrentEvents.
            _gameStateSo.CurrentEvents = _currentEvent;
        }
        
        /// <summary>
        /// Bonuses are removed only if an event is still running, because during the cooldown they
        /// have already been removed.
        /// </summary>
        public void EndRun()
        {
            // remove any active stuff
            if (_gameStateSo.RunEventActive > 0)
            {
                foreach (var t in _playerUnits)
                {
                    t.StatController.RemoveRunEvent(_currentEvent);
                }
                
                // enemy controller
                foreach (var t in _enemyManager.EnemyUnits)
                {
                    t.StatController.RemoveRunEvent(_currentEvent);
                }
            }
            
            // Unity's overloaded bool check also treats a destroyed controller as missing, which
            // matters when a run ends during teardown.
            if(_eventVolumeController)
            {
                _eventVolumeController.OnEventEnd();
            }
            _gameStateSo.RunEventCooldown = 0;
            _gameStateSo.RunEventActive = 0;
            // Clears the shared list that CurrentEvents points to, so it ends up empty too.
            _currentEvent.Clear();
            _gameStateSo.CurrentEvents = _currentEvent;
        }
        
        // vars
        private UnitComponentManager _unitPrefab;
        
        private UnitComponentManager[] _playerUnits;
        
        private GameStateSo _gameStateSo;
        
        private EnemyManager _enemyManager;
        
        private List<RunEvent> _runEvents = new List<RunEvent>();
        
        private List<RunEvent> _currentEvent = new List<RunEvent>();
        
        private int _activeEventCount;
        
        private int _activeEventCountToSpawn;

        private ChallengeController _challengeController;

        private EventVolumeController _eventVolumeController;
    }
}
