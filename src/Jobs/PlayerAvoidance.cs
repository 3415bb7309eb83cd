using _ValsaDex.Scripts.Managers;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;

namespace _ValsaDex.Scripts.Jobs
{
    /// <summary>
    /// Moves each agent along its velocity for one frame, but never past its destination.
    /// </summary>
    [BurstCompile]
    public struct TransformJob : IJobParallelFor
    {
        [ReadOnly] public NativeArray<AgentData> Agents;
        [ReadOnly] public NativeArray<float3> Impulses;
        public NativeArray<float3> Destinations;
        public NativeArray<float3> Velocities;
        public NativeArray<float3> Positions;

        public float DeltaTime;

        public void Execute(int i)
        {
            var agent = Agents[i];
            var position = Positions[i];

            var velocity = Velocities[i];
            var destination = Destinations[i];

            // Writes back the value it just read, so the velocity is unchanged.
            Velocities[i] = velocity;

            // A zero velocity leaves the position as it is.
            if (math.lengthsq(velocity) == 0) return;

            var initPosition = velocity * DeltaTime;

            // Keep from exceeding distance
            var distance = math.distance(destination, position);
            initPosition = ForceLength(initPosition, distance);

            Positions[i] += initPosition;
        }

        /// <summary>
        /// Scales value down to the given length if it is longer and keeps its direction. For
        /// example, (6,0,8) with a limit of 5 becomes (3,0,4).
        /// </summary>
        private float3 ForceLength(float3 value, float length)
        {
            var length2 = math.length(value);
            if (length2 > length) return value / length2 * length;
            return value;
        }
    }

    /// <summary>
    /// Each parallel index is one player. It writes that player's outputs and also writes per-enemy
    /// arrays indexed by enemy, so several players can write the same enemy slot. That is why the
    /// parallel-for restriction is disabled.
    /// </summary>
    [BurstCompile]
    public struct UnitAvoidanceJob : IJobParallelFor
    {
        // Player
        [ReadOnly] public NativeArray<AgentData> PlayersData;
        [ReadOnly] public NativeArray<float3> PlayerPositions;
        [NativeDisableParallelForRestriction][WriteOnly]public NativeArray<float3> PlayerAvoidancePositions;
        [NativeDisableParallelForRestriction][WriteOnly]public NativeArray<float3> PlayerLookingDirections;
        [NativeDisableParallelForRestriction][WriteOnly]public NativeArray<float3> PlayerClosestPositions;
        [NativeDisableParallelForRestriction][WriteOnly]public NativeArray<int> PlayerClosestIndexes;
        [NativeDisableParallelForRestriction][WriteOnly]public NativeArray<float3> PlayerRandomPositions;
        [NativeDisableParallelForRestriction][WriteOnly]public NativeArray<int> PlayerRandomIndexes;
        
        // Enemies
        [ReadOnly] public NativeArray<AgentData> EnemiesData;
        [ReadOnly] public NativeArray<float3> EnemyPositions;
        [NativeDisableParallelForRestriction][WriteOnly]public NativeArray<float3> EnemyAvoidancePositions;
        [NativeDisableParallelForRestriction][WriteOnly]public NativeArray<float3> EnemyLookingDirections;
        [NativeDisableParallelForRestriction][WriteOnly]public NativeArray<float3> EnemyClosestPosition;
        [ReadOnly] public bool BossAlive;
        [ReadOnly] public float3 BossPosition;
        [ReadOnly] public int RandomPlayer;
        
        // Request
        [NativeDisableParallelForRestriction] public NativeArray<bool> CanDealDamageToPlayer;
        [NativeDisableParallelForRestriction] public NativeArray<int> CanDealDamageToPlayerIndex;
        
        // Info
        [NativeDisableParallelForRestriction] public NativeArray<int> ClosestPlayerIndex;
        
