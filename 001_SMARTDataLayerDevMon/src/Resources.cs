/*
 * Persists a named resource with a colour, an optional image and a free-form text field, and lists
 * the appointments linked to it through the AppointmentsReferencesResources association, which
 * Appointments must repeat on its reference side.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon {
    public class Resources : XPLiteObject {
        int fResourceId;
        [Key(true)]
        public int ResourceId {
            get { return fResourceId; }
            set { SetPropertyValue(nameof(ResourceId), ref fResourceId, value); }
        }
        string fResourceName;
        /// <summary>
        /// Names longer than 50 characters do not fit this column.
        /// </summary>
        [Size(50)]
        public string ResourceName {
            get { return fResourceName; }
            set { SetPropertyValue(nameof(ResourceName), ref fResourceName, value); }
        }
        int fColor;
        /// <summary>
        /// Stored as a plain int; how the number maps to a colour is left to the code that reads
        /// it.
        /// </summary>
        public int Color {
            get { return fColor; }
            set { SetPropertyValue(nameof(Color), ref fColor, value); }
        }
        byte[] fImage;
        [Size(SizeAttribute.Unlimited), MemberDesignTimeVisibility(true)]
        public byte[] Image {
            get { return fImage; }
            set { SetPropertyValue(nameof(Image), ref fImage, value); }
        }
        string fCustomField1;
        /// <summary>
        /// Unlimited size lets this custom field hold text of any length.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string CustomField1 {
            get { return fCustomField1; }
            set { SetPropertyValue(nameof(CustomField1), ref fCustomField1, value); }
        }
        [Association("AppointmentsReferencesResources")]
        public XPCollection<Appointments> AppointmentsCollection {
            get { return GetCollection<Appointments>(nameof(AppointmentsCollection)); }
        }

        public Resources(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
