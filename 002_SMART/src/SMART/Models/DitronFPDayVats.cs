namespace SMART.Models
{
    /// <summary>
    /// Maps the daily closure result; closureNumber is uint, so a negative or non-numeric value
    /// fails deserialization.
    /// </summary>
    [System.Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "dailyClosureResult", Namespace = "", IsNullable = false)]
    public class DitronRTDayVatsResponse
    {
        private uint closureNumberField;

        /// <summary>
        /// Parsed by XmlSerializer as an xs:dateTime, so the element must be in that format rather
        /// than a display date.
        /// </summary>
        private System.DateTime closureDateTimeField;

        private string sendResultField;

        private string operationIdField;//OperationId

        public uint closureNumber
        {
            get { return this.closureNumberField; }
            set { this.closureNumberField = value; }
        }

        public System.DateTime closureDateTime
        {
            get { return this.closureDateTimeField; }
            set { this.closureDateTimeField = value; }
        }

        public string sendResult
        {
            get { return this.sendResultField; }
            set { this.sendResultField = value; }
        }

        
        public string operationId
        {
            get { return this.operationIdField; }
            set { this.operationIdField = value; }
        }

        /// <summary>
        /// The two properties below are skipped by the serializer and have to be filled in by the
        /// caller after reading the reply.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string ResultFileContent { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string ResultFilename { get; set; }
    }

    /// <summary>
    /// Register status kept as raw strings; the inline notes give the meaning of each value.
    /// </summary>
    public class DitronRTStatusResponse
    {
        public string RTStatus; //="2" = RT abilitato, in stato OPERATIVO;
                                // = "4" RT abilitato, in stato INCONSISTENTE;
                                //= altro valore
        public string RTTrainingMode; //= "0" RT in training mode non attivo; altro valore RT in training mode attivo
        public string RTFilesToSend;//= "0" tutti i file inviati correttamente; altro valore numero di chiusure o dettagli che non è stato possibile inviare
        public string RTDayOpened; //="1" giornata aperta-conteggi non azzerati da chiusura giornaliera; altro valore conteggi azzerati da chiusura giornaliera
        public string CpuRel;//="01.00.03.90.10" (cpuRel); ="01.00.03.90.10" (HW vers) - FW
        public System.DateTime RTActivationDate;//= "10/10/2023" (RT_date)
    }
}
