/*
 * Maps a VAT rate row: a code, a name, a decimal rate, a two-character exemption code, two flags,
 * and the rows in other tables that reference the rate. Each collection pairs by association name
 * with a Vats reference on the other class. None of them is Aggregated, so deleting a rate does
 * not delete the devices, departments, producer links or day checks that use it.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon
{
    public class Vats : XPLiteObject
    {
        int fVatId;
        string fCode;
        string fName;
        decimal fRate;
        string fEIVatExemptionCode;
        bool fIsProgrammable;
        bool fIsVisible;
        public Vats(Session session)
            : base(session)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        [Key(true)]
        public int VatId
        {
            get { return fVatId; }
            set { SetPropertyValue<int>(nameof(VatId), ref fVatId, value); }
        }
        [Size(50)]
        public string Code
        {
            get { return fCode; }
            set { SetPropertyValue<string>(nameof(Code), ref fCode, value); }
        }
        [Size(500)]
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue<string>(nameof(Name), ref fName, value); }
        }
        /// <summary>
        /// The rate is a decimal with no range check here, so whatever scale callers use is stored
        /// unchanged.
        /// </summary>
        public decimal Rate
        {
            get { return fRate; }
            set { SetPropertyValue<decimal>(nameof(Rate), ref fRate, value); }
        }
        /// <summary>
        /// The column holds at most two characters, so longer codes do not fit.
        /// </summary>
        [Size(2)]
        public string EIVatExemptionCode
        {
            get { return fEIVatExemptionCode; }
            set { SetPropertyValue<string>(nameof(EIVatExemptionCode), ref fEIVatExemptionCode, value); }
        }
        /// <summary>
        /// Both flags default to false on a new object, because AfterConstruction sets nothing
        /// beyond the base call.
        /// </summary>
        public bool IsProgrammable
        {
            get { return fIsProgrammable; }
            set { SetPropertyValue<bool>(nameof(IsProgrammable), ref fIsProgrammable, value); }
        }
        public bool IsVisible
        {
            get { return fIsVisible; }
            set { SetPropertyValue<bool>(nameof(IsVisible), ref fIsVisible, value); }
        }
        [Association("DeviceVatsReferencesVats")]
        public XPCollection<DeviceVats> DeviceVatsCollection
        {
            get { return GetCollection<DeviceVats>(nameof(DeviceVatsCollection)); }
        }
        [Association("DepartmentsReferencesVats")]
        public XPCollection<Departments> DepartmentsCollection
        {
            get { return GetCollection<Departments>(nameof(DepartmentsCollection)); }
        }
        [Association("DeviceDepartmentsReferencesVats")]
        public XPCollection<DeviceDepartments> DeviceDepartmentsCollection
        {
            get { return GetCollection<DeviceDepartments>(nameof(DeviceDepartmentsCollection)); }
        }
        [Association("ProducerVatsReferencesVats")]
        public XPCollection<ProducerVats> ProducerVatsCollection
        {
            get { return GetCollection<ProducerVats>(nameof(ProducerVatsCollection)); }
        }
        /// <summary>
        /// Stores.RTDayChecksCollection also holds RTDayChecks, so a day check references both a
        /// store and a rate through separate associations.
        /// </summary>
        [Association("RTDayChecksReferencesVats")]
        public XPCollection<RTDayChecks> RTDayChecksCollection
        {
            get { return GetCollection<RTDayChecks>(nameof(RTDayChecksCollection)); }
        }
    }
}
