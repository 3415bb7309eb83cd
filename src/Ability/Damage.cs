using System;
using System.Linq;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Scriptable;
using _ValsaDex.Scripts.Stats;
using Unity.Mathematics;

namespace _ValsaDex.Scripts.Ability
{
    /// <summary>
    /// Holds one snapshot of a unit's damage for a single use, with or without an ability. The
    /// constructor and Update both read the stats and then run the same steps in the same order.
    /// The GetFinalValue methods then apply a target's defences to that snapshot, so one snapshot
    /// can be checked against several targets.
    /// </summary>
    public class Damage
    {
        public TempStat PhysicalStat;
        public TempStat FireStat;
        public TempStat LightningStat;
        public TempStat ColdStat;
        public TempStat ChaosStat;

        public TempStat BleedStat;
        public TempStat IgniteStat;
        public TempStat PoisonStat;

        public TempStat CriticalStrikeChanceStat;
        public TempStat CriticalStrikeMultiStat;

        public TempStat SkillEffectDurationStat;
        public TempStat AdditionalHitsStat;
        public TempStat AttackSpeedStat;
        public TempStat ManaCostReductionStat;
        public TempStat AreaEffectStat;

        public TempStat AdditionalProjStat;
        public TempStat ProjectileSpeedStat;
        public TempStat LifeGainOnHitStat;
        public TempStat ManaGainOnHitStat;
        public TempStat EnergyGainOnHitStat;
        public TempStat CullingStrikeStat;

        public TempStat BleedChanceStat;
        public TempStat PoisonChanceStat;
        public TempStat IgniteChanceStat;
        public TempStat ShockChanceStat;
        public TempStat FreezeChanceStat;
        public TempStat MaimChanceStat;
        public TempStat BlindChanceStat;
        public TempStat KnockbackChanceStat;

        public TempStat ReverseKnockbackStat;

        public DamageType Physical;
        public DamageType Fire;
        public DamageType Lightning;
        public DamageType Cold;
        public DamageType Chaos;

        public DamageType Bleed;
        public DamageType Ignite;
        public DamageType Poison;

        public int HitCount { get; private set; } = 1;

        public double CritMulti { get; private set; } = 1;

        public bool IsBoss;
        /// <summary>
        /// This stays 0 until Update is called. While it is 0, GetTimeMultiplier gives 1.4^0 = 1,
        /// so a newly built instance has no time scaling.
        /// </summary>
        private int _worldId = 0;
        public double CritChance = 0;

        public double igniteDuration = 2;
        public double bleedDuration = 2;
        public double poisonDuration = 2;
        public double chillDuration = 2;
        public double ColdAilmentMulti = 1;
        public double shockDuration = 2;
        public double shockAilmentMulti = 1;
        public double maimDuration = 2;
        public double blindDuration = 2;

        public double GameTime = 1;

        public UnitComponentManager Unit { get; private set; }

        public Ability Ability { get; private set; }

        bool IsProjectile { get; set; }

        bool IsNoCriticalStrike { get; set; }

        public bool AlwaysHit { get; private set; } = false;

