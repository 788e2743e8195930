/*
 * Maps a link row that joins one AspNetUsers row to one Brands row under a generated key of its
 * own.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon
{
    public class UserBrands : XPLiteObject
    {
        int fUserBrandId;
        AspNetUsers fUserId;
        Brands fBrandId;
        public UserBrands(Session session)
            : base(session)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        [Key(true)]
        public int UserBrandId
        {
            get { return fUserBrandId; }
            set { SetPropertyValue<int>(nameof(UserBrandId), ref fUserBrandId, value); }
        }

        /// <summary>
        /// Size(128) sets the length of the foreign-key column that holds the user's key. The
        /// association name must match the collection on AspNetUsers.
        /// </summary>
        [Size(128), Association("UserBrandsReferencesAspNetUsers")]
        public AspNetUsers UserId
        {
            get { return fUserId; }
            set { SetPropertyValue<AspNetUsers>(nameof(UserId), ref fUserId, value); }
        }

        /// <summary>
        /// XPO pairs this reference with the Brands collection that declares the same association
        /// name, so that string must stay identical on both sides.
        /// </summary>
        [Association("UserBrandsReferencesStores")]
        public Brands BrandId
        {
            get { return fBrandId; }
            set { SetPropertyValue<Brands>(nameof(BrandId), ref fBrandId, value); }
        }
    }

}
