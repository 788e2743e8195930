/*
 * Persists a product and its classification: each product may reference a producer, a subfamily
 * and a group, and in turn lists the devices that reference it. Code and Name are indexed for
 * lookups, but unlike the family, subfamily and group codes, the Code index here is not unique.
 * ModifyTime and DisableTime are non-nullable, so on a product where they were never assigned they
 * hold DateTime.MinValue rather than null.
 */
using DevExpress.Xpo;
using System;

namespace SMART.DataLayer.DevMon {
    public class Products : XPLiteObject {
        int fProductId;
        [Key(true)]
        public int ProductId {
            get { return fProductId; }
            set { SetPropertyValue(nameof(ProductId), ref fProductId, value); }
        }
        string fCode;
        /// <summary>
        /// No Unique flag here, so the database accepts duplicate product codes and a lookup by
        /// code can return more than one row.
        /// </summary>
        [Size(50), Indexed(Name = "IDX_Products_Code")]
        public string Code {
            get { return fCode; }
            set { SetPropertyValue(nameof(Code), ref fCode, value); }
        }
        string fName;
        [Size(500), Indexed(Name = "IDX_Products_Name")]
        public string Name {
            get { return fName; }
            set { SetPropertyValue(nameof(Name), ref fName, value); }
        }
        string fEnglishName;
        [Size(500)]
        public string EnglishName {
            get { return fEnglishName; }
            set { SetPropertyValue(nameof(EnglishName), ref fEnglishName, value); }
        }
        Producers fProducerId;
        [Association("ProductsReferencesProducers")]
        public Producers ProducerId {
            get { return fProducerId; }
            set { SetPropertyValue(nameof(ProducerId), ref fProducerId, value); }
        }
        ProductSubfamilies fProductSubfamilyId;
        /// <summary>
        /// Pairs with ProductSubfamilies.ProductsCollection; assigning a subfamily here adds this
        /// product to that collection, and assigning null removes it.
        /// </summary>
        [Association("ProductsReferencesProductSubfamilies")]
        public ProductSubfamilies ProductSubfamilyId {
            get { return fProductSubfamilyId; }
            set { SetPropertyValue(nameof(ProductSubfamilyId), ref fProductSubfamilyId, value); }
        }
        ProductGroups fProductGroupId;
        [Association("ProductsReferencesProductGroups")]
        public ProductGroups ProductGroupId {
            get { return fProductGroupId; }
            set { SetPropertyValue(nameof(ProductGroupId), ref fProductGroupId, value); }
        }
        byte[] fImageIcon;
        /// <summary>
        /// Unlimited size maps to the provider's large binary column type, so the icon is not cut
        /// to a fixed length.
        /// </summary>
        [Size(SizeAttribute.Unlimited), MemberDesignTimeVisibility(true)]
        public byte[] ImageIcon {
            get { return fImageIcon; }
            set { SetPropertyValue(nameof(ImageIcon), ref fImageIcon, value); }
        }
        DateTime fModifyTime;
        public DateTime ModifyTime {
            get { return fModifyTime; }
            set { SetPropertyValue(nameof(ModifyTime), ref fModifyTime, value); }
        }
        DateTime fDisableTime;
        public DateTime DisableTime {
            get { return fDisableTime; }
            set { SetPropertyValue(nameof(DisableTime), ref fDisableTime, value); }
        }
        bool fCanReadVats;
        public bool CanReadVats {
            get { return fCanReadVats; }
            set { SetPropertyValue(nameof(CanReadVats), ref fCanReadVats, value); }
        }
        [Association("DevicesReferencesProducts")]
        public XPCollection<Devices> DevicesCollection {
            get { return GetCollection<Devices>(nameof(DevicesCollection)); }
        }

        public Products(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