        /// <summary>
        /// The stat keys must be present in StatsDict. Every key below is read on both paths.
        /// </summary>
        public Damage(UnitComponentManager unitSelf, ref Ability ability)
        {
            Unit = unitSelf;

            Ability = ability;

            // Iniialise all types of damages
            Physical = new DamageType();
            Fire = new DamageType();
            Lightning = new DamageType();
            Cold = new DamageType();
            Chaos = new DamageType();

            Bleed = new DamageType();
            Ignite = new DamageType();
            Poison = new DamageType();

            // With an ability, its modifiers are added to the unit's stats only while the
            // snapshots are taken. They are removed again afterwards, so the TempStats keep the
            // ability's values and the unit's live stats do not.
            if (Ability != null)
            {
                IsProjectile = Ability.AbilitySo.Tags.Contains("projectile");

                // Add ability stats modifier
                Unit.StatController.AddAbilityStats(Ability);

                PhysicalStat = Unit.StatController.StatsDict["Physical Damage"].GetTemptStat();

                FireStat = Unit.StatController.StatsDict["Fire Damage"].GetTemptStat();

                ColdStat = Unit.StatController.StatsDict["Cold Damage"].GetTemptStat();

                LightningStat = Unit.StatController.StatsDict["Lightning Damage"].GetTemptStat();

                ChaosStat = Unit.StatController.StatsDict["Chaos Damage"].GetTemptStat();

                BleedStat = Unit.StatController.StatsDict["Bleed Damage"].GetTemptStat();

                IgniteStat = Unit.StatController.StatsDict["Ignite Damage"].GetTemptStat();

                PoisonStat = Unit.StatController.StatsDict["Poison Damage"].GetTemptStat();

                CriticalStrikeChanceStat = Unit.StatController.StatsDict["Critical Strike Chance"].GetTemptStat();

                CriticalStrikeMultiStat = Unit.StatController.StatsDict["Critical Strike Multiplier"].GetTemptStat();

                SkillEffectDurationStat = Unit.StatController.StatsDict["Skill Effect Duration"].GetTemptStat();

                AdditionalHitsStat = Unit.StatController.StatsDict["Additional Hits"].GetTemptStat();

                AttackSpeedStat = Unit.StatController.StatsDict["Attack Speed"].GetTemptStat();

                ManaCostReductionStat = Unit.StatController.StatsDict["Mana Cost Reduction %"].GetTemptStat();

                AreaEffectStat = Unit.StatController.StatsDict["Area of Effect Increase %"].GetTemptStat();

                AdditionalProjStat = Unit.StatController.StatsDict["Additional Projectiles"].GetTemptStat();

                ProjectileSpeedStat = Unit.StatController.StatsDict["Projectile Speed"].GetTemptStat();

                LifeGainOnHitStat = Unit.StatController.StatsDict["Life Gain On Hit"].GetTemptStat();

                ManaGainOnHitStat = Unit.StatController.StatsDict["Mana Gain On Hit"].GetTemptStat();

                EnergyGainOnHitStat = Unit.StatController.StatsDict["Energy Shield Gain On Hit"].GetTemptStat();

                CullingStrikeStat = Unit.StatController.StatsDict["Culling Strike"].GetTemptStat();

                BleedChanceStat = Unit.StatController.StatsDict["Bleed Chance %"].GetTemptStat();

                PoisonChanceStat = Unit.StatController.StatsDict["Poison Chance %"].GetTemptStat();

                IgniteChanceStat = Unit.StatController.StatsDict["Ignite Chance %"].GetTemptStat();

                ShockChanceStat = Unit.StatController.StatsDict["Shock Chance %"].GetTemptStat();

                FreezeChanceStat = Unit.StatController.StatsDict["Freeze Chance %"].GetTemptStat();

                MaimChanceStat = Unit.StatController.StatsDict["Maim Chance %"].GetTemptStat();

                BlindChanceStat = Unit.StatController.StatsDict["Blind Chance %"].GetTemptStat();

                KnockbackChanceStat = Unit.StatController.StatsDict["Knockback Chance %"].GetTemptStat();

                ReverseKnockbackStat = Unit.StatController.StatsDict["Reverse Knockback"].GetTemptStat();

                // This must follow every GetTemptStat call above and must pair with the
                // AddAbilityStats call. If a read is moved below it, that stat loses the ability's
                // modifiers. If the call is dropped, the modifiers stay on the unit.
                Unit.StatController.RemoveAbilityStats(Ability);
            }
            else
            {
                PhysicalStat = Unit.StatController.StatsDict["Physical Damage"].GetTemptStat();

                FireStat = Unit.StatController.StatsDict["Fire Damage"].GetTemptStat();

                ColdStat = Unit.StatController.StatsDict["Cold Damage"].GetTemptStat();

                LightningStat = Unit.StatController.StatsDict["Lightning Damage"].GetTemptStat();

                ChaosStat = Unit.StatController.StatsDict["Chaos Damage"].GetTemptStat();

                BleedStat = Unit.StatController.StatsDict["Bleed Damage"].GetTemptStat();

                IgniteStat = Unit.StatController.StatsDict["Ignite Damage"].GetTemptStat();

                PoisonStat = Unit.StatController.StatsDict["Poison Damage"].GetTemptStat();

                CriticalStrikeChanceStat = Unit.StatController.StatsDict["Critical Strike Chance"].GetTemptStat();

                CriticalStrikeMultiStat = Unit.StatController.StatsDict["Critical Strike Multiplier"].GetTemptStat();

                SkillEffectDurationStat = Unit.StatController.StatsDict["Skill Effect Duration"].GetTemptStat();

                AdditionalHitsStat = Unit.StatController.StatsDict["Additional Hits"].GetTemptStat();

                AttackSpeedStat = Unit.StatController.StatsDict["Attack Speed"].GetTemptStat();

                ManaCostReductionStat = Unit.StatController.StatsDict["Mana Cost Reduction %"].GetTemptStat();

                AreaEffectStat = Unit.StatController.StatsDict["Area of Effect Increase %"].GetTemptStat();

                AdditionalProjStat = Unit.StatController.StatsDict["Additional Projectiles"].GetTemptStat();

                ProjectileSpeedStat = Unit.StatController.StatsDict["Projectile Speed"].GetTemptStat();

                LifeGainOnHitStat = Unit.StatController.StatsDict["Life Gain On Hit"].GetTemptStat();

                ManaGainOnHitStat = Unit.StatController.StatsDict["Mana Gain On Hit"].GetTemptStat();

                EnergyGainOnHitStat = Unit.StatController.StatsDict["Energy Shield Gain On Hit"].GetTemptStat();

                CullingStrikeStat = Unit.StatController.StatsDict["Culling Strike"].GetTemptStat();

                BleedChanceStat = Unit.StatController.StatsDict["Bleed Chance %"].GetTemptStat();

                PoisonChanceStat = Unit.StatController.StatsDict["Poison Chance %"].GetTemptStat();

                IgniteChanceStat = Unit.StatController.StatsDict["Ignite Chance %"].GetTemptStat();

                ShockChanceStat = Unit.StatController.StatsDict["Shock Chance %"].GetTemptStat();

                FreezeChanceStat = Unit.StatController.StatsDict["Freeze Chance %"].GetTemptStat();

                MaimChanceStat = Unit.StatController.StatsDict["Maim Chance %"].GetTemptStat();

                BlindChanceStat = Unit.StatController.StatsDict["Blind Chance %"].GetTemptStat();

                KnockbackChanceStat = Unit.StatController.StatsDict["Knockback Chance %"].GetTemptStat();

                ReverseKnockbackStat = Unit.StatController.StatsDict["Reverse Knockback"].GetTemptStat();
            }

            // The order matters. Damage values come first, then CritMulti is rolled. Ailment
            // durations and HitCount follow, and the debug check at the end reads finalValue,
            // which needs everything before it.
            CalculateInitialDamage();

            CalculateCriticalStrike();

            CalculateAilments();

            CalculateAbilityUniqueMechanics(unitSelf);

            // finalValue has no resistances or suppression applied, so this only flags a low raw
            // total. It does not change anything.
            if (finalValue < 1)
            {
                UnityEngine.Debug.Log("finalValue is < 1");
            }
        }

