/*
 * Maps a diagram table with a generated id, an owner id, a name, a version number and the diagram
 * body as raw bytes.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon
{
    public class sysdiagrams : XPLiteObject
    {
        string fname;
        int fprincipal_id;
        int fdiagram_id;
        int fversion;
        byte[] fdefinition;
        public sysdiagrams(Session session)
            : base(session)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        [Size(128)]
        public string name
        {
            get { return fname; }
            set { SetPropertyValue<string>(nameof(name), ref fname, value); }
        }
        /// <summary>
        /// This is a composite unique index on principal_id and name. One owner cannot have two
        /// diagrams with the same name, but two different owners may each use that name.
        /// </summary>
        [Indexed("name", Name = "UK_principal_name", Unique = true)]
        public int principal_id
        {
            get { return fprincipal_id; }
            set { SetPropertyValue<int>(nameof(principal_id), ref fprincipal_id, value); }
        }
        /// <summary>
        /// Key(true) makes diagram_id the generated key, even though it is declared after name and
        /// principal_id.
        /// </summary>
        [Key(true)]
        public int diagram_id
        {
            get { return fdiagram_id; }
            set { SetPropertyValue<int>(nameof(diagram_id), ref fdiagram_id, value); }
        }
        public int version
        {
            get { return fversion; }
            set { SetPropertyValue<int>(nameof(version), ref fversion, value); }
        }
        /// <summary>
        /// SizeAttribute.Unlimited maps to an unlimited-length column.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        [MemberDesignTimeVisibility(true)]
        public byte[] definition
        {
            get { return fdefinition; }
            set { SetPropertyValue<byte[]>(nameof(definition), ref fdefinition, value); }
        }
    }
}
