using System.Collections.Generic;
using _ValsaDex.Scripts.Scriptable.States;
using UnityEngine;

namespace _ValsaDex.Scripts.Scriptable
{
    [CreateAssetMenu(fileName = "StateMachineSo", menuName = "StateMachine/StateMachineSo", order = 0)]
    public class StateMachineSo : ScriptableObject
    {
        [SerializeField] public List<StateSo> statesSO;
    }
}
