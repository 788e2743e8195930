/*
 * Per-item row of a lottery receipt batch. Each detail records its position, a progressive number
 * of up to 50 characters, a creation time and any error text, and points to its parent
 * LotteryReceipts row. The parent declares its collection of these rows as aggregated under the
 * same association name. The details therefore belong to their parent and are removed with it.
 */
namespace SMART.DataLayer.DevMon
{

    using System;
    using DevExpress.Xpo;

    public class LotteryReceiptDetails : XPLiteObject
    {
        public LotteryReceiptDetails(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Place your initialization code here.
        }
        int fLotteryReceiptDetailId;
        /// <summary>
        /// Generated by the database on first save.
        /// </summary>
        [Key(true)]
        public int LotteryReceiptDetailId
        {
            get { return fLotteryReceiptDetailId; }
            set { SetPropertyValue<int>(nameof(LotteryReceiptDetailId), ref fLotteryReceiptDetailId, value); }
        }

        int fPosition;
        public int Position
        {
            get { return fPosition; }
            set { SetPropertyValue<int>(nameof(Position), ref fPosition, value); }
        }

        string fProgressiveNumber;
        [Size(50)]
        public string ProgressiveNumber
        {
            get { return fProgressiveNumber; }
            set { SetPropertyValue<string>(nameof(ProgressiveNumber), ref fProgressiveNumber, value); }
        }

        DateTime fCreateTime;
        public DateTime CreateTime
        {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>(nameof(CreateTime), ref fCreateTime, value); }
        }

        string fErrors;
        [Size(SizeAttribute.Unlimited)]
        public string Errors
        {
            get { return fErrors; }
            set { SetPropertyValue<string>(nameof(Errors), ref fErrors, value); }
        }

        LotteryReceipts fLotteryReceiptId;
        /// <summary>
        /// This association name must match the parent's aggregated collection exactly for XPO to
        /// pair the two ends.
        /// </summary>
        [Association(@"LotteryReceiptDetailsReferencesLotteryReceipts")]
        public LotteryReceipts LotteryReceiptId
        {
            get { return fLotteryReceiptId; }
            set { SetPropertyValue<LotteryReceipts>(nameof(LotteryReceiptId), ref fLotteryReceiptId, value); }
        }

    }
}
