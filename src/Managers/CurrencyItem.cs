using System;
using System.Linq;
using _ValsaDex.Scripts.Scriptable.Abilities;
using _ValsaDex.Scripts.Scriptable.Components;
using Newtonsoft.Json;
using UnityEngine;
using Random = System.Random;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Stackability comes from the definition's itemType, so two currency items stack only when the
    /// inventory compares them by ID.
    /// </summary>
    [Serializable]
    public class CurrencyItem : Item
    {
        public JsonItemDefinition jsonItem;

        public override string ID => jsonItem.itemDefinitionName;

        public CurrencyItem(JsonItemDefinition jsonItem)
        {
            this.jsonItem = jsonItem;
        }

        public override Sprite GetIcon()
        {
            return jsonItem.spriteIcon;
        }

        public override bool IsStackable()
        {
            // Only the exact, case-sensitive string "Currency" makes the item stackable.
            return jsonItem.itemType == "Currency";
        }

        public override string ToolTipInfo()
        {
            var sb = new System.Text.StringBuilder();
            // The display name is followed by a blank line, then one line per stat and one per
            // unique stat.
            sb.Append(jsonItem.displayName).AppendLine().AppendLine();

            foreach (var stat in jsonItem.stats)
            {
                sb.Append(stat).AppendLine();
            }
            
            foreach (var stat in jsonItem.uniquestats)
            {
                sb.Append(stat).AppendLine();
            }

            return sb.ToString();
        }
    }
}
