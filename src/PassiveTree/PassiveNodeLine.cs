/*
 * Draws the link between two passive nodes. SetEnds stores the endpoints, SetColors tints the UI
 * line from their state, and Exists tests whether the line joins a given pair.
 */
using UnityEngine;

namespace _ValsaDex.Scripts.PassiveTree
{
    public class PassiveNodeLine : MonoBehaviour
    {
        public PassiveNode endOne;
        public PassiveNode endTwo;
        public UnityEngine.UI.Extensions.UILineRenderer LineRenderer;

        /// <summary>
        /// Cleared or allocated on both ends gives green. If either end is hidden the line is
        /// black. Any other case, including an allocated node next to an unallocated visible one,
        /// stays grey.
        /// </summary>
        public void SetColors()
        {
            if (endOne.IsCleared && endTwo.IsCleared)
            {
                LineRenderer.color = Color.green;
                return;
            }

            if (endOne.IsAllocated && endTwo.IsAllocated)
            {
                LineRenderer.color = Color.green;
                return;
            }

            if (!endOne.IsVisible || !endTwo.IsVisible)
            {
                LineRenderer.color = Color.black;
                return;
            }

            LineRenderer.color = Color.grey;
        }

        /// <summary>
        /// Compares by Id in either order, so (a, b) and (b, a) both match.
        /// </summary>
        public bool Exists(PassiveNode n1, PassiveNode n2)
        {
            bool n1Bool = false;
            bool n2Bool = false;

            if (endOne.Id == n1.Id || endOne.Id == n2.Id)
            {
                n1Bool = true;
            }

            if (endTwo.Id == n1.Id || endTwo.Id == n2.Id)
            {
                n2Bool = true;
            }

            return n1Bool && n2Bool;
        }

        public void SetEnds(PassiveNode endOne, PassiveNode endTwo)
        {
            this.endOne = endOne;
            this.endTwo = endTwo;
        }
    }
}
