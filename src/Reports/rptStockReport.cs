// Its design (rptStockReport.rpt) is not part of this source.
using CrystalDecisions.CrystalReports.Engine;

namespace Accounts.Reports
{
    public class rptStockReport : ReportClass
    {
    }
}
