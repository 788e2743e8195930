/*
 * Persists one row of a many-to-many join: each row pairs one AspNetRoles object with one
 * Permissions object, so a role's permission set is the set of rows that point at it.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon {
    public class RolePermissions : XPLiteObject {
        int fRolePermissionId;
        [Key(true)]
        public int RolePermissionId {
            get { return fRolePermissionId; }
            set { SetPropertyValue(nameof(RolePermissionId), ref fRolePermissionId, value); }
        }
        AspNetRoles fRoleId;
        /// <summary>
        /// Size(128) sets the length of the column that stores the role reference.
        /// </summary>
        [Size(128), Association("RolePermissionsReferencesAspNetRoles")]
        public AspNetRoles RoleId {
            get { return fRoleId; }
            set { SetPropertyValue(nameof(RoleId), ref fRoleId, value); }
        }
        Permissions fPermissionId;
        [Association("RolePermissionsReferencesPermissions")]
        public Permissions PermissionId {
            get { return fPermissionId; }
            set { SetPropertyValue(nameof(PermissionId), ref fPermissionId, value); }
        }

        public RolePermissions(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
