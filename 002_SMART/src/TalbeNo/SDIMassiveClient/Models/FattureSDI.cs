/*
 * Writes each long in IdSdi as a repeated idsdi element; the list starts empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TalbeNo.SDIMassiveClient.Models
{
    public class FattureSDI
    {
        [XmlElement("idsdi")]
        public List<long> IdSdi { get; set; } = new List<long>();
    }
}
