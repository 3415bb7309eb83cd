using _ValsaDex.Scripts.Scriptable.Animations;
using _ValsaDex.Scripts.Scriptable.Abilities;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable
{
    [System.Serializable]
    public class ClassUnit
    {
        [field: SerializeField] public string classId { get; private set; }
        [field: SerializeField] public string ClassName { get; private set; }
        [field: SerializeField] public string UnlockableId { get; private set; }
        
        [field:SerializeField] public CustomAnimationSo AnimationSoIdle { get; private set; }
        [field:SerializeField] public CustomAnimationSo AnimationSoRun { get; private set; }
        [field:SerializeField] public StatSo[] StatSos { get; private set; }
    }
}