        public void Execute(int index)
        {
            // Skipped players keep whatever their output arrays held before.
            if (PlayersData[index].Skip) return;
            
            var data = PlayersData[index];
            var position = PlayerPositions[index] + data.UnitCenter;

            var avoid = new float3(0, 0, 0);

            var closestPosition = position;
            var randomPosition = position;

            var closestDistance = 100000f;
            var playerChaseDistance = 30;

            var enemyIndex = 0;
            var playerIndex = 0;

            var playerAlreadyAggered = false;
            var playerIsGettingAggered = false;

            var closestPlayerPosition = position;
            var closestPlayerIndex = 0;

            // Find other players
            for (var i = 0; i < PlayersData.Length; i++)
            {
                if (PlayersData[i].Skip || i == index) continue;
                // A position of exactly zero is treated as an unplaced unit and ignored, here and
                // in the enemy loops.
                if (math.lengthsq(PlayerPositions[i]) == 0) continue;

                var enemyData = PlayersData[i];
                var enemyPosition = PlayerPositions[i] + enemyData.UnitCenter;

                var direction = position - enemyPosition;
                var directionReversed = enemyPosition - position;
                var sqMagnitude = math.distancesq(position, enemyPosition);

                // Pushes away from any other player inside this player's radius. AiType 4 also
                // pulls toward every other player farther than 1 unit (squared), weighted by 5.
                if (sqMagnitude < data.RadiusSq)
                    avoid += math.normalizesafe(direction);

                if (!(sqMagnitude > 1f)) continue;
                if (data.AiType != 4) continue;
                avoid += math.normalizesafe(directionReversed) * 5f;
            }

            // Find closest enemy
            for (var i = 0; i < EnemiesData.Length; i++)
            {
                if (EnemiesData[i].Skip || EnemiesData[i].Dead) continue;
                if (math.lengthsq(EnemyPositions[i]) == 0) continue;

                var enemyData = EnemiesData[i];
                var enemyPosition = EnemyPositions[i] + EnemiesData[i].UnitCenter;

                var avoidEnemies = new float3(0, 0, 0);
                var avoidPlayers = new float3(0, 0, 0);

                var closestEnemyDistance = 100000f;
                // Finds the player nearest this enemy. For a boss or event boss, when RandomPlayer
                // is 1, it stops at the first player that improves the distance, not the nearest
                // one.
                for (var j = 0; j < PlayersData.Length; j++)
                {
                    if (PlayersData[j].Skip) continue;

                    var enemyEnemyPosition = PlayerPositions[j] + PlayersData[j].UnitCenter;
                    var enemyDistance = math.distancesq(enemyEnemyPosition, enemyPosition);
                    if (!(enemyDistance < closestEnemyDistance)) continue;

                    closestEnemyDistance = enemyDistance;
                    avoidPlayers = enemyEnemyPosition;
                    ClosestPlayerIndex[i] = j;
                    
                    if (!(enemyData.IsBoss || enemyData.IsEventBoss) || RandomPlayer != 1) continue;
                    break;
                }

                var direction = position - enemyPosition;
                var sqMagnitude = math.distancesq(position, enemyPosition);

                // Closest
                if (sqMagnitude < closestDistance)
                {
                    closestDistance = sqMagnitude;
                    closestPosition = enemyPosition;

                    enemyIndex = i;
                }

                // Random
                if (sqMagnitude < playerChaseDistance)
                {
                    randomPosition = enemyPosition;
                    playerIndex = i;
                }

                // Get AgentData to check if enemy can attack player
                var requiredDistance = enemyData.AttackRadiusSq;
                // Bosses get three times the squared attack reach, about 1.7 times the linear
                // reach.
                if (enemyData.IsBoss || enemyData.IsEventBoss) requiredDistance *= 3;

                if (sqMagnitude <= requiredDistance + data.RadiusSq)
                {
                    CanDealDamageToPlayer[i] = true;
                    CanDealDamageToPlayerIndex[i] = index;

                    playerIsGettingAggered = true;
                    playerAlreadyAggered = true;
                }

                // Enemy can find and attack me
                var playerMovFactor = 12;
                // Once any enemy is in attack range, the flee radius factor jumps from 12 to 200
                // for the enemies checked after it, so the order of enemies affects the result.
                if (playerAlreadyAggered) playerMovFactor = 200;

                if (sqMagnitude < data.RadiusSq * playerMovFactor + enemyData.RadiusSq * 2 &&
                    data.AiType != 2)
                {
                    avoid += math.normalizesafe(direction);
                    playerIsGettingAggered = true;
                }

                // If is boss skip sorround
                if (enemyData.IsBoss || enemyData.IsEventBoss)
                {
                    // Bosses steer straight at their nearest player, and their position becomes
                    // this player's "closest player" target, which is used below when a boss is
                    // alive.
                    EnemyAvoidancePositions[i] = math.normalizesafe(avoidPlayers - enemyPosition, 0);
                    EnemyLookingDirections[i] = avoidPlayers - enemyPosition;
                    EnemyClosestPosition[i] = avoidPlayers;
                    closestPlayerPosition = enemyPosition;
                    closestPlayerIndex = i;
                    continue;
                }

                for (var j = 0; j < EnemiesData.Length; j++)
                {
                    if (EnemiesData[j].Skip) continue;
                    if (EnemiesData[j].Dead) continue;
                    if (i == j) continue;
                    if (math.lengthsq(EnemyPositions[j]) == 0) continue;

                    var enemyEnemyData = EnemiesData[j];
                    var enemyEnemyPosition = EnemyPositions[j] + EnemiesData[j].UnitCenter;

                    var directionEnemy = enemyPosition - enemyEnemyPosition;
                    var sqMagnitudeEnemy = math.distancesq(enemyPosition, enemyEnemyPosition);

                    // Only neighbours inside twice the combined squared radii count, and the push
                    // is weighted by 1 over the squared distance, so closer neighbours push much
                    // harder.
                    if (!(sqMagnitudeEnemy <
                          enemyData.RadiusSq * 2 + enemyEnemyData.RadiusSq * 2)) continue;

                    var directionToPlayer = math.normalizesafe(avoidPlayers - enemyPosition);
                    var directionToEnemy = math.normalizesafe(directionEnemy);
                    var dot = math.dot(directionToPlayer, directionToEnemy);

                    // Do not avoid if enemy is behind player
                    if (!(dot > 0)) continue;

                    avoidEnemies += math.normalizesafe(directionEnemy) * (1 / sqMagnitudeEnemy);
                }

                var normalizeEnemy = math.normalizesafe(avoidPlayers + avoidEnemies - enemyPosition, 0);
                EnemyAvoidancePositions[i] = normalizeEnemy;
                EnemyLookingDirections[i] = avoidPlayers - enemyPosition;
                EnemyClosestPosition[i] = avoidPlayers;
            }

            // A player that is not threatened and is not AiType 3 is drawn toward the boss if one
            // is alive, or else toward the nearest enemy.
            if (!playerIsGettingAggered && data.AiType != 3)
            {
                if (BossAlive)
                {
                    var enemyAvoidPositionBoss = math.normalizesafe(BossPosition - position, 0);
                    avoid += enemyAvoidPositionBoss;
                    PlayerLookingDirections[index] = BossPosition - position;
                }
                else
                {
                    // Calculate enemy avoid position for enemy
                    var enemyAvoidPosition = math.normalizesafe(closestPosition - position, 0);
                    avoid += enemyAvoidPosition;
                    PlayerLookingDirections[index] = closestPosition - position;
                }
            }
            else
            {
                PlayerLookingDirections[index] = closestPosition - position;
            }

            var normalized = math.normalizesafe(avoid, 0);
            PlayerAvoidancePositions[index] = normalized;

            if (BossAlive)
            {
                // If close to boss fight boss
                var distanceSq = math.distancesq(position, closestPlayerPosition);
                // Within a squared distance of 8 (about 2.8 units) of the last boss seen, the boss
                // is reported as this player's closest target instead of the nearest enemy.
                if (distanceSq <= 8)
                {
                    PlayerClosestPositions[index] = closestPlayerPosition;
                    PlayerClosestIndexes[index] = closestPlayerIndex;

                    PlayerRandomPositions[index] = randomPosition;
                    PlayerRandomIndexes[index] = playerIndex;
                    return;
                }
            }
            
            // Position requests
            PlayerClosestPositions[index] = closestPosition;
            PlayerClosestIndexes[index] = enemyIndex;

            PlayerRandomPositions[index] = randomPosition;
            PlayerRandomIndexes[index] = playerIndex;
        }
    }
    