        /// <summary>
        /// Recomputes the snapshot so the instance can be reused. worldId feeds the time
        /// multiplier. It defaults to 1 here, while the constructor leaves it at 0.
        /// </summary>
        public void Update(UnitComponentManager unitSelf, ref Ability ability, int worldId = 1)
        {
            Unit = unitSelf;
            Ability = ability;

            _worldId = worldId;

            // Both values are reset before the steps run. Without the reset, CritMulti would
            // multiply again on each reuse, and HitCount would add the additional hits again each
            // time.
            CritMulti = 1;
            HitCount = 1;

            if (Ability != null)
            {
                IsProjectile = Ability.AbilitySo.Tags.Contains("projectile");

                // Add ability stats modifier
                Unit.StatController.AddAbilityStats(Ability);

                PhysicalStat = Unit.StatController.StatsDict["Physical Damage"].GetTemptStat();

                FireStat = Unit.StatController.StatsDict["Fire Damage"].GetTemptStat();

                ColdStat = Unit.StatController.StatsDict["Cold Damage"].GetTemptStat();

                LightningStat = Unit.StatController.StatsDict["Lightning Damage"].GetTemptStat();

                ChaosStat = Unit.StatController.StatsDict["Chaos Damage"].GetTemptStat();

                BleedStat = Unit.StatController.StatsDict["Bleed Damage"].GetTemptStat();

                IgniteStat = Unit.StatController.StatsDict["Ignite Damage"].GetTemptStat();

                PoisonStat = Unit.StatController.StatsDict["Poison Damage"].GetTemptStat();

                CriticalStrikeChanceStat = Unit.StatController.StatsDict["Critical Strike Chance"].GetTemptStat();

                CriticalStrikeMultiStat = Unit.StatController.StatsDict["Critical Strike Multiplier"].GetTemptStat();

                SkillEffectDurationStat = Unit.StatController.StatsDict["Skill Effect Duration"].GetTemptStat();

                AdditionalHitsStat = Unit.StatController.StatsDict["Additional Hits"].GetTemptStat();

                AttackSpeedStat = Unit.StatController.StatsDict["Attack Speed"].GetTemptStat();

                ManaCostReductionStat = Unit.StatController.StatsDict["Mana Cost Reduction %"].GetTemptStat();

                AreaEffectStat = Unit.StatController.StatsDict["Area of Effect Increase %"].GetTemptStat();

                AdditionalProjStat = Unit.StatController.StatsDict["Additional Projectiles"].GetTemptStat();

                ProjectileSpeedStat = Unit.StatController.StatsDict["Projectile Speed"].GetTemptStat();

                LifeGainOnHitStat = Unit.StatController.StatsDict["Life Gain On Hit"].GetTemptStat();

                ManaGainOnHitStat = Unit.StatController.StatsDict["Mana Gain On Hit"].GetTemptStat();

                EnergyGainOnHitStat = Unit.StatController.StatsDict["Energy Shield Gain On Hit"].GetTemptStat();

                CullingStrikeStat = Unit.StatController.StatsDict["Culling Strike"].GetTemptStat();

                BleedChanceStat = Unit.StatController.StatsDict["Bleed Chance %"].GetTemptStat();

                PoisonChanceStat = Unit.StatController.StatsDict["Poison Chance %"].GetTemptStat();

                IgniteChanceStat = Unit.StatController.StatsDict["Ignite Chance %"].GetTemptStat();

                ShockChanceStat = Unit.StatController.StatsDict["Shock Chance %"].GetTemptStat();

                FreezeChanceStat = Unit.StatController.StatsDict["Freeze Chance %"].GetTemptStat();

                MaimChanceStat = Unit.StatController.StatsDict["Maim Chance %"].GetTemptStat();

                BlindChanceStat = Unit.StatController.StatsDict["Blind Chance %"].GetTemptStat();

                KnockbackChanceStat = Unit.StatController.StatsDict["Knockback Chance %"].GetTemptStat();

                ReverseKnockbackStat = Unit.StatController.StatsDict["Reverse Knockback"].GetTemptStat();

                Unit.StatController.RemoveAbilityStats(Ability);
            }
            else
            {
                PhysicalStat = Unit.StatController.StatsDict["Physical Damage"].GetTemptStat();

                FireStat = Unit.StatController.StatsDict["Fire Damage"].GetTemptStat();

                ColdStat = Unit.StatController.StatsDict["Cold Damage"].GetTemptStat();

                LightningStat = Unit.StatController.StatsDict["Lightning Damage"].GetTemptStat();

                ChaosStat = Unit.StatController.StatsDict["Chaos Damage"].GetTemptStat();

                BleedStat = Unit.StatController.StatsDict["Bleed Damage"].GetTemptStat();

                IgniteStat = Unit.StatController.StatsDict["Ignite Damage"].GetTemptStat();

                PoisonStat = Unit.StatController.StatsDict["Poison Damage"].GetTemptStat();

                CriticalStrikeChanceStat = Unit.StatController.StatsDict["Critical Strike Chance"].GetTemptStat();

                CriticalStrikeMultiStat = Unit.StatController.StatsDict["Critical Strike Multiplier"].GetTemptStat();

                SkillEffectDurationStat = Unit.StatController.StatsDict["Skill Effect Duration"].GetTemptStat();

                AdditionalHitsStat = Unit.StatController.StatsDict["Additional Hits"].GetTemptStat();

                AttackSpeedStat = Unit.StatController.StatsDict["Attack Speed"].GetTemptStat();

                ManaCostReductionStat = Unit.StatController.StatsDict["Mana Cost Reduction %"].GetTemptStat();

                AreaEffectStat = Unit.StatController.StatsDict["Area of Effect Increase %"].GetTemptStat();

                AdditionalProjStat = Unit.StatController.StatsDict["Additional Projectiles"].GetTemptStat();

                ProjectileSpeedStat = Unit.StatController.StatsDict["Projectile Speed"].GetTemptStat();

                LifeGainOnHitStat = Unit.StatController.StatsDict["Life Gain On Hit"].GetTemptStat();

                ManaGainOnHitStat = Unit.StatController.StatsDict["Mana Gain On Hit"].GetTemptStat();

                EnergyGainOnHitStat = Unit.StatController.StatsDict["Energy Shield Gain On Hit"].GetTemptStat();

                CullingStrikeStat = Unit.StatController.StatsDict["Culling Strike"].GetTemptStat();

                BleedChanceStat = Unit.StatController.StatsDict["Bleed Chance %"].GetTemptStat();

                PoisonChanceStat = Unit.StatController.StatsDict["Poison Chance %"].GetTemptStat();

                IgniteChanceStat = Unit.StatController.StatsDict["Ignite Chance %"].GetTemptStat();

                ShockChanceStat = Unit.StatController.StatsDict["Shock Chance %"].GetTemptStat();

                FreezeChanceStat = Unit.StatController.StatsDict["Freeze Chance %"].GetTemptStat();

                MaimChanceStat = Unit.StatController.StatsDict["Maim Chance %"].GetTemptStat();

                BlindChanceStat = Unit.StatController.StatsDict["Blind Chance %"].GetTemptStat();

                KnockbackChanceStat = Unit.StatController.StatsDict["Knockback Chance %"].GetTemptStat();

                ReverseKnockbackStat = Unit.StatController.StatsDict["Reverse Knockback"].GetTemptStat();
            }

            CalculateInitialDamage();

            CalculateCriticalStrike();

            CalculateAilments();

            CalculateAbilityUniqueMechanics(unitSelf);

            if (finalValue < 1)
            {
                UnityEngine.Debug.Log("finalValue is < 1");
            }
        }

