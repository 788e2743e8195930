/*
 * Writes each string as a repeated Piva element with no wrapper; the list starts empty, not null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalbeNo.SDIMassiveClient.Models
{
    public class ElencoPiva
    {
        [XmlElement("Piva")]
        public List<string> Piva { get; set; } = new List<string>();
    }
}
