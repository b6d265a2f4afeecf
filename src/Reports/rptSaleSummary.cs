// Its design (rptSaleSummary.rpt) is not part of this source.
using CrystalDecisions.CrystalReports.Engine;

namespace Accounts.Reports
{
    public class rptSaleSummary : ReportClass
    {
    }
}