        /// <summary>
        /// Splits each stat into a flat part (valueWithoutMulti) and a multiplier part
        /// (valueWithoutBase). The split lets rarity scaling and ailments work on each part
        /// separately.
        /// </summary>
        void CalculateInitialDamage()
        {
            Physical.baseValue = PhysicalStat.valueWithoutMulti;
            Physical.multiValue = PhysicalStat.valueWithoutBase;

            Lightning.baseValue = LightningStat.valueWithoutMulti;
            Lightning.multiValue = LightningStat.valueWithoutBase;

            Fire.baseValue = FireStat.valueWithoutMulti;
            Fire.multiValue = FireStat.valueWithoutBase;

            Cold.baseValue = ColdStat.valueWithoutMulti;
            Cold.multiValue = ColdStat.valueWithoutBase;

            Chaos.baseValue = ChaosStat.valueWithoutMulti;
            Chaos.multiValue = ChaosStat.valueWithoutBase;

            Bleed.baseValue = BleedStat.valueWithoutMulti;
            Bleed.multiValue = BleedStat.valueWithoutBase;

            Ignite.baseValue = IgniteStat.valueWithoutMulti;
            Ignite.multiValue = IgniteStat.valueWithoutBase;

            Poison.baseValue = PoisonStat.valueWithoutMulti;
            Poison.multiValue = PoisonStat.valueWithoutBase;

            // Rarity scaling applies only to the element the ability is set to, and to that
            // element's paired ailment. Physical pairs with Bleed, Fire with Ignite and Chaos with
            // Poison. Cold and Lightning have no ailment here, and any other element type is left
            // unscaled. Both parts are multiplied, so with a modifier of 1.2 the product of base
            // and multi grows by 1.44.
            if (Ability != null && Ability.AbilitySo != null)
            {
                var abilityRarityModifier = Ability.CooldownRarityModifier();

                switch (Ability.AbilitySo.AbilityInfo.elementType)
                {
                    case EnemyType.Physical:
                        Physical.baseValue *= abilityRarityModifier;
                        Physical.multiValue *= abilityRarityModifier;

                        Bleed.baseValue *= abilityRarityModifier;
                        Bleed.multiValue *= abilityRarityModifier;
                        break;
                    case EnemyType.Fire:
                        Fire.baseValue *= abilityRarityModifier;
                        Fire.multiValue *= abilityRarityModifier;

                        Ignite.baseValue *= abilityRarityModifier;
                        Ignite.multiValue *= abilityRarityModifier;
                        break;
                    case EnemyType.Cold:
                        Cold.baseValue *= abilityRarityModifier;
                        Cold.multiValue *= abilityRarityModifier;
                        break;
                    case EnemyType.Lightning:
                        Lightning.baseValue *= abilityRarityModifier;
                        Lightning.multiValue *= abilityRarityModifier;
                        break;
                    case EnemyType.Chaos:
                        Chaos.baseValue *= abilityRarityModifier;
                        Chaos.multiValue *= abilityRarityModifier;

                        Poison.baseValue *= abilityRarityModifier;
                        Poison.multiValue *= abilityRarityModifier;
                        break;
                }
            }
        }

