using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using SMART.DataLayer.DevMon;

namespace SMART.Models.Reports
{
    /// <summary>
    /// Daily issues report of a user: the open issues of the enabled devices of the user's
    /// account.
    /// </summary>
    public class OpenIssuesReport : DevExpress.XtraReports.UI.XtraReport
    {
        public OpenIssuesReport(Session session, AspNetUsers user)
        {
            DataSource = new XPCollection(session, typeof(Issues), CriteriaOperator.Parse(
                "CloseTime IS NULL AND (DeviceId.IsEnabled = ? OR DeviceId.IsAdEEnabled = ?) AND DeviceId.StoreId.CompanyId.AccountId.AccountId = ?",
                "True", "True", user.AccountId.AccountId));
        }
    }
}
