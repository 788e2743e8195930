/*
 * Persists one external login with XPO, keyed by the combination of provider, provider key and
 * user id held in a struct.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    public class AspNetUserLogins : XPLiteObject {
        public struct CompoundKey1Struct {
            [Persistent(@"LoginProvider")]
            [Size(128)]
            public string LoginProvider { get; set; }
            [Persistent(@"ProviderKey")]
            [Size(128)]
            public string ProviderKey { get; set; }
            [Persistent(@"UserId")]
            [Size(128)]
            public string UserId { get; set; }
        }
        /// <summary>
        /// CompoundKey1 is a public field, so assigning it bypasses SetPropertyValue and raises no
        /// change notification; all three parts must be set before saving since none is generated.
        /// </summary>
        [Key]
        [Persistent]
        public CompoundKey1Struct CompoundKey1;

        public AspNetUserLogins(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