        /// <summary>
        /// Rolls the crit once per snapshot. Every hit made from this snapshot then shares the
        /// result. When IsNoCriticalStrike is set, CritMulti keeps its current value, which is 1
        /// after a reset.
        /// </summary>
        void CalculateCriticalStrike()
        {
            // if Nocritical strike is on, return
            if (IsNoCriticalStrike) return;

            // Chance is the flat part times the multiplier part, capped at 90. For example, 20 ×
            // 1.5 = 30, so a 30% crit chance. A product of 120 is capped to 90.
            CritChance = 0;
            CritChance += CriticalStrikeChanceStat.valueWithoutMulti;
            CritChance *= CriticalStrikeChanceStat.valueWithoutBase;
            CritChance = math.min(90.0, CritChance);

            // The roll covers 0 to 100, so the chance is compared as a percentage. A chance of 90
            // crits whenever the roll is at or below 90.
            var maxValue = UnityEngine.Random.Range(0.0f, 100.0f);
            if (CritChance >= maxValue)
            {
                // The multiplier stat is a percentage. A value of 150 gives CritMulti 1.5. A stat
                // of 100 or less does not raise CritMulti above 1, so CheckCriticalTrigger would
                // not fire.
                CritMulti *= CriticalStrikeMultiStat.value * 0.01f;
            }
        }

