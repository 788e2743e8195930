/*
 * Maps the attributes of a tillCount XML element. Because they are typed, XmlSerializer rejects a
 * dailyOpen other than true, false, 1 or 0, and rejects non-numeric counts or amounts.
 */
using System.Xml.Serialization;

namespace SMART.Models
{
    [XmlRoot(ElementName = "tillCount")]
    public class CRStatusResponse
    {

        [XmlAttribute(AttributeName = "tillId")]
        public string TillId { get; set; }

        [XmlAttribute(AttributeName = "dailyOpen")]
        public bool DailyOpen { get; set; }

        [XmlAttribute(AttributeName = "tillStatus")]
        public string TillStatus { get; set; }

        [XmlAttribute(AttributeName = "zRepNumber")]
        public int ZRepNumber { get; set; }

        [XmlAttribute(AttributeName = "recNumber")]
        public int RecNumber { get; set; }

        [XmlAttribute(AttributeName = "dailyAmount")]
        public decimal DailyAmount { get; set; }
    }


}
