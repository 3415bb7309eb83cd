using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace _ValsaDex.Scripts.Managers
{
    /// <summary>
    /// Reference-counted tags: a tag stays present until it has been removed as many times as it
    /// was added.
    /// </summary>
    public class TagController : MonoBehaviour
    {
        public event Action<string> tagAdded;
        public event Action<string> tagUpdated;
        public event Action<string> tagRemoved;

        Dictionary<string, int> tagCountMap = new Dictionary<string, int>();

        public System.Collections.ObjectModel.ReadOnlyCollection<string> Tags
        {
            get
            {
                // Returns a copy, so later tag changes do not appear in a list already handed out.
                return tagCountMap.Keys.ToList().AsReadOnly();
            }
        }

        public void AddTag(string tag)
        {
            if (tagCountMap.ContainsKey(tag))
            {
                // Tag exists, increment the count
                tagCountMap[tag]++;
                // Invoke the tagUpdated event
                tagUpdated?.Invoke(tag);
            }
            else
            {
                // Tag does not exist, add it with count 1
                tagCountMap.Add(tag, 1);
                // Invoke the tagAdded event
                tagAdded?.Invoke(tag);
            }
        }

        /// <summary>
        /// Removing a missing tag does nothing. tagUpdated fires before tagRemoved when the count
        /// reaches zero.
        /// </summary>
        public void RemoveTag(string tag)
        {
            if (tagCountMap.ContainsKey(tag))
            {
                // Tag exists, decrement the count
                tagCountMap[tag]--;
                // Invoke the tagUpdated event
                tagUpdated?.Invoke(tag);

                // If count reaches 0, remove the tag from the dictionary
                if (tagCountMap[tag] == 0)
                {
                    tagCountMap.Remove(tag);
                    // Invoke the tagRemoved event
                    tagRemoved?.Invoke(tag);
                }
            }
        }
    }
}
