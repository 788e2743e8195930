using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;

namespace SMART.Models.Reports
{
    /// <summary>
    /// Fees balancing report of one store and day: the store's ERP, RT and tax office totals per
    /// register for that day.
    /// </summary>
    public class FeesBalancingReport : DevExpress.XtraReports.UI.XtraReport
    {
        public FeesBalancingReport(DateTime day, int storeId)
        {
            DataSource = new XPCollection(XpoHelper.GetNewSession(), typeof(ERPHeaderResult), CriteriaOperator.Parse(
                "StoreId.StoreId = ? AND Day >= ? AND Day < ?", storeId, day.Date, day.Date.AddDays(1)));
        }
    }
}