    [BurstCompile]
    public struct CalculateDestinationJob : IJobParallelFor
    {
        [ReadOnly] public NativeArray<float3> SelfPositions;
        [ReadOnly] public NativeArray<float3> OpposingPositions;
        [ReadOnly] public NativeArray<AgentData> OpposingAgents;
        [WriteOnly] public NativeArray<float3> Destinations;

        /// <summary>
        /// If there are no opposing positions, or all of them are 100000 or more away (squared),
        /// the destination stays at the origin. OpposingAgents is not read.
        /// </summary>
        public void Execute(int i)
        {
            var selfPosition = SelfPositions[i];
            var destination = new float3(0, 0, 0);

            var closestDistance = 100000f;
            for (var j = 0; j < OpposingPositions.Length; j++)
            {
                var position = OpposingPositions[j];
                var sqDistance = math.distancesq(selfPosition, position);
                if (!(closestDistance > sqDistance)) continue;
                closestDistance = sqDistance;
                destination = position;
            }

            Destinations[i] = destination;
        }
    }
    
    [BurstCompile]
    public struct ReadTransformJob : IJobParallelForTransform
    {
        [WriteOnly] public NativeArray<float3> Positions;
        
        public void Execute(int i, TransformAccess transformAccess)
        {
            Positions[i] = transformAccess.position;
        }
    }
    
    [BurstCompile]
    public struct WriteTransformJob : IJobParallelForTransform
    {
        [ReadOnly] public NativeArray<float3> Positions;
        
        public void Execute(int i, TransformAccess transformAccess)
        {
            transformAccess.position = Positions[i];
        }
    }
    
    [BurstCompile]
    public struct SpatialPartitioningJob : IJobParallelFor
    {
        [ReadOnly] public NativeArray<float3> Positions;
        [WriteOnly] public NativeMultiHashMap<int, int>.ParallelWriter HashMap;
        public float CellRadius;

        /// <summary>
        /// Buckets positions on the XZ plane by cell. Casting to int truncates toward zero, so
        /// cells -1 and 0 both map to 0 around the origin. Different cells can also share a hash.
        /// </summary>
        public void Execute(int i)
        {
            var hash = (int)math.hash(new int2((int)(Positions[i].x / CellRadius),
                (int)(Positions[i].z / CellRadius)));
            HashMap.Add(hash, i);
        }
    }
}
