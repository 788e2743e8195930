/*
 * Named permission keyed by an integer the caller assigns, linked to roles through RolePermissions
 * rows that share the association name.
 */
namespace SMART.DataLayer.DevMon
{
    using DevExpress.Xpo;

    public class Permissions : XPLiteObject
    {
        public Permissions(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Place your initialization code here.
        }
        int fPermissionId;
        /// <summary>
        /// Plain [Key] means the value is not generated, so set PermissionId before saving. A
        /// duplicate value is rejected by the database's primary key.
        /// </summary>
        [Key]
        public int PermissionId
        {
            get { return fPermissionId; }
            set { SetPropertyValue<int>(nameof(PermissionId), ref fPermissionId, value); }
        }

        string fName;
        [Size(256)]
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue<string>(nameof(Name), ref fName, value); }
        }
        [Association(@"RolePermissionsReferencesPermissions")]
        public XPCollection<RolePermissions> RolePermissionsCollection { get { return GetCollection<RolePermissions>(nameof(RolePermissionsCollection)); } }
    }
}
