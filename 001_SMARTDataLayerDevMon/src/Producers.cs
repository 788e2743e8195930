/*
 * Producer catalog entry with a generated id, a unique code and a name. It owns the products and
 * the producer-VAT rows that point to it.
 */
namespace SMART.DataLayer.DevMon
{
    using DevExpress.Xpo;

    public class Producers : XPLiteObject
    {
        public Producers(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Place your initialization code here.
        }
        int fProducerId;
        [Key(true)]
        public int ProducerId
        {
            get { return fProducerId; }
            set { SetPropertyValue<int>(nameof(ProducerId), ref fProducerId, value); }
        }

        string fCode;
        /// <summary>
        /// The unique index means two producers cannot share a Code, and saving a duplicate fails
        /// in the database. The code is at most 50 characters.
        /// </summary>
        [Indexed(Name = @"IdxProducers_Code", Unique = true)]
        [Size(50)]
        public string Code
        {
            get { return fCode; }
            set { SetPropertyValue<string>(nameof(Code), ref fCode, value); }
        }

        string fName;
        [Size(500)]
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue<string>(nameof(Name), ref fName, value); }
        }
        /// <summary>
        /// Both collections are filled from the references with the same association names on
        /// Products and ProducerVats.
        /// </summary>
        [Association(@"ProductsReferencesProducers")]
        public XPCollection<Products> ProductsCollection { get { return GetCollection<Products>(nameof(ProductsCollection)); } }
        [Association(@"ProducerVatsReferencesProducers")]
        public XPCollection<ProducerVats> ProducerVatsCollection { get { return GetCollection<ProducerVats>(nameof(ProducerVatsCollection)); } }
    }
}