        /// <summary>
        /// A crit is detected only by CritMulti being above 1. Call this after the crit roll, or it
        /// never fires.
        /// </summary>
        public void CheckCriticalTrigger()
        {
            if (CritMulti > 1.0f)
            {
                Unit.AbilityManager.CriticalTrigger();
            }
        }

        /// <summary>
        /// Durations use only the multiplier part of Skill Effect Duration, with a base of 2. For
        /// example, a multiplier of 1.5 gives 3 for every ailment. The flat part of the stat is
        /// ignored.
        /// </summary>
        void CalculateAilments()
        {
            var skillDuration = SkillEffectDurationStat.valueWithoutBase;

            bleedDuration = 2 * skillDuration;
            poisonDuration = 2 * skillDuration;
            igniteDuration = 2 * skillDuration;
            chillDuration = 2 * skillDuration;
            shockDuration = 2 * skillDuration;
            maimDuration = 2 * skillDuration;
            blindDuration = 2 * skillDuration;
        }

        /// <summary>
        /// Calculate special unique properties/mechanics
        /// </summary>
        void CalculateAbilityUniqueMechanics(UnitComponentManager unit)
        {
            // Only abilities tagged "area" gain extra hits. Without an ability, HitCount stays 1.
            if (Ability != null)
            {
                // Additional hits
                if (Ability.AbilitySo.Tags.Contains("area"))
                {
                    if (AdditionalHitsStat.value > 0)
                    {
                        // The stat value is cut down to a whole number, so 2.7 adds 2 hits. A
                        // value of 0 or less adds none.
                        HitCount += (int)AdditionalHitsStat.value;
                    }
                }
            }
        }

