/*
 * Link row between a producer and a VAT rate that also carries an integer VatIndex. Each row
 * belongs to one Producers object and one Vats object through the two named associations. The
 * producer side lists these rows in ProducerVatsCollection.
 */
namespace SMART.DataLayer.DevMon
{
    using DevExpress.Xpo;

    public class ProducerVats : XPLiteObject
    {
        public ProducerVats(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Place your initialization code here.
        }
        int fProducerVatId;
        /// <summary>
        /// A database-generated key, separate from the producer and VAT pair.
        /// </summary>
        [Key(true)]
        public int ProducerVatId
        {
            get { return fProducerVatId; }
            set { SetPropertyValue<int>(nameof(ProducerVatId), ref fProducerVatId, value); }
        }

        Producers fProducerId;
        [Association(@"ProducerVatsReferencesProducers")]
        public Producers ProducerId
        {
            get { return fProducerId; }
            set { SetPropertyValue<Producers>(nameof(ProducerId), ref fProducerId, value); }
        }

        Vats fVatId;
        [Association(@"ProducerVatsReferencesVats")]
        public Vats VatId
        {
            get { return fVatId; }
            set { SetPropertyValue<Vats>(nameof(VatId), ref fVatId, value); }
        }

        int fVatIndex;
        public int VatIndex
        {
            get { return fVatIndex; }
            set { SetPropertyValue<int>(nameof(VatIndex), ref fVatIndex, value); }
        }
    }
}
