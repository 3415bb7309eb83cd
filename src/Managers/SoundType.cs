using UnityEngine;
using UnityEngine.Audio;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// New sounds go at the end so stored numeric values keep their meaning.
    /// </summary>
    public enum SoundType
    {
        AbilityPicked,
        BossDefeated,
        BossSpawn,
        DamageTaken,
        EnemyDeath,
        Footsteps,
        GameOver,
        LevelUp,
        ConfirmButton,
        LootPicked,
        PlayerTakesDamage,
        Tooltip,
        CancelButton,
        UiPopup,
        PlayerAttack,
        RunMusic,
        MenuMusic,
    }
}