        /// <summary>
        /// The target unit is passed in for its resistances, immunities and suppression. Crit, time
        /// scaling and DamageScale come from the attacking unit held in Unit.
        /// </summary>
        public double GetFinalValue(UnitComponentManager unitSelf)
        {
            // Each resistance becomes a damage factor and is capped at 95%. For example, 60
            // resistance gives a factor of 0.4, and 150 is capped to 0.95, giving 0.05. Negative
            // resistance gives a factor above 1.
            var physResistance = 1.0 - Math.Min(0.95f, unitSelf.StatController.StatsDict["Physical Resistance"].value / 100);
            var fireResistance = 1.0 - Math.Min(0.95f, unitSelf.StatController.StatsDict["Fire Resistance"].value / 100);
            var coldResistance = 1.0 - Math.Min(0.95f, unitSelf.StatController.StatsDict["Cold Resistance"].value / 100);
            var lightningResistance = 1.0 - Math.Min(0.95f, unitSelf.StatController.StatsDict["Lightning Resistance"].value / 100);
            var chaosResistance = 1.0 - Math.Min(0.95f, unitSelf.StatController.StatsDict["Chaos Resistance"].value / 100);

            // Immunity sets the factor to 0, so that element adds nothing whatever its resistance.
            if (unitSelf.ImmuneToPhysicalBleed) physResistance = 0;
            if (unitSelf.ImmuneToFireIgnite) fireResistance = 0;
            if (unitSelf.ImmuneToColdChillFreeze) coldResistance = 0;
            if (unitSelf.ImmuneToLightningShock) lightningResistance = 0;
            if (unitSelf.ImmuneToChaosPoison) chaosResistance = 0;

            var shouldHalfDamage = 1.0f;
            // Suppress Damage % is rolled on every call. For example, 30 suppression halves the
            // damage when the roll is at or below 0.3. At 100 or more the damage is always halved.
            var batRoll = unitSelf.StatController.StatsDict["Suppress Damage %"].value * 0.01f;
            var randomRoll = UnityEngine.Random.Range(0.0f, 1.0f);
            if (batRoll >= randomRoll)
            {
                shouldHalfDamage *= 0.5f;
            }

            var total = (Physical.finalValue * physResistance +
                         Fire.finalValue * fireResistance +
                         Lightning.finalValue * lightningResistance +
                         Cold.finalValue * coldResistance +
                         Chaos.finalValue * chaosResistance) *
                        CritMulti * shouldHalfDamage *
                        GetTimeMultiplier() * Unit.DamageScale();

            // Any positive total below 1 is raised to 1, so a hit that lands always does at least
            // 1 damage. A total of 0 or less is returned unchanged.
            if (total > 0 && total < 1)
            {
                total = 1;
            }

            return total;
        }

