/*
 * Maps a link row that joins one AspNetUsers row to one Companies row under a generated key. It
 * has the same shape as the user-store and user-brand link rows.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon
{
    public class UserCompanies : XPLiteObject
    {
        int fUserCompanyId;
        AspNetUsers fUserId;
        Companies fCompanyId;
        public UserCompanies(Session session)
            : base(session)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        [Key(true)]
        public int UserCompanyId
        {
            get { return fUserCompanyId; }
            set { SetPropertyValue<int>(nameof(UserCompanyId), ref fUserCompanyId, value); }
        }

        /// <summary>
        /// Size(128) applies to the foreign-key column that holds the user's key. Nothing here
        /// stops two rows from linking the same user and company.
        /// </summary>
        [Size(128), Association("UserCompaniesReferencesAspNetUsers")]
        public AspNetUsers UserId
        {
            get { return fUserId; }
            set { SetPropertyValue<AspNetUsers>(nameof(UserId), ref fUserId, value); }
        }

        [Association("UserCompaniesReferencesCompanies")]
        public Companies CompanyId
        {
            get { return fCompanyId; }
            set { SetPropertyValue<Companies>(nameof(CompanyId), ref fCompanyId, value); }
        }
    }

}
