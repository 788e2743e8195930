/*
 * Maps a link row that joins one AspNetUsers row to one Stores row under a generated key.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon
{
    public class UserStores : XPLiteObject
    {
        int fUserStoreId;
        AspNetUsers fUserId;
        Stores fStoreId;
        public UserStores(Session session)
            : base(session)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        [Key(true)]
        public int UserStoreId
        {
            get { return fUserStoreId; }
            set { SetPropertyValue<int>(nameof(UserStoreId), ref fUserStoreId, value); }
        }

        /// <summary>
        /// Size(128) sets the length of the foreign-key column that holds the user's key.
        /// </summary>
        [Size(128), Association("UserStoresReferencesAspNetUsers")]
        public AspNetUsers UserId
        {
            get { return fUserId; }
            set { SetPropertyValue<AspNetUsers>(nameof(UserId), ref fUserId, value); }
        }

        /// <summary>
        /// This pairs with Stores.UserStoresCollection, which is Aggregated, so deleting a store
        /// deletes these link rows too.
        /// </summary>
        [Association("UserStoresReferencesStores")]
        public Stores StoreId
        {
            get { return fStoreId; }
            set { SetPropertyValue<Stores>(nameof(StoreId), ref fStoreId, value); }
        }
    }

}
