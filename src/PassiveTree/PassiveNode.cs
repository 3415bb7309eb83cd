/*
 * Holds one passive-tree node built from a JsonPassiveNode. It copies the node's position, flags,
 * stat text and connection ids. It then splits each stat description into a "#" template and the
 * first number in it. Runtime stat definitions are attached later through AddJsonRuntimeStat,
 * keyed by statDefId. TooltipInfo and GetFullValue look those up by the template, so a description
 * gets a bonus only when some statDefId equals its template exactly. The allocation and visibility
 * flags are public fields written by other code, and only IsAllocated feeds the tooltip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using _ValsaDex.Scripts.Managers;
using _ValsaDex.Scripts.Scriptable.Components;
using UnityEngine;

namespace _ValsaDex.Scripts.PassiveTree
{
    [Serializable]
    public class PassiveNode
    {
        public string nodeName;
        public ushort Skill;
        public ushort Id;
        public float posX;
        public float posY;
        public bool IsRootNode;
        public bool IsNotable;
        public bool IsKeystone;
        public bool IsJewelSocket;
        public bool IsAscendancyNode;


        public string[] StatDescriptions;

        /// <summary>
        /// Parallel lists built by InitializeAttributes. Index i lines up with StatDescriptions[i]
        /// only when no description is null, since null entries are skipped rather than padded.
        /// </summary>
        public List<string> AttributeName = new List<string>();
        public List<float> AttributeValue = new List<float>();

        /// <summary>
        /// Connection ids are copied from the JSON as plain ints. NeighborPassiveNodes starts empty
        /// and is not filled by this class.
        /// </summary>
        public List<int> OutPassiveNodeIds = new List<int>();
        public List<int> InPassiveNodeIds = new List<int>();
        public Dictionary<int, PassiveNode> NeighborPassiveNodes = new Dictionary<int, PassiveNode>();
        /// <summary>
        /// Keyed by statDefId. TooltipInfo and GetFullValue probe it with AttributeName entries, so
        /// a key must be written in the same "#" template form to be found.
        /// </summary>
        public Dictionary<string, JsonStatRuntime> JsonStatsRuntime = new Dictionary<string, JsonStatRuntime>();

        //Controls
        public bool IsClean;
        public bool IsVisible;
        public bool IsAllocated;
        public bool IsCleared;
        public bool IsUnlockedForever;

        public PassiveNode()
        {
        }

        public PassiveNode(JsonPassiveNode jNode)
        {
            Skill = jNode.Skill;
            Id = jNode.Id;
            nodeName = jNode.Name;
            posX = jNode.posX;
            posY = jNode.posY;
            IsRootNode = jNode.IsRootNode;
            IsNotable = jNode.IsNotable;
            IsKeystone = jNode.IsKeystone;
            IsJewelSocket = jNode.IsJewelSocket;
            StatDescriptions = jNode.StatDescriptions;
            IsClean = false;

            foreach (var passiveNodePath in jNode.OutPassiveNodeIds)
            {
                OutPassiveNodeIds.Add(passiveNodePath);
            }

            foreach (var inPathingIndex in jNode.InPassiveNodeIds)
            {
                InPassiveNodeIds.Add(inPathingIndex);
            }

            // Replaces the dictionary made by the field initializer with a new empty one.
            NeighborPassiveNodes = new Dictionary<int, PassiveNode>();


            // This must run after StatDescriptions is assigned above, or both attribute lists stay
            // empty.
            InitializeAttributes(Id);

            // The regex never captures a sign, so "-5 to Strength" first becomes the name "-# to
            // Strength" with value 5. Root nodes remove the dash, giving "# to Strength" with
            // value -5.
            if (IsRootNode)
            {
                for (int i = 0; i < AttributeName.Count; i++)
                {
                    if (AttributeName[i].Contains("-"))
                    {
                        AttributeName[i] = AttributeName[i].Replace("-", "");
                        AttributeValue[i] *= -1;
                    }
                }
            }
        }

        /// <summary>
        /// Each description adds one name and one value: its first number, or a single 1 when it has
        /// none. "Adds 3 to 7 Fire Damage" gives the name "Adds # to # Fire Damage" and the value
        /// 3, so names and values always share indices.
        /// </summary>
        private void InitializeAttributes(ushort id)
        {
            // With no descriptions, both lists keep their field-initialized empty contents.
            if (StatDescriptions == null)
            {
                return;
            }

            AttributeName = new List<string>();
            AttributeValue = new List<float>();

            // Matches unsigned integers or decimals such as "12", "0.5" or ".5". A leading + or -
            // stays in the surrounding text.
            Regex regex = new Regex(@"[0-9]*\.?[0-9]+");

            foreach (var statDescription in StatDescriptions)
            {
                if (statDescription == null)
                {
                    continue;
                }

                List<float> values = new List<float>();
                MatchCollection valuesAsString = regex.Matches(statDescription);
                foreach (Match match in valuesAsString)
                {
                    if (match == null)
                    {
                        continue;
                    }

                    if (match.Value == "")
                    {
                        values.Add(Single.NaN);
                    }
                    else
                    {
                        // The invariant culture makes "." the decimal separator whatever the
                        // machine locale is.
                        values.Add(Single.Parse(match.Value, CultureInfo.InvariantCulture));
                    }
                }

                // Every number becomes "#", so "+10% increased Life" gives "+#% increased Life".
                // This string is what the runtime-stat lookups must match.
                var attributeValueString = regex.Replace(statDescription, "#");

                if (values.Count == 0)
                {
                    // A description with no number, such as a keystone effect, counts as a value
                    // of 1.
                    AttributeValue.Add(1);
                }
                else
                {
                    AttributeValue.Add(values[0]);
                }

                AttributeName.Add(attributeValueString);
            }
        }

        public void AddJsonRuntimeStat(JsonStatRuntime jsonStatRuntime)
        {
            // Duplicate ids are ignored, so the first registration of a statDefId wins.
            if (JsonStatsRuntime.ContainsKey(jsonStatRuntime.statDefId))
            {
                return;
            }

            JsonStatsRuntime.Add(jsonStatRuntime.statDefId, jsonStatRuntime);
        }

        /// <summary>
        /// Builds rich-text tooltip lines, one per description. A description with a matching
        /// runtime stat gets a colored total followed by base and shop lines. Any other description
        /// is printed verbatim.
        /// </summary>
        public string TooltipInfo()
        {
            var strBuilder = new StringBuilder();

            for (int i = 0; i < StatDescriptions.Length; i++)
            {
                if (JsonStatsRuntime.ContainsKey(AttributeName[i]))
                {
                    string prefix = "";
                    string suffix = "";
                    // "+#%" is tested first because it also contains "+#" and "#%", so that
                    // ordering settles the prefix and suffix. For example, "+#% increased Life"
                    // with base 10 and bonus 5 renders as "+15% Life", plus "Base: +10%" and "Stat
                    // Power Up Shop: +5%".
                    if (JsonStatsRuntime[AttributeName[i]].statDefId.Contains("+#%"))
                    {
                        prefix = "+";
                        suffix = "%";
                    }
                    else if (JsonStatsRuntime[AttributeName[i]].statDefId.Contains("+#"))
                    {
                        prefix = "+";
                    }
                    else if (JsonStatsRuntime[AttributeName[i]].statDefId.Contains("#%"))
                    {
                        suffix = "%";
                    }

                    // The total adds the runtime bonus returned by MinValue(999, Rarity.Unknown)
                    // to the parsed base value. GetFullValue computes the same sum.
                    float allocatedValue = AttributeValue[i] +
                                           JsonStatsRuntime[AttributeName[i]].MinValue(999, Rarity.Unknown);

                    //Total Value
                    var pointValue = prefix +
                                     ColorString(allocatedValue.ToString("n0"),
                                                 allocatedValue > 0 ? Color.green : Color.red)
                                     + suffix + " " + JsonStatsRuntime[AttributeName[i]].DisplayName;

                    //Point Value
                    pointValue += ColorString("\n    Base: " + prefix +
                                               (AttributeValue[i]).ToString() + suffix, Color.gray);

                    //Shop Value
                    pointValue += ColorString("\n    Stat Power Up Shop: " + prefix +
                                               (
                                                   JsonStatsRuntime[AttributeName[i]]
                                                       .MinValue(999, Rarity.Unknown)).ToString() + suffix,
                                               Color.grey);

                    strBuilder.Append(pointValue);
                }
                else
                {
                    strBuilder.Append(StatDescriptions[i]);
                }

                // A newline is added only between descriptions, so the text never ends with a
                // stray line before the status block.
                if (i != StatDescriptions.Length - 1)
                {
                    strBuilder.AppendLine();
                }
            }

            // The two branches are exact opposites, so exactly one status line is appended after a
            // blank line.
            if (IsAllocated)
            {
                strBuilder.AppendLine().AppendLine().Append("Active");
            }
            else if (!IsAllocated)
            {
                strBuilder.AppendLine().AppendLine().Append("Not Active");
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Returns the same total shown in the tooltip, or just the parsed base value when no
        /// runtime stat matches. The index must be valid for AttributeName and AttributeValue.
        /// </summary>
        public float GetFullValue(int index)
        {
            if (JsonStatsRuntime.ContainsKey(AttributeName[index]))
            {
                float allocatedValue = AttributeValue[index] +
                                       JsonStatsRuntime[AttributeName[index]].MinValue(999, Rarity.Unknown);
                return allocatedValue;
            }

            return AttributeValue[index];
        }

        /// <summary>
        /// Wraps text in a Unity rich-text color tag with an RGBA hex value, so Color.green
        /// produces "&lt;color=#00FF00FF&gt;text&lt;/color&gt;".
        /// </summary>
        private string ColorString(string text, Color color)
        {
            return "<color=#" + ColorUtility.ToHtmlStringRGBA(color) + ">" + text + "</color>";
        }
    }
}
