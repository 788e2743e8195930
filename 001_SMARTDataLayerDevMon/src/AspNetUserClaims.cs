/*
 * Persists one claim, a type and value pair of unlimited text, attached to a user through an XPO
 * association.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    public class AspNetUserClaims : XPLiteObject {
        int fId;
        /// <summary>
        /// Id is generated by the database, so a user may hold any number of claims, including
        /// repeated type and value pairs.
        /// </summary>
        [Key(true)]
        public int Id {
            get => fId;
            set => SetPropertyValue<int>(nameof(Id), ref fId, value);
        }
        AspNetUsers fUserId;
        /// <summary>
        /// Size(128) sets the length of the column holding the referenced user's key.
        /// </summary>
        [Association(@"AspNetUserClaimsReferencesAspNetUsers")]
        [Size(128)]
        public AspNetUsers UserId {
            get => fUserId;
            set => SetPropertyValue<AspNetUsers>(nameof(UserId), ref fUserId, value);
        }
        string fClaimType;
        [Size(SizeAttribute.Unlimited)]
        public string ClaimType {
            get => fClaimType;
            set => SetPropertyValue<string>(nameof(ClaimType), ref fClaimType, value);
        }
        string fClaimValue;
        [Size(SizeAttribute.Unlimited)]
        public string ClaimValue {
            get => fClaimValue;
            set => SetPropertyValue<string>(nameof(ClaimValue), ref fClaimValue, value);
        }

        public AspNetUserClaims(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
