/*
 * Persists one role with XPO and exposes the user-role and role-permission rows that reference it.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    public class AspNetRoles : XPLiteObject {
        string fId;
        /// <summary>
        /// Key without true means Id is not generated; it must be assigned before the object is
        /// saved.
        /// </summary>
        [Key]
        [Size(128)]
        public string Id {
            get => fId;
            set => SetPropertyValue<string>(nameof(Id), ref fId, value);
        }
        string fName;
        [Size(256)]
        public string Name {
            get => fName;
            set => SetPropertyValue<string>(nameof(Name), ref fName, value);
        }
        [Association(@"AspNetUserRolesReferencesAspNetRoles")]
        public XPCollection<AspNetUserRoles> AspNetUserRolesCollection { get { return GetCollection<AspNetUserRoles>(nameof(AspNetUserRolesCollection)); } }
        [Association(@"RolePermissionsReferencesAspNetRoles")]
        public XPCollection<RolePermissions> RolePermissionsCollection { get { return GetCollection<RolePermissions>(nameof(RolePermissionsCollection)); } }

        public AspNetRoles(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
