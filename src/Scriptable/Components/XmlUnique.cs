using System;
using System.Xml.Serialization;

namespace _ValsaDex.Scripts.Scriptable.Components
{
    /// <summary>
    /// One Unique element of the uniques XML (see XmlUniqueList). Explicit and Properties hold one
    /// entry per repeated element. JsonUnique copies these fields.
    /// </summary>
    [Serializable]
    public class XmlUnique
    {
        public string Name { get; set; }
        public int Level { get; set; }
        public bool DropDisabled { get; set; }
        public string BaseMetadataId { get; set; }

        [XmlElement("Explicit")]
        public string[] Explicit { get; set; }

        [XmlElement("Properties")]
        public string[] Properties { get; set; }
    }
}
