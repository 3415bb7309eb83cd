using System.Collections.Generic;
using System.Text;
using _ValsaDex.Scripts.Scriptable.Components;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Base item holding lock state, gold value, slot and rarity. Subclasses override the virtual
    /// properties; the defaults mean no level and no requirements.
    /// </summary>
    [System.Serializable]
    public class Item
    {
        public bool locked;
        public string guid;
        public double accumulatedGoldCost;
        public ItemSlot slot;
        public Rarity rarity;

        /// <summary>
        /// Flags enum so one item can fit several slots, e.g. Ring1 | Ring2. Unequipable is 0, so
        /// it cannot be tested with HasFlag.
        /// </summary>
        [System.Flags]
        public enum ItemSlot
        {
            Unequipable = 0,
            BodyArmour = 1 << 0,
            Amulet = 1 << 1,
            Boots = 1 << 2,
            Helmet = 1 << 3,
            Belt = 1 << 4,
            Ring1 = 1 << 5,
            Ring2 = 1 << 6,
            MainHand = 1 << 7,
            Offhand = 1 << 8,
            Ability1 = 1 << 9,
            Ability2 = 1 << 10,
            Ability3 = 1 << 11,
            Ability4 = 1 << 12,
            Ability5 = 1 << 13,
            Ability6 = 1 << 14,
            Support1 = 1 << 15,
            Support2 = 1 << 16,
            Support3 = 1 << 17,
            Support4 = 1 << 18,
            Support5 = 1 << 19,
            Support6 = 1 << 20
        }

        /// <summary>
        /// Tooltip colours per stat group; in EquipmentItem damageColor is used for prefixes,
        /// resourceColor for suffixes, defenceColor for corrupted and utilityColor for essence
        /// stats.
        /// </summary>
        public Color32 implicitUniqueColor = new Color32(255, 150, 85, 255);
        public Color32 implicitColor = new Color32(85, 255, 255, 255);
        public Color32 damageColor = new Color32(85, 255, 89, 255);
        public Color32 defenceColor = new Color32(255, 81, 69, 255);
        public Color32 resourceColor = new Color32(255, 255, 85, 255);
        public Color32 utilityColor = new Color32(144, 144, 144, 255);
        public Color32 uniqueColor = new Color32(54, 87, 255, 255);
        public Color32 rareColor = new Color32(240, 112, 255, 255);

        public virtual int DiscardLevel => 0;
        public virtual int ItemLevel => 0;
        
        public virtual int Level => 0;
        public virtual string ID => "";
        
        public virtual bool NoRequirements => false;
        
        public virtual int RequiredLevel => 1;

        public virtual int RequiredStrength => 0;

        public virtual int RequiredDex => 0;

        public virtual int RequiredInt => 0;

        public virtual bool IsStackable()
        {
            return false;
        }

        public virtual Sprite GetIcon()
        {
            return null;
        }
        
        public virtual string ToolTipInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(slot.ToString()).AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// Unknown and any value not listed fall back to white.
        /// </summary>
        protected Color GetRarityColor(Rarity itemRarity)
        {
            switch (itemRarity)
            {
                case Rarity.Unknown:
                    return Color.white;
                case Rarity.Common:
                    return Color.grey;
                case Rarity.Magic:
                    return Color.cyan;
                case Rarity.Rare:
                    return Color.yellow;
                case Rarity.Epic:
                    return Color.magenta;
                case Rarity.Legendary:
                    return Color.red;
                case Rarity.Unique:
                    return Color.green;
                default:
                    return Color.white;
            }
            
        }

        /// <summary>
        /// Slot names for spawn weighting; AssignItemSlot in EquipmentItem only appends to this
        /// list.
        /// </summary>
        public List<string> spawnWeights = new List<string>();

        public void Toggle()
        {
            locked = !locked;
        }
        
    }
}