        /// <summary>
        /// Same calculation as GetFinalValue, but chaos is left out. It pairs with
        /// GetFinalValueChaosOnly, which rolls suppression on its own, so one target can be
        /// suppressed for one part and not the other.
        /// </summary>
        public double GetFinalValueNonChaos(UnitComponentManager unitSelf)
        {
            var physResistance = 1.0 - Math.Min(0.95f, unitSelf.StatController.StatsDict["Physical Resistance"].value / 100);
            var fireResistance = 1.0 - Math.Min(0.95f, unitSelf.StatController.StatsDict["Fire Resistance"].value / 100);
            var coldResistance = 1.0 - Math.Min(0.95f, unitSelf.StatController.StatsDict["Cold Resistance"].value / 100);
            var lightningResistance = 1.0 - Math.Min(0.95f, unitSelf.StatController.StatsDict["Lightning Resistance"].value / 100);

            if (unitSelf.ImmuneToPhysicalBleed) physResistance = 0;
            if (unitSelf.ImmuneToFireIgnite) fireResistance = 0;
            if (unitSelf.ImmuneToColdChillFreeze) coldResistance = 0;
            if (unitSelf.ImmuneToLightningShock) lightningResistance = 0;

            var shouldHalfDamage = 1.0f;
            var batRoll = unitSelf.StatController.StatsDict["Suppress Damage %"].value * 0.01f;
            var randomRoll = UnityEngine.Random.Range(0.0f, 1.0f);
            if (batRoll >= randomRoll)
            {
                shouldHalfDamage *= 0.5f;
            }

            var total = (Physical.finalValue * physResistance +
                         Fire.finalValue * fireResistance +
                         Lightning.finalValue * lightningResistance +
                         Cold.finalValue * coldResistance) *
                        CritMulti * shouldHalfDamage *
                        GetTimeMultiplier() * Unit.DamageScale();

            if (total > 0 && total < 1)
            {
                total = 1;
            }

            return total;
        }

        /// <summary>
        /// Chaos part only. It has its own suppression roll and its own minimum of 1.
        /// </summary>
        public double GetFinalValueChaosOnly(UnitComponentManager unitSelf)
        {
            var chaosResistance = 1.0 - Math.Min(0.95f, unitSelf.StatController.StatsDict["Chaos Resistance"].value / 100);
            if (unitSelf.ImmuneToChaosPoison) chaosResistance = 0;

            var shouldHalfDamage = 1.0f;
            var batRoll = unitSelf.StatController.StatsDict["Suppress Damage %"].value * 0.01f;
            var randomRoll = UnityEngine.Random.Range(0.0f, 1.0f);
            if (batRoll >= randomRoll)
            {
                shouldHalfDamage *= 0.5f;
            }

            var total = (Chaos.finalValue * chaosResistance) *
                        CritMulti * shouldHalfDamage *
                        GetTimeMultiplier() * Unit.DamageScale();

            if (total > 0 && total < 1)
            {
                total = 1;
            }

            return total;
        }

        /// <summary>
        /// Raw total with crit and time scaling only. No resistances, suppression or DamageScale
        /// are applied, so it is higher than or equal to what GetFinalValue returns for a target
        /// with positive resistances.
        /// </summary>
        public double finalValue => (Physical.finalValue +
                                     Fire.finalValue +
                                     Lightning.finalValue +
                                     Cold.finalValue +
                                     Chaos.finalValue) * CritMulti * GetTimeMultiplier();

        /// <summary>
        /// Display value without crit or time scaling, so it does not change between rolls.
        /// </summary>
        public double finalValueDisplay => Physical.finalValueDisplay +
                                           Fire.finalValueDisplay +
                                           Lightning.finalValueDisplay +
                                           Cold.finalValueDisplay +
                                           Chaos.finalValueDisplay;

        /// <summary>
        /// Damage grows by 1.4 per step of GameTime × world id / divisor. Bosses use half the
        /// divisor, so they scale twice as fast. For example, GameTime 100 in world 2 gives 1.4^2 =
        /// 1.96, and a boss gets 1.4^4 ≈ 3.84. The exponent is capped at 125 to keep the power
        /// bounded.
        /// </summary>
        double GetTimeMultiplier()
        {
            int divisor = IsBoss ? 50 : 100;

            var input = Math.Min(125, GameTime * _worldId / divisor);
            var result = Math.Pow(1.4f, input);

            return result;
        }

        /// <summary>
        /// Ailment damage gets time scaling but no crit, resistance or suppression.
        /// </summary>
        public double ignite => Ignite.finalValue * GetTimeMultiplier();

        public double bleed => Bleed.finalValue * GetTimeMultiplier();

        public double poison => Poison.finalValue * GetTimeMultiplier();

        public double chillFreeze => Cold.baseWithoutMulti * CritMulti;

        public double shock => Lightning.baseWithoutMulti * CritMulti;
    }
}
