using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using SMART.DataLayer.DevMon;

namespace SMART.Models.Reports
{
    /// <summary>
    /// Financial report of a user: the register days of the user's account whose ERP totals
    /// differ from the RT ones (type 1) or from the tax office ones (type 2).
    /// </summary>
    public class FinancialReport : DevExpress.XtraReports.UI.XtraReport
    {
        public FinancialReport(Session session, AspNetUsers user, int type)
        {
            string difference = type == 2 ? "ErpAEDiffSalesVatIncluded != 0" : "DiffSalesVatIncluded != 0";
            DataSource = new XPCollection(session, typeof(ERPHeaderResult), CriteriaOperator.Parse(
                "StoreId.CompanyId.AccountId.AccountId = ? AND " + difference, user.AccountId.AccountId));
        }
    }
}
