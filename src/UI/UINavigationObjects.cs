using System.Collections.Generic;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// These are navigation neighbours for each direction, assigned in the Inspector.
    /// </summary>
    public class UINavigationObjects : MonoBehaviour
    {
        public List<SelectableObject> up;
        public List<SelectableObject> down;
        public List<SelectableObject> left;
        public List<SelectableObject> right;
    }
}
