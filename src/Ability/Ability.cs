using System.Collections.Generic;
using System.Linq;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace _ValsaDex.Scripts.Ability
{
	[System.Serializable]
	public class AbilityInfo
	{
		public float base_cooldown;
		public float mana_cost;
		public float duration;
		public bool isTriggerDamage;
		public bool isTriggerMovement;
		public bool isTriggerStandingStill;
		public bool isTriggerManaSpent;
		public bool isTriggerBlock;
		public bool isTriggerCrit;
		public bool IsTrigger => isTriggerDamage || isTriggerMovement ||  isTriggerManaSpent || isTriggerBlock || isTriggerCrit || isTriggerStandingStill;
		
		public EnemyType elementType = EnemyType.Physical;

		public StatSo[] StatSos;
	}
	
	public abstract class Ability
	{
		private float _currentCooldown;
		private float _currentCooldownSet;

		protected Transform _sourceTransform;
		protected Damage Damage;
		protected List<AbilityAction> AbilityGameObjects;
		public List<AbilityAction> AbilityActionGameObjects => AbilityGameObjects;
		public Damage DamageInstance => Damage;

		public double Dps
		{
			get
			{
				if(Damage == null) return 0;
				if (_currentCooldownSet == 0) return 0;
				// Damage per second is damage per cast divided by the last cooldown set by
				// ResetCooldown; it stays 0 until a cooldown has been set.
				return Damage.finalValueDisplay / _currentCooldownSet;	
			}
		}
		
		public double Dpc
		{
			get
			{
				if (Damage == null) return 0;
				return Damage.finalValueDisplay;
			}
		}
		
		public float Mps
		{
			get
			{
				if (_currentCooldownSet == 0) return 0;
				// Mana per second uses the same stored cooldown, so it reflects attack speed and
				// rarity as they were at the last reset, while the mana cost is computed fresh.
				return GetManaCost() / _currentCooldownSet;	
			}
		}

		public float CooldownFinal => _currentCooldownSet;

		public List<AbilityStat> AbilityStats { get; private set; } = new();

		public AbilitySo AbilitySo { get; private set; }
		public bool IsCooldownPending => _currentCooldown > 0;
		public List<AbilityActionModifierSo> AbilityActionModifierSo => AbilitySo.ActionModifierSos;
		public string[] Tags => AbilitySo.Tags;
		public AbilityItem AbilityItem { get; private set; }

		public AbilityItem AbilitySupportItem { get; private set; }

		public int Index { get; set; }
		
		protected Ability(AbilitySo abilitySo)
		{
			AbilitySo = abilitySo;
		}

		public virtual void Run(AbilityManager abilityManager)
		{
			ResetCooldown();
		}

		public virtual void ForceRun(AbilityManager abilityManager)
		{
			ResetCooldown();
		}

		public virtual void Cooldown()
		{
			RunCooldown();
		}

		protected virtual AbilityAction InstantiateAbility()
		{
			AbilityAction instantiate = UnityEngine.Object.Instantiate(AbilitySo.AbilityPrefab, _sourceTransform.position, Quaternion.identity, _sourceTransform);
			instantiate.gameObject.layer = _sourceTransform.gameObject.layer;
			return instantiate;
		}

		protected abstract void TriggerAbility(UnitComponentManager abilityManagerUnitSelf);

		protected virtual void RunCooldown()
		{
			_currentCooldown = Mathf.Max(0, _currentCooldown - Time.deltaTime);
		}

		protected void ResetCooldown()
		{
			// Trigger abilities fire from events rather than a timer, so they come off cooldown at
			// once; the stored cooldown of 1 keeps Dps and Mps dividing by one instead of
			// returning zero.
			if (AbilitySo.AbilityInfo.IsTrigger)
			{
				_currentCooldown = 0;
				_currentCooldownSet = 1;
				return;
			}
			var attackSpeed = 1f;
			// Without a Damage instance attack speed stays 1, so the cooldown then depends only on
			// base_cooldown and rarity.
			if(Damage != null) attackSpeed = (float)Damage.AttackSpeedStat.valueWithoutBase;
			// Cooldown is base_cooldown divided by the rarity factor and by attack speed, floored
			// at one second. Example: base 6, Rare (1.3), attack speed 2 gives 6 / 1.3 / 2 ≈ 2.31;
			// base 2 at Unique with speed 2 gives 0.5, which is raised to 1.
			_currentCooldown = _currentCooldownSet = math.max(1, AbilitySo.AbilityInfo.base_cooldown / CooldownRarityModifier() / attackSpeed);
		}
		
		/// <summary>
		/// Higher rarity shortens cooldown and lengthens range, speed and duration by the same
		/// factor; Common and any rarity not listed give 1.
		/// </summary>
		public float CooldownRarityModifier()
		{
			var cooldownRarity = 1f;
			if (AbilityItem == null) return cooldownRarity;
			switch (AbilityItem.rarity)
			{
				case Rarity.Magic:
					cooldownRarity = 1.1f;
					break;
				case Rarity.Rare:
					cooldownRarity = 1.3f;
					break;
				case Rarity.Epic:
					cooldownRarity = 1.5f;
					break;
				case Rarity.Legendary:
					cooldownRarity = 1.7f;
					break;
				case Rarity.Unique:
					cooldownRarity = 2f;
					break;
			}

			return cooldownRarity;
		}

		public virtual void DisableAbilities()
		{
			
		}

		private List<JsonStatValue> _modsAddedThisRun = new List<JsonStatValue>();
		
		public virtual void AddModStat(JsonStatValue jsonStatValue)
		{
			_modsAddedThisRun.Add(jsonStatValue);
			var found = false;
			foreach (var stat in AbilityStats)
			{
				// Only stats created by this method, marked "showModAsIs", are merged; stats built
				// from item mods with format "#" are never added to here, so a mod with the same
				// id as one of those gets its own entry.
				if (stat.format != "showModAsIs") continue;
				if (stat.id != jsonStatValue.jsonStatReferenceId) continue;
				stat.value += jsonStatValue.rolledValue;
				stat.displayId = stat.InfoMod(jsonStatValue);
				found = true;
			}

			if (found) return;
			var newStat = new AbilityStat
			{
				displayId = jsonStatValue.GetTooltipInfo(Rarity.Unknown),
				format = "showModAsIs",
				id = jsonStatValue.jsonStatReferenceId,
				value = jsonStatValue.rolledValue
			};
			AbilityStats.Add(newStat);
		}
		
		public virtual void Tick(AbilityManager abilityManager) {}

		public virtual void ForceTick(AbilityManager abilityManager) {}

		public float GetManaCost()
		{
			var manaCost = AbilitySo.AbilityInfo.mana_cost * ManaCostRarityModifier();
			var manaReduction = 1f;
			if (Damage != null) manaReduction = (float)Damage.ManaCostReductionStat.valueWithoutBase;
			var manaGain = 1f;
			
			// manaGain is fixed at 1, so the result is the rarity-scaled cost divided by the
			// reduction stat. Example: mana_cost 10 at Epic (4) with reduction 2 gives 10 * 4 / 2
			// = 20.
			return manaCost * manaGain / manaReduction;
		}

		/// <summary>
		/// Mana cost grows much faster with rarity than the cooldown factor: from 1.5x at Magic up
		/// to 25x at Unique, with 1 for Common and unlisted rarities.
		/// </summary>
		private float ManaCostRarityModifier()
		{
			var manaCost = 1f;
			if (AbilityItem == null) return manaCost;
			switch (AbilityItem.rarity)
			{
				case Rarity.Magic:
					manaCost = 1.5f;
					break;
				case Rarity.Rare:
					manaCost = 2f;
					break;
				case Rarity.Epic:
					manaCost = 4;
					break;
				case Rarity.Legendary:
					manaCost = 10;
					break;
				case Rarity.Unique:
					manaCost = 25;
					break;
			}

			return manaCost;
		}

		public virtual void UpdateDamage(UnitComponentManager unitSelf)
		{
			
		}

		public void AddAbilityItem(AbilityItem item)
		{
			// A null item is replaced by a Common placeholder with no mods, so rarity lookups and
			// the stat rebuilds can read AbilityItem without a null check. The existing stat list
			// is left as it is in this case.
			if (item == null)
			{
				AbilityItem =  new AbilityItem(AbilitySo, Rarity.Common, 1, new List<JsonStatValue>(), false);
				return;
			}

			AbilityItem = item;
			// The stat list is rebuilt from the item, dropping any mods added by AddModStat before
			// this.
			AbilityStats.Clear();
			foreach (var jsonStatValue in item.implicitMods)
			{
				if(jsonStatValue.jsonStatReferenceId != null)
					AbilityStats.Add(new AbilityStat()
					{
						displayId = jsonStatValue.GetTooltipInfo(item.rarity),
						format = "#",
						id = jsonStatValue.jsonStatReferenceId,
						value = jsonStatValue.rolledValue,
					});
			}
			
			foreach (var jsonStatValue in item.allStats)
			{
				if(jsonStatValue.jsonStatReferenceId != null)
					AbilityStats.Add(new AbilityStat()
					{
						displayId = jsonStatValue.GetTooltipInfo(item.rarity),
						format = "#",
						id = jsonStatValue.jsonStatReferenceId,
						value = jsonStatValue.rolledValue,
					});
			}
		}

		public void SetCooldown()
		{
			// A random start delay between 0.5 and 1 second keeps abilities that are set together
			// from all firing on the same frame. _currentCooldownSet is left unchanged, so Dps and
			// Mps are not affected.
			_currentCooldown = Random.Range(0.5f, 1f);
		}

		public float GetRange()
		{
			// Throws an InvalidCastException unless AbilitySo is a ProjectileAbilitySo.
			var projectileAbilitySo = (ProjectileAbilitySo)AbilitySo;
			return projectileAbilitySo.Range * CooldownRarityModifier();
		}

		public float GetSpeed()
		{
			var projectileAbilitySo = (ProjectileAbilitySo)AbilitySo;
			return projectileAbilitySo.Speed * CooldownRarityModifier();
		}
		
		private double _maxDuration;

		public double GetMaxTimeAlive()
		{
			// Duration is scaled by the skill effect duration stat and then by the rarity factor.
			// Example: duration 4, stat 1.5, Legendary (1.7) gives 10.2 seconds. This needs a
			// Damage instance.
			_maxDuration = AbilitySo.AbilityInfo.duration * DamageInstance.SkillEffectDurationStat.valueWithoutBase;
			_maxDuration *= CooldownRarityModifier();
			return _maxDuration;
		}

		/// <summary>
		/// Rebuilds the shown stats from this ability's item and support item, then adds the mods
		/// of the other abilities in the list that have no prefab, together with their support
		/// items. Stats with the same id are summed into a single entry.
		/// </summary>
		public void UpdateAllStats(List<Ability> abilities)
		{
			// Mods added through AddModStat are not part of this rebuild.
			AbilityStats.Clear();
			
			foreach (var jsonStatValue in AbilityItem.implicitMods)
			{
				if (jsonStatValue.jsonStatReferenceId != null)
					AbilityStats.Add(new AbilityStat()
					{
						displayId = jsonStatValue.GetTooltipInfoSimple(AbilityItem.rarity),
						format = "#",
						id = jsonStatValue.jsonStatReferenceId,
						value = jsonStatValue.rolledValue,
					});
			}

			foreach (var jsonStatValue in AbilityItem.allStats)
			{
				if (jsonStatValue.jsonStatReferenceId != null)
					AbilityStats.Add(new AbilityStat()
					{
						displayId = jsonStatValue.GetTooltipInfoSimple(AbilityItem.rarity),
						format = "#",
						id = jsonStatValue.jsonStatReferenceId,
						value = jsonStatValue.rolledValue,
					});
			}

			if (AbilitySupportItem != null)
			{
				foreach (var jsonStatValue in AbilitySupportItem.implicitMods)
				{
					if (jsonStatValue.jsonStatReferenceId != null)
					{
						var stat = AbilityStats.FirstOrDefault(x => x.id == jsonStatValue.jsonStatReferenceId);
						if (stat != null)
						{
							stat.value += jsonStatValue.rolledValue;
							// The tooltip text is rebuilt from the summed value truncated to an
							// int, so fractional totals show rounded toward zero.
							stat.displayId = jsonStatValue.GetTooltipInfoSimpleUpdate(AbilitySupportItem.rarity, (int)stat.value);
						}
						else
						{
							AbilityStats.Add(new AbilityStat()
							{
								displayId = jsonStatValue.GetTooltipInfoSimple(AbilitySupportItem.rarity),
								format = "#",
								id = jsonStatValue.jsonStatReferenceId,
								value = jsonStatValue.rolledValue,
							});
						}
					}
				}

				foreach (var jsonStatValue in AbilitySupportItem.allStats)
				{
					if (jsonStatValue.jsonStatReferenceId != null)
					{
						var stat = AbilityStats.FirstOrDefault(x => x.id == jsonStatValue.jsonStatReferenceId);
						if (stat != null)
						{
							stat.value += jsonStatValue.rolledValue;
							stat.displayId = jsonStatValue.GetTooltipInfoSimpleUpdate(AbilitySupportItem.rarity, (int) stat.value);
						}
						else
						{
							AbilityStats.Add(new AbilityStat()
							{
								displayId = jsonStatValue.GetTooltipInfoSimple(AbilitySupportItem.rarity),
								format = "#",
								id = jsonStatValue.jsonStatReferenceId,
								value = jsonStatValue.rolledValue,
							});
						}
					}
				}	
			}
			
			foreach (var ability in abilities)
			{
				// Skip the entry that shares this ability's item, which keeps the ability from
				// counting its own mods twice.
				if(ability.AbilityItem == AbilityItem) continue;
				// Only abilities without a prefab contribute, so abilities that spawn an action
				// never pass their mods on to others.
				if(ability.AbilitySo.AbilityPrefab != null) continue;
				// Every ability that passes these checks must have a non-null AbilityItem, or this
				// throws; AddAbilityItem(null) makes sure one is set.
				foreach (var jsonStatValue in ability.AbilityItem.implicitMods)
				{
					if (jsonStatValue.jsonStatReferenceId != null)
					{
						var stat = AbilityStats.FirstOrDefault(x => x.id == jsonStatValue.jsonStatReferenceId);
						if (stat != null)
						{
							stat.value += jsonStatValue.rolledValue;
							stat.displayId = jsonStatValue.GetTooltipInfoSimpleUpdate(ability.AbilityItem.rarity, (int)stat.value);
						}
						else
						{
							AbilityStats.Add(new AbilityStat()
							{
								displayId = jsonStatValue.GetTooltipInfoSimple(ability.AbilityItem.rarity),
								format = "#",
								id = jsonStatValue.jsonStatReferenceId,
								value = jsonStatValue.rolledValue,
							});
						}
					}
				}

				foreach (var jsonStatValue in ability.AbilityItem.allStats)
				{
					if (jsonStatValue.jsonStatReferenceId != null)
					{
						var stat = AbilityStats.FirstOrDefault(x => x.id == jsonStatValue.jsonStatReferenceId);
						if (stat != null)
						{
							stat.value += jsonStatValue.rolledValue;
							stat.displayId = jsonStatValue.GetTooltipInfoSimpleUpdate(ability.AbilityItem.rarity, (int) stat.value);
						}
						else
						{
							AbilityStats.Add(new AbilityStat()
							{
								displayId = jsonStatValue.GetTooltipInfoSimple(ability.AbilityItem.rarity),
								format = "#",
								id = jsonStatValue.jsonStatReferenceId,
								value = jsonStatValue.rolledValue,
							});
						}
					}
				}	
				
				//support ability
				if (ability.AbilitySupportItem != null)
				{
					foreach (var jsonStatValue in ability.AbilitySupportItem.implicitMods)
					{
						if (jsonStatValue.jsonStatReferenceId != null)
						{
							var stat = AbilityStats.FirstOrDefault(x => x.id == jsonStatValue.jsonStatReferenceId);
							if (stat != null)
							{
								stat.value += jsonStatValue.rolledValue;
								stat.displayId = jsonStatValue.GetTooltipInfoSimpleUpdate(ability.AbilitySupportItem.rarity, (int)stat.value);
							}
							else
							{
								AbilityStats.Add(new AbilityStat()
								{
									displayId = jsonStatValue.GetTooltipInfoSimple(ability.AbilitySupportItem.rarity),
									format = "#",
									id = jsonStatValue.jsonStatReferenceId,
									value = jsonStatValue.rolledValue,
								});
							}
						}
					}

					foreach (var jsonStatValue in ability.AbilitySupportItem.allStats)
					{
						if (jsonStatValue.jsonStatReferenceId != null)
						{
							var stat = AbilityStats.FirstOrDefault(x => x.id == jsonStatValue.jsonStatReferenceId);
							if (stat != null)
							{
								stat.value += jsonStatValue.rolledValue;
								stat.displayId = jsonStatValue.GetTooltipInfoSimpleUpdate(ability.AbilitySupportItem.rarity, (int)stat.value);
							}
							else
							{
								AbilityStats.Add(new AbilityStat()
								{
									displayId = jsonStatValue.GetTooltipInfoSimple(ability.AbilitySupportItem.rarity),
									format = "#",
									id = jsonStatValue.jsonStatReferenceId,
									value = jsonStatValue.rolledValue,
								});
							}
						}
					}	
				}
			}
		}
		
		/// <summary>
		/// Same as UpdateAllStats but leaves out other abilities' mods: only this item and its
		/// support item are counted.
		/// </summary>
		public void UpdateAllStatsSupport()
		{
			AbilityStats.Clear();

			foreach (var jsonStatValue in AbilityItem.implicitMods)
			{
				if (jsonStatValue.jsonStatReferenceId != null)
					AbilityStats.Add(new AbilityStat()
					{
						displayId = jsonStatValue.GetTooltipInfoSimple(AbilityItem.rarity),
						format = "#",
						id = jsonStatValue.jsonStatReferenceId,
						value = jsonStatValue.rolledValue,
					});
			}

			foreach (var jsonStatValue in AbilityItem.allStats)
			{
				if (jsonStatValue.jsonStatReferenceId != null)
					AbilityStats.Add(new AbilityStat()
					{
						displayId = jsonStatValue.GetTooltipInfoSimple(AbilityItem.rarity),
						format = "#",
						id = jsonStatValue.jsonStatReferenceId,
						value = jsonStatValue.rolledValue,
					});
			}

			if (AbilitySupportItem != null)
			{
				foreach (var jsonStatValue in AbilitySupportItem.implicitMods)
				{
					if (jsonStatValue.jsonStatReferenceId != null)
					{
						var stat = AbilityStats.FirstOrDefault(x => x.id == jsonStatValue.jsonStatReferenceId);
						if (stat != null)
						{
							stat.value += jsonStatValue.rolledValue;
							stat.displayId = jsonStatValue.GetTooltipInfoSimpleUpdate(AbilitySupportItem.rarity, (int)stat.value);
						}
						else
						{
							AbilityStats.Add(new AbilityStat()
							{
								displayId = jsonStatValue.GetTooltipInfoSimple(AbilitySupportItem.rarity),
								format = "#",
								id = jsonStatValue.jsonStatReferenceId,
								value = jsonStatValue.rolledValue,
							});
						}
					}
				}

				foreach (var jsonStatValue in AbilitySupportItem.allStats)
				{
					if (jsonStatValue.jsonStatReferenceId != null)
					{
						var stat = AbilityStats.FirstOrDefault(x => x.id == jsonStatValue.jsonStatReferenceId);
						if (stat != null)
						{
							stat.value += jsonStatValue.rolledValue;
							stat.displayId = jsonStatValue.GetTooltipInfoSimpleUpdate(AbilitySupportItem.rarity, (int) stat.value);
						}
						else
						{
							AbilityStats.Add(new AbilityStat()
							{
								displayId = jsonStatValue.GetTooltipInfoSimple(AbilitySupportItem.rarity),
								format = "#",
								id = jsonStatValue.jsonStatReferenceId,
								value = jsonStatValue.rolledValue,
							});
						}
					}
				}	
			}
		}

		public double GetCriticalStrikeChance()
		{
			if(Damage == null) return 0;
			return Damage.CritChance;
		}

		public void AddAbilitySupportItem(AbilityItem item)
		{
			if (item == null)
			{
				// A null item removes the support item instead of adding a placeholder, unlike
				// AddAbilityItem.
				AbilitySupportItem = null;
				return;
			}
				
			AbilitySupportItem = item;
		}
	}
}
