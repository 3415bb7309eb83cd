using System.Text;
using UnityEngine;

namespace _ValsaDex.Scripts.UI
{
    /// <summary>
    /// Per-slot tag multipliers and unlock price shown in slot tooltips.
    /// </summary>
    public class ItemStatTypeSlotBonus
    {
        //This is for slot specific type bonus

        public int slotIndex;
        
        public float DamageTag;
        public float ResourceTag;
        public float DefenceTag;
        public float UtilityTag;
        public double Cost;
        public string SlotType;
        
        /// <summary>
        /// uni and rare are accepted but not stored.
        /// </summary>
        public ItemStatTypeSlotBonus(int slot, string slotType, double cost, float dmg, float res, float def, float uti, float uni, float rare)
        {
            slotIndex = slot;
            SlotType = slotType;
            Cost = cost;
            DamageTag = dmg;
            ResourceTag = res;
            DefenceTag = def;
            UtilityTag = uti;
        }

        public string Multipliers()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"Slot Affinity type: " + SlotType).AppendLine();
            sb.Append($"Stat Power Up Tag Multipliers").AppendLine();
            // Only multipliers above 1 are highlighted green. A value of exactly 1.00 or below is
            // grey, so neutral and penalising tags look the same.
            sb.Append(ColorString($"Damage: x{DamageTag.ToString("f2")}" , DamageTag > 1f ? Color.green : Color.gray )).AppendLine();
            sb.Append(ColorString($"Resource: x{ResourceTag.ToString("f2")}", ResourceTag > 1f ? Color.green : Color.gray)).AppendLine();
            sb.Append(ColorString($"Defence: x{DefenceTag.ToString("f2")}", DefenceTag > 1f ? Color.green : Color.gray)).AppendLine();
            sb.Append(ColorString($"Utility: x{UtilityTag.ToString("f2")}", UtilityTag > 1f ? Color.green : Color.gray)).AppendLine();
            return sb.ToString();
        }

        public string ColorString(string text, Color color)
        {
            // Wraps text in a rich-text colour tag using an 8-digit RGBA hex; Color.green becomes
            // "00FF00FF".
            return $"<color=#{ColorUtility.ToHtmlStringRGBA(color)}>" + text + "</color>";
        }

    }
}
