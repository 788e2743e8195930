/*
 * Persists one link between a user and a role, forming the many-to-many join between AspNetUsers
 * and AspNetRoles.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    public class AspNetUserRoles : XPLiteObject {
        AspNetUsers fUserId;
        [Size(128)]
        [Association(@"AspNetUserRolesReferencesAspNetUsers")]
        public AspNetUsers UserId {
            get => fUserId;
            set => SetPropertyValue<AspNetUsers>(nameof(UserId), ref fUserId, value);
        }
        AspNetRoles fRoleId;
        /// <summary>
        /// Size(128) matches the length of AspNetRoles.Id, whose value this column stores.
        /// </summary>
        [Size(128)]
        [Association(@"AspNetUserRolesReferencesAspNetRoles")]
        public AspNetRoles RoleId {
            get => fRoleId;
            set => SetPropertyValue<AspNetRoles>(nameof(RoleId), ref fRoleId, value);
        }
        int fAspNetUserRoleId;
        /// <summary>
        /// The generated AspNetUserRoleId is the only key, so this class does not make a user and
        /// role pair unique.
        /// </summary>
        [Key(true)]
        public int AspNetUserRoleId {
            get => fAspNetUserRoleId;
            set => SetPropertyValue<int>(nameof(AspNetUserRoleId), ref fAspNetUserRoleId, value);
        }

        public AspNetUserRoles(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
